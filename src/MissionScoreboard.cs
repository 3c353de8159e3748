/*
 * Runs the mission HUD timer and score readouts. On enable it takes the heading and description
 * keys and the duration from the current mission, and subscribes AbandonMission to the map-open,
 * mission-complete and game-ended events. Update then counts the time down, starts the
 * end-of-track music near the end, redraws the timer, and decides success or failure once time
 * runs out. Other components fill in the collection count and per-player balances through the
 * public update methods. The missionHasEnded flag, set by AbandonMission and CompleteMission,
 * keeps the timeout from completing the mission more than once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class MissionScoreboard : MonoBehaviour
{
    #region Labels

    [Header("Labels")]
    [SerializeField] private LocalizedText headerLabel;

    [SerializeField] private LocalizedText countLabel;

    #endregion

    #region Timer

    [Header("Timer")]

    [SerializeField] private bool hasTimer = true;

    [SerializeField] private Text timerText;

    [SerializeField] private Slider timerSlider;

    [Tooltip("How long before the timer reaches 0 should the AudioController trigger the parameter to end the music track")]
    [SerializeField] private float musicEndTrackTriggerDuration = 14f;

    #endregion

    #region Collection

    [Header("Collection")]

    [SerializeField] private Text collectionCountText;

    [SerializeField] private Text[] playerCountTexts;

    #endregion

    #region Debug

    [Header("Debug")]

    [SerializeField] private bool pauseTimer = false;

    /// <summary>
    /// Seconds left, counted down in Update; it can go below zero, and the UI clamps the shown
    /// value.
    /// </summary>
    public float durationRemaining;
    [ReadOnly] [SerializeField] private bool missionHasEnded;

    #endregion

    private CameraController cam;

    private void OnEnable()
    {
        ResetTimer();

        if (headerLabel)
        {
            headerLabel.key = GameController.I.missionC.currentMission.headingKey;
        }

        if (countLabel)
        {
            countLabel.key = GameController.I.missionC.currentMission.descriptionKey;
        }

        cam = GameController.I.variables.cam;

        //Events
        GameController.I.missionC.openMap.AddListener(AbandonMission);
        GameController.I.missionC.completeMissionEvent.AddListener(AbandonMission);
        GameController.I.gameEnded.AddListener(AbandonMission);

        durationRemaining = GameController.I.missionC.currentMission.duration;
        UpdateTimerUI();
    }

    // Update is called once per frame
    private void Update()
    {
        if (hasTimer && !pauseTimer)
        {
            durationRemaining -= Time.deltaTime;
            // This runs on every frame while the remaining time is under the threshold, not only
            // once. With the default 14 it starts at 13.99 seconds left.
            if(GameController.I.missionC.currentMission != null && musicEndTrackTriggerDuration > 0 && durationRemaining < musicEndTrackTriggerDuration)
            {
                AudioController.I.TriggerEndOfTrack();
            }
            UpdateTimerUI();

            // Survival missions succeed when time runs out. Unlimited-target missions succeed only
            // if no spawned packages are left. All other missions fail.
            if(!missionHasEnded && durationRemaining <= 0 && GameController.I.missionC.currentMission && GameController.I.missionC.currentMission.endMissionAfterDuration)
            {
                if(GameController.I.missionC.currentMission.type == Mission.Type.survival)
                {
                    CompleteMission(true);
                }
                else if(GameController.I.missionC.currentMission.unlimitedTargetCount)
                {
                    //Fail if there are still trouble packages on the ground.
                    bool missionSucess = CalculateIfTrubbleMissionSuccessful();
                    CompleteMission(missionSucess);
                }
                else
                {
                    CompleteMission(false);
                }
            }
        }
    }

    #region Timer

    private void ResetTimer()
    {
        missionHasEnded = false;
        UpdateTimerUI();
    }

    private void UpdateTimerUI()
    {
        // Set timer bar width to 0% - 100% scale
        if (GameController.I.missionC.currentMission != null)
            timerSlider.value = durationRemaining / GameController.I.missionC.currentMission.duration;

        // Set timer integer text
        int timeInt = Mathf.Clamp( Mathf.RoundToInt(durationRemaining), 0, Int32.MaxValue);

        // Set text color red at 3 seconds remaining
        if (timeInt <= 3)
        {
            timerText.color = Color.red;
        }
        else
        {
            timerText.color = Color.white;
        }

        timerText.text = timeInt.ToString();
    }

    #endregion

    public void UpdatePlayerBalance(int playerID, int balance)
    {
        // Ids outside the playerCountTexts array are ignored, so no text changes.
        if (playerID < 0 || playerID >= playerCountTexts.Length)
        {
            return;
        }
        playerCountTexts[playerID].text = balance.ToString();
    }

    public void UpdateCollectedVsTarget(int itemsCollected, int target)
    {
        string texttToDisplay = itemsCollected.ToString();
        // With a target of zero or less only the count is shown, for example "7". Otherwise it is
        // shown as "3 / 10".
        if(target > 0)
        {
            texttToDisplay = itemsCollected.ToString() + " / " + target.ToString();
        }
        collectionCountText.text = texttToDisplay;
        // The collection text is made visible on its first update.
        collectionCountText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Marks the mission as ended without a result, so the timeout in Update no longer completes
    /// it, although the timer keeps counting. It also unsubscribes from all three events.
    /// </summary>
    public void AbandonMission()
    {
        GameController.I.missionC.openMap.RemoveListener(AbandonMission);
        GameController.I.missionC.completeMissionEvent.RemoveListener(AbandonMission);
        GameController.I.gameEnded.RemoveListener(AbandonMission);
        missionHasEnded = true;
    }

    public void CompleteMission(bool missionWasSuccess)
    {
        // Set before anything else so that the next Update cannot call this again.
        missionHasEnded = true;

        AudioController.I.SwitchMusicTrack(AudioController.MusicName.map);

        // Music switches on every client, but only the master client reports the result to the
        // mission controller.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        GameController.I.missionC.CompleteMission(missionWasSuccess);
    }

    /// <summary>
    /// Success means the first SpacePackageSpawner found has no entries left in packagesSpawned.
    /// </summary>
    private bool CalculateIfTrubbleMissionSuccessful()
    {
       
        //Get all trouble packages out there
        SpacePackageSpawner spawner = FindObjectOfType<SpacePackageSpawner>();
        if(spawner.packagesSpawned.Count > 0)
            return false;
        return true;
    }

    private void OnDisable()
    {
        GameController.I.missionC.openMap.RemoveListener(AbandonMission);
        GameController.I.missionC.completeMissionEvent.RemoveListener(AbandonMission);
        GameController.I.gameEnded.RemoveListener(AbandonMission);
    }
}
