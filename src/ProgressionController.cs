/*
 * Tracks the shared difficulty level, a progress percent, and works out how far it should rise
 * after each mission. Only the master client changes the level: it sets the value locally and then
 * raises a reliable Photon event that the other clients apply through the same setter, so every
 * client holds the same number. The rise comes from a per-player-count table, read at a fractional
 * player count where bots count as part of a player, then scaled by a seeded random roll and the
 * difficulty modifier.
 */
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine.Events;

public class ProgressionController : MonoBehaviour
{
    [Header("Progress Percent")]
    [Tooltip("What % through the game is the player")]
    [Range(1f, 200f)]
    [ReadOnly]
    public float currentProgressLevel = 1f;
    [Tooltip("Should progress level only increase for combat missions (encounters & minigames don't increase difficulty)")]
    [SerializeField]
    private bool onlyIncreaseDifficultyOnCombat = true;
    [Tooltip("When calculating player count, what % of a player does a bot represent")]
    [Range(0f, 1f)]
    public float botPlayerCountMultiplier = 0.6f;
    [Header("Difficulty")]
    [Tooltip("Within worlds, progress level is incremented with each mission")]
    [SerializeField]
    private Vector2[] progressIncreasesPerMissionByPlayerCount;
    [Tooltip("How much +/- the missionDifficultyTarget the system will apply before choosing a mission with difficulty within that range")]
    public Vector2 combatDifficultyVariance = new Vector2(-5f, 5f);
    [Tooltip("If a special mission is chosen, this number is added to the missionDifficultyTarget before selecting a mission to make it more challenging")]
    public float challengingCombatAdditionalDifficulty = 15f;
    [HideInInspector]
    public XpManager graphs;


    #region set up
    private void OnEnable()
    {
        graphs = GetComponent<XpManager>();
        // Subscribing here, and unsubscribing in OnDisable, keeps the handler registered only
        // while the component is active.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;        
    }

    private void Start()
    {
        if (!PhotonNetwork.IsMasterClient)  //only master client can control this script, will be synchronized over network
            return;

        // Levels of 1 or below keep the inspector default and send nothing.
        if(GameController.I.difficultyC.startingProgressionLevel > 1f)  //if difficulty set to start after other missions
        {
            // The level is applied locally before raising the event because default raise options
            // deliver only to the other clients.
            UpdateProgressionLevelFromEvent(GameController.I.difficultyC.startingProgressionLevel);

            object[] content = new object[] { GameController.I.difficultyC.startingProgressionLevel };
            PhotonNetwork.RaiseEvent(NetworkingController.I.updateProgressionLevel, content, RaiseEventOptions.Default, SendOptions.SendReliable);
        }     
    }
    #endregion


    /// <summary>
    /// Calls from non-master clients are ignored, so all changes come from one client.
    /// </summary>
    public void UpdateProgressionLevel(float toLevel)
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        UpdateProgressionLevelFromEvent(toLevel);

        object[] content = new object[] { toLevel };
        PhotonNetwork.RaiseEvent(NetworkingController.I.updateProgressionLevel, content, RaiseEventOptions.Default, SendOptions.SendReliable);
    }
    private void UpdateProgressionLevelFromEvent(float toLevel)
    {
        currentProgressLevel = toLevel;

        if(PlaytestController.I.debugCanvasEnabled)
            PlaytestController.I.debugCanvas.UpdateNotesAndStats("Difficulty level set to " + toLevel);
    }
    /// <summary>
    /// Returns 0 for non-combat missions when onlyIncreaseDifficultyOnCombat is set. With no
    /// current mission, the rise is computed as usual.
    /// </summary>
    public float CalculateProgressLevelIncrease()
    {
        if(onlyIncreaseDifficultyOnCombat && GameController.I.missionC.currentMission)
        {
            bool incrementLevel = false;

            switch (GameController.I.missionC.currentMission.type)
            {
                case Mission.Type.combat:
                case Mission.Type.combat_challenging:
                case Mission.Type.boss:
                case Mission.Type.survival:
                    incrementLevel = true;
                    break;
            }

            if (!incrementLevel)
                return 0;
        }


        // For example, 2 players and 1 bot at the 0.6 multiplier give 2.6.
        float playerCount = GameController.I.variables.activePlayerCount + (GameController.I.variables.activeFriendlyBotCount * botPlayerCountMultiplier);
        // With a four-entry table, a count of 5 is capped to 3, and a count of 0 reads entry 0.
        playerCount = Mathf.Clamp(playerCount, 0, progressIncreasesPerMissionByPlayerCount.Length - 1);

        float rangePointByIntegerPlayerCount = playerCount - Mathf.Floor(playerCount);  //ex 2.4 = 0.4, 3.5 = 0.5, ex 2.99999 = 0.999999

        // For 2.6, floor reads entry 2 and ceil reads entry 3. A whole count such as 3.0 reads the
        // same entry twice, and the fraction is 0, so that entry is used exactly.
        float positionInMinRange = (progressIncreasesPerMissionByPlayerCount[Mathf.FloorToInt(playerCount)].x);  //ex 1 player might start with value 30
        float totalRange = (progressIncreasesPerMissionByPlayerCount[Mathf.CeilToInt(playerCount)].x);   //ex 2 players might end with value 50, range is 20
        float progressMin = positionInMinRange + ((totalRange - positionInMinRange) * rangePointByIntegerPlayerCount);  //ex 1.4 player count is 30 + (20 * 0.4) = 38

        positionInMinRange = (progressIncreasesPerMissionByPlayerCount[Mathf.FloorToInt(playerCount)].y);  //ex 1 player might start with value 30
        totalRange = (progressIncreasesPerMissionByPlayerCount[Mathf.CeilToInt(playerCount)].y);   //ex 2 players might end with value 50, range is 20
        // For 2.6 with entries (30, 40) and (50, 60), the minimum is 30 + 20 × 0.6 = 42 and the
        // maximum is 40 + 20 × 0.6 = 52.
        float progressMax = positionInMinRange + ((totalRange - positionInMinRange) * rangePointByIntegerPlayerCount);  //ex 1.4 player count is 30 + (20 * 0.4) = 38

        // The seeded progress generator keeps the roll reproducible for a given seed, and the
        // result is scaled by the difficulty setting's modifier.
        float returnValue = SeedRandom.Range(SeedRandom.Generator.progress, progressMin, progressMax) * GameController.I.difficultyC.progressionModifier; //base rate on player count

        return returnValue;
    }   


    #region handle events
    private void NetworkingClient_EventReceived(EventData obj) //subscribed to on enabled
    {
        if (obj.Code == NetworkingController.I.updateProgressionLevel)
        {
            object[] data = (object[])obj.CustomData;
            // The sender packs a single float in slot 0, so this cast relies on that payload
            // shape.
            float worldGoToIndex = (float)data[0];

            UpdateProgressionLevelFromEvent(worldGoToIndex);
        }
    }
    #endregion      


    #region teardown
    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
    #endregion
}
