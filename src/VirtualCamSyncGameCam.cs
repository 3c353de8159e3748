/*
 * Copies the main camera's position and rotation to this object every LateUpdate, using the camera
 * cached on enable. It does nothing if no main camera is found.
 */
using UnityEngine;

public class VirtualCamSyncGameCam : MonoBehaviour
{
    private Camera cam;

    private void OnEnable()
    {
        cam = Camera.main;
    }

    private void LateUpdate()
    {
        if (cam == null)
            return;
        
        //Cinemachine camera doesn't work with the game's ScreenShakeController
        transform.position = cam.transform.position;
        transform.rotation = cam.transform.rotation;
    }
}
