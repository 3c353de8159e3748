/*
 * Shows a loading screen while the "Game" scene loads in the background, and activates that scene
 * only after every player has loaded it and the loading animation has finished. Start picks either
 * the warp-ship or the planet-explosion visuals and music, then starts a coroutine that checks
 * load progress once a second and sets the Photon custom property "hasLoadedGameScene" when this
 * client has loaded. Once all players report it, StartTransition signals the active visual.
 * StartFadeOut and GoToGameScene, which LoadingScreenShip forwards, then fade out the audio and
 * scene and allow activation.
 */
using System.Collections;
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
    [Header("Loading Visuals")]
    [SerializeField] private GameObject planetExplosionVisuals;
    [SerializeField] private GameObject warpShipVisuals;
    [SerializeField] private Animator warpShipAnim;
    [SerializeField] private LoadingScreenSkip skipPanel;

    [EventRef]
    public string loadingShipSoundLoop = "";
    private FMOD.Studio.EventInstance loadingShipSoundLoopInstance;

    private void OnEnable ()
    {
        planetExplosionVisuals.SetActive(false);
        warpShipVisuals.SetActive(false);
        // The loop instance is only prepared here; Start plays it only on the warp-ship path, and
        // OnDisable stops it either way.
        loadingShipSoundLoopInstance = AudioController.I.AssignLoopInstance(this.transform, loadingShipSoundLoop, loadingShipSoundLoopInstance, Ship.Type.none, false);
    }

    private void Start()
    {
        Resources.UnloadUnusedAssets();

        if (NetworkingController.I.isConnected && PhotonNetwork.CurrentRoom != null)
        {
            // A room holding only this player is swapped for an offline room before loading
            // starts.
            if (PhotonNetwork.CurrentRoom.PlayerCount <= 1)
            {
                NetworkingController.I.SwitchToOfflineRoom();
            }
        } 

        // The warp ship is used for demo challenge mode, for any world after index 0, or when
        // loading a save; only a fresh start of world 0 gets the planet explosion with news music.
        if ((DemoController.I.demoModeEnabled && DemoController.I.gameMode == DemoController.Mode.challenge) || WorldController.I.currentWorldIndex > 0 || SaveController.I.autosaveController.currentlyLoadingFromSave)
        {
            AudioController.I.SwitchMusicTrack(AudioController.MusicName.loading);
            AudioController.I.PlayLoop(loadingShipSoundLoopInstance, "loading ship");
            warpShipVisuals.SetActive(true);
        }
        else
        {
            AudioController.I.SwitchMusicTrack(AudioController.MusicName.news);
            planetExplosionVisuals.SetActive(true);
        }

        if (GameController.I != null && GameController.I.isPaused)
        {
            GameController.I.isPaused = false;
        }

        StartCoroutine(LoadGameSceneAsync());
    }

    private AsyncOperation aSyncLoad;
    
    private ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

    private IEnumerator LoadGameSceneAsync()
    {
        // The same one-second wait delays the first load and spaces every later progress check.
        WaitForSeconds wait = new WaitForSeconds(1f);

        yield return wait;

        aSyncLoad = SceneManager.LoadSceneAsync("Game");
        // With activation off, Unity stops progress at 0.9 and never finishes, so the scene stays
        // hidden until GoToGameScene sets this flag.
        aSyncLoad.allowSceneActivation = false;

        bool playerHasLoadedScene = false;
        bool transitionStarted = false;

        // Both flags are reset before loading, so true values left from an earlier load cannot
        // satisfy the all-players check.
        customProperties["inGameScene"] = false;
        customProperties["hasLoadedGameScene"] = false;
        PhotonNetwork.LocalPlayer.SetCustomProperties(customProperties);

        // Activation is blocked, so isDone stays false here; the loop actually ends through
        // transitionStarted.
        while (!aSyncLoad.isDone && !transitionStarted)
        {
            if (aSyncLoad.progress >= .9f)
            {
                playerHasLoadedScene = true;

                // This player has finished loading, tell others
                if (!customProperties.ContainsKey("hasLoadedGameScene") || !(bool)customProperties["hasLoadedGameScene"])
                {
                    customProperties["hasLoadedGameScene"] = true;
                    PhotonNetwork.LocalPlayer.SetCustomProperties(customProperties);
                }
            }

            // Other players are checked only after this client has loaded.
            if (playerHasLoadedScene && NetworkingController.I.CheckBoolIsTrueForAllPlayers("hasLoadedGameScene"))
            {
                StartTransition();
                transitionStarted = true;
            }

            yield return wait;
        }

        yield return null;
    }

    /// <summary>
    /// Signals whichever visual is active; neither branch activates the scene itself.
    /// </summary>
    public void StartTransition()
    {
        if (planetExplosionVisuals.activeInHierarchy)
        {
            planetExplosionVisuals.GetComponentInChildren<Planet_Explosion_Slow_Beam>().gameSceneLoaded = true;
            // The skip panel is shown only now, so skipping is impossible before the scene has
            // loaded.
            skipPanel.gameObject.SetActive(true);
        }
        else if(warpShipVisuals.activeInHierarchy)
        {
            if(warpShipAnim != null)
            {
                warpShipAnim.SetTrigger("LoadComplete");
            }
        }
        
    }

    public void StartFadeOut()
    {
        loadingShipSoundLoopInstance.setParameterByName("Loading Ship", 1);

        NetworkingController.I.sceneController.StartSceneTransition(false, "", false);

        AudioController.I.TriggerEndOfTrack();
    }

    public void GoToGameSceneAfterDelay(float delay)
    {
        // Delay is in seconds; the method is looked up by name, so renaming GoToGameScene breaks
        // this call.
        Invoke("GoToGameScene", delay);
    }

    public void GoToGameScene()
    {
        // aSyncLoad is assigned by LoadGameSceneAsync, so this must not run before that load has
        // begun.
        aSyncLoad.allowSceneActivation = true;
    }

    private void OnDisable ()
    {
        AudioController.I.StopLoop(loadingShipSoundLoopInstance, true);
    }
}
