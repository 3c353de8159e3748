/*
 * Ends the intro: blends this camera to the main camera, hides the letterbox, gives input back to
 * each present player, starts the ship hovering and shows the hull and player panels on the HUD.
 */
using System.Collections;
using UnityEngine;

using Rewired;

public class SkipIntroController : MonoBehaviour
{
    [Tooltip("How long it takes for the intro camera to migrate to the main camera's position/rotation")]
    [SerializeField] private float moveDuration = 3f;
    public void SkipIntro()
    {
        StartCoroutine(MoveToMainCamPos());

        GetComponentInChildren<IntroLetterboxCanvas>().HideLetterbox();
        
        foreach(PlayerController player in GameController.I.variables.players)
        {
            if (player != null) { player.input.inputEnabled = true; }
        }

        GameController.I.variables.playerShip.GetComponent<Hover>().ToggleHovering(true, false);
        GameController.I.variables.hud.playerHull.gameObject.SetActive(true);
        GameController.I.variables.hud.playerPanels[0].transform.parent.gameObject.SetActive(true);
    }

    IEnumerator MoveToMainCamPos()
    {
        Vector3 startingPos = transform.position;
        Quaternion startingRotation = transform.rotation;
        Transform mainCam = Camera.main.transform;

        float timer = 0;

        // The timer grows by deltaTime/moveDuration, so with 3 seconds at 60 fps the blend takes
        // about 180 frames. The main camera's pose is read each frame, so a moving target is
        // followed.
        while (timer < 1)
        {
            transform.position = Vector3.Lerp(startingPos, mainCam.position, timer);
            transform.rotation = Quaternion.Lerp(startingRotation, mainCam.rotation, timer);
            timer = timer + Time.deltaTime / moveDuration;
            yield return null;
        }

        // The loop ends with the timer below 1, so the exact pose is set here before the intro
        // camera deactivates itself.
        transform.position = mainCam.position;
        transform.rotation = mainCam.rotation;

        gameObject.SetActive(false);

        yield return null;
    }
}
