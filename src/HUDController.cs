/*
 * Switches the in-game HUD between modes and keeps all clients in step. Only the master client
 * sends the RPC, and every client then runs ChangeHUDModeSynced. That method hides all sub panels
 * and minigame panels, enables what the target mode needs and drives the right and large panel
 * animators. The large panel holds three canvas groups (map, mission complete and dialogue), each
 * paired with a title group, and moving between them either snaps or cross-fades through
 * FadeTransition, tracked in fadeCoroutine. Start sets the ship name label from local settings or
 * from a room property.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

public class HUDController : MonoBehaviourPun
{
    /// <summary>
    /// The RPC carries a mode as its byte index, so the order of these values has to be the same on
    /// every client.
    /// </summary>
    public enum HUDMode { none, combat, survival, minigame, map, missionComplete, dialogue};


    [Header("Left Panel")]
    public HullHealthSlider playerHull = null;
    public Text playerShipNameText = null;
    public GameObject greyDamageTooltip = null;
    public ModsPanel modsPanel = null;

    [Header("Right panel")]
    [SerializeField] private Animator rightPanelAnim = null;
    [SerializeField] private GameObject[] subPanels = null;
    
    public HullHealthSlider[] standardEnemyHealthSliders = null;
    public MissionScoreboard survival = null;
    public MissionScoreboard minigame = null;

    [Header("Player Panels")]
    public PlayerPanel[] playerPanels;
    public CrewPanel[] crewPanels;

    [Header("Large Panel")]
    [SerializeField] private Animator largePanelAnim = null;

    [Tooltip("Sound that plays when the large panel appears")]
    [FMODUnity.EventRef] public string largePanelAppearSound = "";

    [SerializeField] private CanvasGroup minimapCanvasGroup = null;
    [SerializeField] private CanvasGroup minimapTitle = null;
    [SerializeField] private LocalizedText minimapSectorName = null;

    public MissionCompleteScreen missionCompleteScreen = null;
    [SerializeField] private CanvasGroup missionCompleteCanvasGroup = null;
    [SerializeField] private CanvasGroup missionCompleteTitlePanel = null;
    [SerializeField] private GameObject missionCompleteSuccessTitle = null;
    [SerializeField] private GameObject missionCompleteFailureTitle = null;

    public DialoguePanel dialoguePanel = null;
    [SerializeField] private CanvasGroup dialogueCanvasGroup = null;
    [SerializeField] private CanvasGroup dialogueTitle = null;

    [Header("Transitions")]
    [SerializeField] private float mapFadeDuration = 0.8f;

    [Header("Debug")]
    [ReadOnly] public HUDMode currentMode = HUDMode.none;
    [Tooltip("Control of the map ship is only enabled once map has fully faded in")][ReadOnly]public bool mapControlsEnabled = false;

    /// <summary>
    /// Holds the running cross-fade so a later mode change can stop it before starting another;
    /// FadeTransition clears it when it finishes.
    /// </summary>
    IEnumerator fadeCoroutine = null;

    #region GENERAL
    private void Start()
    {
        //If we are offline, load from local settings
        if (PhotonNetwork.IsMasterClient || !NetworkingController.I.isConnected)
        {
            // The host reads its own saved settings here as well, not only an offline player.
            SettingsPersistentData settings = SaveController.I.LoadSettings();
            playerShipNameText.text = settings.shipName.ToUpper();
        }
        else //If we are in a room and not the host, we load the host name from the room properties
        {
            ExitGames.Client.Photon.Hashtable roomProperties = PhotonNetwork.CurrentRoom.CustomProperties;

            if(roomProperties != null)
            {
                object incomingData = null;
                // Room properties use the short key "shi"; if the key is absent, the label keeps
                // whatever text it already had.
                roomProperties.TryGetValue("shi", out incomingData);

                if (incomingData != null)
                {
                    // The stored value is expected to be a string; the cast throws for any other
                    // type.
                    string shipName = (string)incomingData;
                    playerShipNameText.text = shipName.ToUpper();
                }
            }
        }
    }
    #endregion

    #region BUTTONS

    public void ChangeHUDMode(HUDMode toMode)
    {
       // On non-master clients this call does nothing. The master broadcasts to all clients,
       // itself included, so every HUD changes through the same RPC path.
       if(PhotonNetwork.IsMasterClient) photonView.RPC("ChangeHUDModeSynced", RpcTarget.All, (byte)toMode);
    }

    [PunRPC]
    public void ChangeHUDModeSynced(byte toModeIndex)
    {
        // Casting back relies on the sender using the same enum order; an out-of-range byte falls
        // to the default case and only logs.
        HUDMode toMode = (HUDMode)toModeIndex;

        // Cleared up front; only the map case sets it again, either at once or at the end of its
        // fade.
        mapControlsEnabled = false;

        //Turn off all panels first
        foreach (GameObject panel in subPanels)
        {
            // Every mode starts from a blank right panel, so each case only has to enable what it
            // shows.
            panel.SetActive(false);
        }
        foreach (PlayerPanel panel in playerPanels)
        {
            panel.ToggleMinigamePanel(false);
        }

        //Toggle on to mode
        switch (toMode)
        {
            case HUDMode.none:
                rightPanelAnim.SetBool("isVisible", false);
                largePanelAnim.SetBool("isVisible", false);
                break;

            case HUDMode.combat:
                //dont open for boss
                if (!(GameController.I.missionC.currentMission != null && GameController.I.missionC.currentMission.type == Mission.Type.boss))
                {
                    //Toggle on the standard enemy or flagship enemy hp slider
                    if (GameController.I.variables.activeEnemyShips.Count > 1)
                    {
                        // More than one active enemy selects the slider at index 1, and one or
                        // zero enemies the slider at index 0; for example, three enemies show
                        // slider 1.
                        standardEnemyHealthSliders[1].gameObject.SetActive(true);
                    }
                    else
                    {
                        standardEnemyHealthSliders[0].gameObject.SetActive(true);
                    }

                    rightPanelAnim.SetBool("isVisible", true);
                    largePanelAnim.SetBool("isVisible", false);
                }

                // In a boss mission nothing in this case runs, so both animators keep the state
                // from the previous mode.
                break;

            case HUDMode.survival:
                // Survival and minigame use the same scoreboard type, each with its own instance.
                survival.gameObject.SetActive(true);
                rightPanelAnim.SetBool("isVisible", true);
                largePanelAnim.SetBool("isVisible", false);
                break;

            case HUDMode.minigame:
                minigame.gameObject.SetActive(true);
                foreach(PlayerPanel panel in playerPanels)
                {
                    // Minigame is the only mode that turns the per-player minigame panels back on
                    // after they were all switched off above.
                    panel.ToggleMinigamePanel(true);
                }

                rightPanelAnim.SetBool("isVisible", true);
                largePanelAnim.SetBool("isVisible", false);
                break;

            case HUDMode.map:

                //Sector Name
                if (GameController.I.sectorC.currentlyActiveMod != null)
                {
                    // With an active sector mod, the label shows that mod's localized name; with
                    // none, the label is hidden.
                    minimapSectorName.key = GameController.I.sectorC.currentlyActiveMod.nameKey;
                    minimapSectorName.UpdateLocalizedText();
                    minimapSectorName.gameObject.SetActive(true);
                }
                else { minimapSectorName.gameObject.SetActive(false); }

                // The view cross-fades only when coming from another large-panel view; from any
                // other mode the map appears at once.
                if (currentMode == HUDMode.missionComplete || currentMode == HUDMode.dialogue)
                {
                    // Stopping the old fade first stops two coroutines from writing alphas to the
                    // same groups.
                    if (fadeCoroutine != null) { StopCoroutine(fadeCoroutine); }

                    if (currentMode == HUDMode.missionComplete)
                        fadeCoroutine = FadeTransition(missionCompleteCanvasGroup, minimapCanvasGroup);
                    else if (currentMode == HUDMode.dialogue)
                        fadeCoroutine = FadeTransition(dialogueCanvasGroup, minimapCanvasGroup);

                    // No appear sound plays on the fade path, unlike the instant switch below.
                    StartCoroutine(fadeCoroutine);
                }
                else//Just appear w/o transition
                {
                    minimapCanvasGroup.alpha = 1;
                    minimapCanvasGroup.gameObject.SetActive(true);
                    minimapTitle.alpha = 1;
                    minimapTitle.gameObject.SetActive(true);

                    // This is an instant switch, so the map is usable straight away instead of
                    // after a fade.
                    mapControlsEnabled = true;


                    //Turn off the other panels
                    missionCompleteCanvasGroup.gameObject.SetActive(false);
                    missionCompleteTitlePanel.gameObject.SetActive(false);
                    dialogueCanvasGroup.gameObject.SetActive(false);
                    dialogueTitle.gameObject.SetActive(false);

                    AudioController.I.PlayOneShot(largePanelAppearSound, transform, Ship.Type.none); 
                }


                // Map, mission complete and dialogue all hide the right panel and show the large
                // one, whichever path was taken.
                rightPanelAnim.SetBool("isVisible", false);
                largePanelAnim.SetBool("isVisible", true);

                break;

            case HUDMode.missionComplete:
                // Mission complete never fades in. A running fade is stopped and cleared, the
                // group snaps to full alpha, and the other two views are hidden.
                if (fadeCoroutine != null) { StopCoroutine(fadeCoroutine); fadeCoroutine = null; }
                missionCompleteCanvasGroup.alpha = 1;
                missionCompleteCanvasGroup.gameObject.SetActive(true);
                missionCompleteTitlePanel.alpha = 1;
                missionCompleteTitlePanel.gameObject.SetActive(true);

                minimapCanvasGroup.gameObject.SetActive(false);
                minimapTitle.gameObject.SetActive(false);
                dialogueCanvasGroup.gameObject.SetActive(false);
                dialogueTitle.gameObject.SetActive(false); 

                rightPanelAnim.SetBool("isVisible", false);
                largePanelAnim.SetBool("isVisible", true);

                AudioController.I.PlayOneShot(largePanelAppearSound, transform, Ship.Type.none);

                break;

            case HUDMode.dialogue:
                // Mirrors the map case: the view fades in from map or mission complete and snaps
                // in from any other mode.
                if (currentMode == HUDMode.map || currentMode == HUDMode.missionComplete)
                {
                    if (fadeCoroutine != null) { StopCoroutine(fadeCoroutine); }

                    if (currentMode == HUDMode.map)
                        fadeCoroutine = FadeTransition(minimapCanvasGroup, dialogueCanvasGroup);
                    else if (currentMode == HUDMode.missionComplete)
                        fadeCoroutine = FadeTransition(missionCompleteCanvasGroup, dialogueCanvasGroup);

                    StartCoroutine(fadeCoroutine);
                }
                else//Just appear w/o transition
                {
                   // As with the map, the instant path sets both groups fully opaque and hides the
                   // other two views.
                   dialogueCanvasGroup.alpha = 1;
                    dialogueCanvasGroup.gameObject.SetActive(true);
                    dialogueTitle.alpha = 1;
                    dialogueTitle.gameObject.SetActive(true);

                    minimapCanvasGroup.gameObject.SetActive(false);
                    minimapTitle.gameObject.SetActive(false);
                    missionCompleteCanvasGroup.gameObject.SetActive(false);
                    missionCompleteTitlePanel.gameObject.SetActive(false);

                    AudioController.I.PlayOneShot(largePanelAppearSound, transform, Ship.Type.none);
                }

                rightPanelAnim.SetBool("isVisible", false);
                largePanelAnim.SetBool("isVisible", true);
                break;

            default:
                // currentMode is still overwritten below, even with an unrecognized value.
                Debug.LogError("HUD mode not recognized");
                break;
        }

        // currentMode is updated last, so every case above can compare against the mode being
        // left.
        currentMode = toMode;
    }
    #endregion

    #region BUTTONS

    public void ChangeMissionCompleteTitle(bool missionCompletedSuccessfully)
    {
        // Exactly one of the two titles is active after this call.
        missionCompleteSuccessTitle.SetActive(missionCompletedSuccessfully);
        missionCompleteFailureTitle.SetActive(!missionCompletedSuccessfully);
    }

    #endregion

    //Fade out one one set of panels, then fade in another
    IEnumerator FadeTransition(CanvasGroup fromPanel, CanvasGroup toPanel)
    {
        //Turn on the in panel, set to invis
        toPanel.alpha = 0f;
        // The incoming group and its title start active at alpha 0, so they are already in place
        // while the outgoing view fades.
        toPanel.gameObject.SetActive(true);

        // Groups are matched to their titles by reference; a group outside the three known ones
        // logs an error and gets no title.
        if (toPanel == minimapCanvasGroup)
        {
            minimapTitle.alpha = 0f;
            minimapTitle.gameObject.SetActive(true);
        }
        else if (toPanel == missionCompleteCanvasGroup)
        {
            missionCompleteTitlePanel.alpha = 0f;
            missionCompleteTitlePanel.gameObject.SetActive(true);
        }
        else if (toPanel == dialogueCanvasGroup)
        {
            dialogueTitle.alpha = 0f;
            dialogueTitle.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogError("Panel not recognized: " + toPanel);
        }

        // safetyCheck caps each loop at about 1000 counted frames. It only counts while timeScale
        // is above zero, so a paused game can hold the fade indefinitely.
        int safetyCheck = 0;

        //Fade out
        float fadeOutTimer = 1f;
        // Fade out takes half of mapFadeDuration. With the default 0.8 s, alpha drops by deltaTime
        // / 0.4 per frame, which is 0.025 at 100 fps, so it reaches 0 after about 40 frames or 0.4
        // s.
        while (fadeOutTimer > 0f && safetyCheck <= 1000)
        {
            fromPanel.alpha = fadeOutTimer;
            if (fromPanel == minimapCanvasGroup)
            {
                minimapTitle.alpha = fadeOutTimer;
            }
            else if (fromPanel == missionCompleteCanvasGroup)
            {
                missionCompleteTitlePanel.alpha = fadeOutTimer;
            }
            else if (fromPanel == dialogueCanvasGroup)
            {
                dialogueTitle.alpha = fadeOutTimer;
            }
            else
            {
                Debug.LogError("Panel not recognized: " + fromPanel);
            }

            fadeOutTimer -= Time.deltaTime / (mapFadeDuration / 2);

            if (Time.timeScale > 0)
                safetyCheck++;

            // At 1000 counted frames an error is logged, and the loop condition ends the loop one
            // frame later.
            if (safetyCheck > 999)
            {
                Debug.LogError("HUD fade loop error");
            }

            yield return null;
        }

        //Turn off the out panel
        if (fromPanel == minimapCanvasGroup)
        {
            // The outgoing view and its title are deactivated only after the fade-out loop ends,
            // before the fade in begins.
            minimapCanvasGroup.gameObject.SetActive(false);
            minimapTitle.gameObject.SetActive(false);
        }
        else if (fromPanel == missionCompleteCanvasGroup)
        {
            missionCompleteCanvasGroup.gameObject.SetActive(false);
            missionCompleteTitlePanel.gameObject.SetActive(false);
        }
        else if (fromPanel == dialogueCanvasGroup)
        {
            dialogueCanvasGroup.gameObject.SetActive(false);
            dialogueTitle.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogError("Panel not recognized: " + fromPanel);
        }

        // The counter is reset so the fade in gets its own cap.
        safetyCheck = 0;

        //Toggle the in panel to visible
        float fadeInTimer = 0f;
        // Fade in mirrors the fade out over the other half of mapFadeDuration, so the whole
        // transition takes about mapFadeDuration, 0.8 s by default.
        while (fadeInTimer < 1f && safetyCheck <= 1000)
        {
            toPanel.alpha = fadeInTimer;
            if (toPanel == minimapCanvasGroup)
            {
                minimapTitle.alpha = fadeInTimer;
            }
            else if (toPanel == missionCompleteCanvasGroup)
            {
                missionCompleteTitlePanel.alpha = fadeInTimer;
            }
            else if (toPanel == dialogueCanvasGroup)
            {
                dialogueTitle.alpha = fadeInTimer;
            }
            else
            {
                Debug.LogError("Panel not recognized: " + fromPanel);
            }

            fadeInTimer += Time.deltaTime / (mapFadeDuration / 2);

            if (Time.timeScale > 0)
                safetyCheck++;

            if (safetyCheck > 999)
            {
                Debug.LogError("HUD fade loop error 2");
            }
            yield return null;
        }

        // The loop's last alpha can be just under 1, so the group and its title are set to exactly
        // 1 here.
        toPanel.alpha = 1;

        if (toPanel == minimapCanvasGroup)
        {
            minimapTitle.alpha = 1;
            // Only a fade into the map turns map controls back on after ChangeHUDModeSynced
            // cleared them.
            mapControlsEnabled = true;
        }
        else if (toPanel == missionCompleteCanvasGroup)
        {
            missionCompleteTitlePanel.alpha = 1;
        }
        else if (toPanel == dialogueCanvasGroup)
        {
            dialogueTitle.alpha = 1;
        }
        else
        {
            Debug.LogError("Panel not recognized: " + fromPanel);
        }

        // Cleared so a later mode change does not try to stop a coroutine that has already
        // finished.
        fadeCoroutine = null;
        yield return null;
    }
}
