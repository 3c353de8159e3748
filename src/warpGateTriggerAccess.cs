using UnityEngine;

/// <summary>
/// Relays a call to the WarpGate on wgGameObject, which can sit on another object.
/// </summary>
public class warpGateTriggerAccess : MonoBehaviour
{

    private WarpGate wg;
    public GameObject wgGameObject;

    // Start is called before the first frame update
    void Start()
    {
        wg = wgGameObject.GetComponent<WarpGate>();
    }

    //Method that currently connects the two different animations
    public void WarpGateTriggerAccessSceneComplete()
    {
        wg.WarpSceneComplete();
    }
}
