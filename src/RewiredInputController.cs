using UnityEngine;

/// <summary>
/// Has empty Start and Update methods, so this component changes no behaviour.
/// </summary>
public class RewiredInputController : MonoBehaviour {
    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
