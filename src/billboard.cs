using UnityEngine;

/// <summary>
/// Runs in edit mode too, so objects turn to face the camera without entering play.
/// </summary>
[ExecuteInEditMode]
public class billboard : MonoBehaviour
{

    // Update is called once per frame
    void Update()
    {
        // Down is passed as the up hint, so the object is rolled relative to the camera. A camera
        // tagged MainCamera is required.
        transform.LookAt(Camera.main.transform.position, -Vector3.up);
    }
}
