/*
 * Runs a warp gate sequence and ends the scene with either the win screen or the mission load
 * transition. A gate marked for entering warp grabs the player ship on enable, stops its hovering,
 * and glides the main camera onto the warp camera's pose. It then parents the background to the
 * warp camera and sinks it. The public methods trigger the gate animation, save and hide the ship,
 * and complete the world before fading out.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using FMODUnity;

public class WarpGate : MonoBehaviour
{
    [Header("Animations")]
    [SerializeField] private Animator warpGateAnim = null;

    [Header("Switching Camera")]
    [Tooltip("Is this warp gate for players entering warp (i.e. leaving the scene) vs exiting warp (entering shop scene)")]
    [SerializeField] private bool playerEnteringWarp = true;
    [Tooltip("How long after appearing should the SceneController fade to black (if exiting scene)")]
    [SerializeField] private float fadeOutDelay = 2;
    [SerializeField] private float shipToGateDuration = 1;
    [SerializeField] private float shipExitSpeed = 20;
    [SerializeField] private float cameraLerpDuration = 0.5f;
    [SerializeField] private Camera warpCamera = null;

    [Header("SFX")]
    [EventRef] public string warpSound = "";

    private Ship playerShip;

    private void OnEnable()
    {
        // playerShip is set only here, so ToggleOffPlayerShip and MovePlayerShip need a gate with
        // playerEnteringWarp turned on.
        if (playerEnteringWarp)
        {
            playerShip = GameController.I.variables.playerShip;
            playerShip.GetComponent<Hover>().ToggleHovering(false, false);

            StartCoroutine(LerpGameSceneCamera());
        }
    }

    private void Start()
    {
        AudioController.I.PlayOneShot(warpSound, transform, Ship.Type.none);
        SettingsController.I.TogglePlayerNames(false, true);
    }

    private IEnumerator LerpGameSceneCamera()
    {
        Camera gameSceneCamera = Camera.main;
        // The camera controller is switched off so it does not move the camera while the lerp is
        // running.
        gameSceneCamera.GetComponent<CameraController>().enabled = false;

        float timer = 0;
        Vector3 gameCamStartingPos = gameSceneCamera.transform.position;
        Quaternion gameCamStartingRot = gameSceneCamera.transform.rotation;

        while (timer < 1)
        {
            gameSceneCamera.transform.position = Vector3.Lerp(gameCamStartingPos, warpCamera.transform.position, timer);
            gameSceneCamera.transform.rotation = Quaternion.Lerp(gameCamStartingRot, warpCamera.transform.rotation, timer);
            // The timer is normalised by the duration: at 0.5 seconds and 60 frames per second it
            // gains about 0.033 per frame and reaches 1 in about 30 frames.
            timer += Time.deltaTime / cameraLerpDuration;
            yield return null;
        }

        // The loop exits before lerping at 1, so the exact target pose is set here.
        gameSceneCamera.transform.position = warpCamera.transform.position;
        gameSceneCamera.transform.rotation = warpCamera.transform.rotation;
        AttachBackgroundToCamera();
        warpCamera.gameObject.SetActive(true);
    }

    private IEnumerator MovePlayerShip()
    {
        yield return new WaitForSeconds(cameraLerpDuration);

        Vector3 playerShipLocation = playerShip.transform.position;
        float timer = 0;

        while(timer < 1)
        {
            playerShip.transform.position = Vector3.Lerp(playerShipLocation, transform.position, timer);
            timer += Time.deltaTime / shipToGateDuration;
            yield return null;
        }

        warpGateAnim.SetTrigger("WarpEngaged");

        // A fixed four-second wait separates the gate animation trigger from hiding the ship.
        yield return new WaitForSeconds(4);

        playerShip.gameObject.SetActive(false);
        StartCoroutine(FadeOut());
    }

    /// <summary>
    /// The current world is marked complete before FadeOut reads the index, even when FadeOut
    /// has no delay, so completing the last world shows the win screen.
    /// </summary>
    public void WarpSceneComplete()
    {
        // The world is completed only while the index is below the world count.
        if(WorldController.I.currentWorldIndex < WorldController.I.totalNumberOfWorlds)
        {
            WorldController.I.CompleteWorld(WorldController.I.currentWorldIndex);
        }

        StartCoroutine(FadeOut());
    }

    public void WarpGateEngaged()
    {
        warpGateAnim.SetTrigger("WarpEngaged");
    }

    public void ToggleOffPlayerShip()
    {
        // The ship state is saved before the ship object is disabled.
        GameController.I.playerShipC.SaveShipState();
        playerShip.gameObject.SetActive(false);
    }

    public void AttachBackgroundToCamera()
    {
        // Setting transform.parent keeps the background's world pose, so it does not jump when
        // attached.
        GameController.I.variables.background.transform.parent = warpCamera.transform;
        StartCoroutine(MoveBackgroundFurtherAway());
    }

    private IEnumerator MoveBackgroundFurtherAway()
    {
        float timer = 0;
        Vector3 startingPosition = GameController.I.variables.background.transform.position;
        // The target is 50 units lower in world Y; the timer advances by raw deltaTime, so the
        // move takes about one second.
        Vector3 targetPosition = new Vector3(startingPosition.x, startingPosition.y - 50, startingPosition.z);
        Vector3 distance = targetPosition - startingPosition;

        while (timer < 1)
        {
            GameController.I.variables.background.transform.position = startingPosition + (distance * timer);
            timer += Time.deltaTime;
            yield return null;
        }

        GameController.I.variables.background.transform.position = targetPosition;
        yield return null;
    }

    private IEnumerator FadeOut()
    {
        if(fadeOutDelay > 0)
        {
            yield return new WaitForSeconds(fadeOutDelay);
        }

        // An index at or past the world count, or demo mode, ends the game as a win and clamps the
        // index to the last world; otherwise the mission load transition starts.
        if(WorldController.I.currentWorldIndex >= WorldController.I.totalNumberOfWorlds || DemoController.I.demoModeEnabled == true)
        {
            // Player has 'won' the game!!! Show the win screen
            GameController.I.EndGame(true);
            WorldController.I.currentWorldIndex = WorldController.I.totalNumberOfWorlds - 1;
        }
        else
        {
            NetworkingController.I.sceneController.StartSceneTransition(false, "MissionLoad", true);
        }
        

        yield return null;
    }

}
