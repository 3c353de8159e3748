using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

[System.Serializable]
public class PlayerExperience
{
    [Tooltip("Id of the player the experience relates to")]
    public int playerID;

    [Range(1, 10)]
    public int playerLevel = 1;

    public int xp;

    [Tooltip("The level represents how many times this player's gun modifier has been upgraded")]
    [Range(0, 5)]
    [ReadOnly]
    public int gunPoints;

    [Range(0, 5)]
    [ReadOnly]
    public int repairPoints;

    [Range(0, 5)]
    [ReadOnly]
    public int movePoints;

    [Tooltip("How many times a player has upgraded a skill, used to tell whether their levelUp panel should be enabled on level load")]
    [ReadOnly]
    public int numberOfSkillPointsChosen;

    public PlayerExperience(int newPlayerID, int newPlayerLevel, int newPlayerXP, int newPlayerGun, int newPlayerRepair, int newPlayerMove, int newPlayerChosenTotal)
    {
        playerID = newPlayerID;
        playerLevel = newPlayerLevel;
        xp = newPlayerXP;
        gunPoints = newPlayerGun;
        repairPoints = newPlayerRepair;
        movePoints = newPlayerMove;
        numberOfSkillPointsChosen = newPlayerChosenTotal;
    }
}

public class ExperienceController : MonoBehaviour
{
    [Header("Players")]
    public PlayerExperience[] playerExperienceStats = new PlayerExperience[4];
    
    [Header("Experience Required Per Level")]
    // In order of level, experience needed to hit that level
    public int[] xPPerLevel = new int[10] { 0, 200, 300, 300, 300, 400, 400, 400, 500, 500 };

    [Header("Modifiers Per Skill Level")]
    public float[] gunModifiersPerLevel = new float[5] { 1f, 0.8f, 0.7f, 0.6f, 0.5f };
    public float[] repairModifiersPerLevel = new float[5] { 1f, 0.8f, 0.7f, 0.6f, 0.5f };
    public float[] moveModifiersPerLevel = new float[5] { 1f, 1.2f, 1.3f, 1.4f, 1.5f };

    [Header("Sprites")]
    public Sprite gunSkillSprite;
    public Sprite repairSkillSprite;
    public Sprite moveSkillSprite;

    [Header("Maximums")]
    public int maxPlayerLevels = 10;
    public int maxPointsPerSkill = 5;

    private void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;   // Receive raised Photon event
    }

    void Start()
    {
        // Complete mission rewards
        GameController.I.missionC.completeMissionEvent.AddListener(MissionCompleteExperience);
    }

    /// <summary>
    /// Assign this player any additional experience they get from their character model (from their cyst)
    /// </summary>
    public void AssignStartingPoints(PlayerController player)
    {
        // Get any additional experience their character asset gives them 
        foreach (CharacterModelAttribute cm in CharacterSelectController.I.characterModels)
        {
            // Every matching model entry is applied. Points are only raised, never lowered.
            if (cm.name == player.model.characterName)
            {
                // Only update if higher than current experience values (should only happen on respawn, after level up, etc)
                if (cm.startingGunPoints > 0 &&
                    playerExperienceStats[player.playerId].gunPoints < cm.startingGunPoints)
                {
                    playerExperienceStats[player.playerId].gunPoints = cm.startingGunPoints;
                }
                if (cm.startingRepairPoints > 0 &&
                    playerExperienceStats[player.playerId].repairPoints < cm.startingRepairPoints)
                {
                    playerExperienceStats[player.playerId].repairPoints = cm.startingRepairPoints;
                }
                if (cm.startingMovePoints > 0 &&
                    playerExperienceStats[player.playerId].movePoints < cm.startingMovePoints)
                {
                    playerExperienceStats[player.playerId].movePoints = cm.startingMovePoints;
                }
            }
        }
    }

    /// <summary>
    /// Active the player levelUpPanel if the player is owned locally and has a backlog of stat points to spend
    /// </summary>
    /// <param name="player"></param>
    public void EnableLevelUpPanelIfRequired(PlayerController player)
    {
        if (player != null &&
            playerExperienceStats[player.playerId].numberOfSkillPointsChosen < (playerExperienceStats[player.playerId].playerLevel - 1) &&
            player.photonView.IsMine)
        {
            player.playerLevelUpPanel.gameObject.SetActive(true);
        }
    }

    void MissionCompleteExperience()
    {
        // Give each valid player xp for this mission
        for (int i = 0; i < GameController.I.variables.players.Length; i++)
        {
            // Players are indexed by the same id that is used for playerExperienceStats and the
            // HUD panels.
            if (GameController.I.variables.players[i] != null &&
                GameController.I.missionC.currentMission != null)
            {
                // Gain experience (this modifies the experience list)
                GainExperience(i, GameController.I.missionC.currentMission.xpReward);
            }
        }
    }

    /// <summary>
    /// Modify the experience stats. Triggers level up if experience>threshold
    /// </summary>
    /// <param name="playerID"></param>
    /// <param name="xpAmount"></param>
    public void GainExperience(int playerID, int xpAmount)
    {
        PlayerExperience info = playerExperienceStats[playerID];

        // Ensure we're not at max level
        if (info.playerLevel < maxPlayerLevels)
        {
            info.xp += xpAmount;

            // Handle level up if enough experience gained from this mission
            if (info.xp >= xPPerLevel[info.playerLevel])
            {
                LevelUp(playerID);
            }
        }

        // Update level up bar when player finishes mission
        GameController.I.variables.hud.playerPanels[playerID].UpdateXPSlider(playerID);
    }

    // Player gained a level, assign some experience to the player
    public void LevelUp(int playerID)
    {
        PlayerExperience info = playerExperienceStats[playerID];

        // Remove the experience spent on this level
        info.xp -= xPPerLevel[info.playerLevel];

        // Increment level cap
        info.playerLevel++;

        // If the player is owned locally, activate the level up UI
        PlayerController player = GameController.I.variables.players[playerID];
        if (player != null &&
            player.photonView.IsMine)
        {
            player.playerLevelUpPanel.gameObject.SetActive(true);
        }

        GameController.I.variables.hud.playerPanels[playerID].SetLevelText(playerID);
    }

    // A player gained a skill upgrade, record this in the experience stats
    public void GainASkillPoint(int playerID, SkillType skillType)
    {
        PlayerExperience info = playerExperienceStats[playerID];

        switch (skillType)
        {
            case SkillType.gun:
                // Increment skill points only if below the max
                if (info.gunPoints < maxPointsPerSkill)
                {
                    info.gunPoints++;
                }
                    
                break;
            case SkillType.repair:

                // Increment skill points only if below the max
                if (info.repairPoints < maxPointsPerSkill)
                {
                    info.repairPoints++;
                }

                break;
            case SkillType.move:

                // Increment skill points only if below the max
                if (info.movePoints < maxPointsPerSkill)
                {
                    info.movePoints++;
                }

                break;
            default:
                Debug.LogError(info + " - Experience type not recognised");
                break;
        }

        // Increment the total number of stats the player has ever chosen
        playerExperienceStats[playerID].numberOfSkillPointsChosen++;
    }

    // Return a list of all players current levels
    public int[] GetAllPlayerLevels()
    {
        // A fixed four slots are used, so playerExperienceStats must not hold more than four
        // entries. Unused slots stay at -1.
        int[] allLevels = new int[4] { -1, -1, -1, -1 };

        for (int i = 0; i < playerExperienceStats.Length; i++)
        {
            allLevels[i] = playerExperienceStats[i].playerLevel;
        }

        return allLevels;
    }

    // Return a list of all players experience
    public int[] GetAllPlayerXPs()
    {
        int[] allXPs = new int[4];

        for (int i = 0; i < playerExperienceStats.Length; i++)
        {
            allXPs[i] = playerExperienceStats[i].xp;
        }

        return allXPs;
    }

    // Return a list of all players current skill level
    public int[] GetAllPlayerPoints(SkillType skillType)
    {
        int[] allPoints = new int[4];

        for (int i = 0; i < playerExperienceStats.Length; i++)
        {
            switch (skillType)
            {
                case SkillType.gun:
                    allPoints[i] = playerExperienceStats[i].gunPoints;
                    break;
                case SkillType.repair:
                    allPoints[i] = playerExperienceStats[i].repairPoints;
                    break;
                case SkillType.move:
                    allPoints[i] = playerExperienceStats[i].movePoints;
                    break;
                default:
                    Debug.LogError("Skill type not recognized: " + skillType);
                    break;
            }
        }

        return allPoints;
    }

    // Return a list of total skills each player has purchased with their level up points
    public int[] GetPlayerChosenPoints()
    {
        int[] allNumber = new int[4];

        for (int i=0; i < playerExperienceStats.Length; i++)
        {
            allNumber[i] = playerExperienceStats[i].numberOfSkillPointsChosen;
        }

        return allNumber;
    }

    #region Master-Client Sync
    /// <summary>
    /// Master client handles transfer of experience over to clients
    /// </summary>
    /// <param name="playerExperiences"></param>
    public void LoadPlayerExperiences(PlayerExperience[] playerExperiences)
    {
        // Only the master client sends. It applies each entry locally too, since RaiseEvent with
        // default options does not send the event back to the sender.
        if (!PhotonNetwork.IsMasterClient) { return; }

        if (playerExperiences == null || playerExperiences.Length == 0) { return; }

        // Save experiences
        for (int i = 0; i < playerExperiences.Length; i++)
        {
            // Raise events so client has same experience lists as master client
            byte playerID = (byte)playerExperiences[i].playerID;
            int xp = playerExperiences[i].xp;
            byte playerLevel = (byte)playerExperiences[i].playerLevel;
            byte gunPoints = (byte)playerExperiences[i].gunPoints;
            byte repairPoints = (byte)playerExperiences[i].repairPoints;
            byte movePoints = (byte)playerExperiences[i].movePoints;
            byte numberOfSkillPointsChosen = (byte)playerExperiences[i].numberOfSkillPointsChosen;

            LoadPlayerExperienceFromEvent(playerID, xp, playerLevel, gunPoints, repairPoints, movePoints, numberOfSkillPointsChosen);

            // The payload order must match the index order the receiver reads.
            object[] data = new object[] { playerID, xp, playerLevel, gunPoints, repairPoints, movePoints, numberOfSkillPointsChosen };

            PhotonNetwork.RaiseEvent(NetworkingController.I.loadPlayerExperiences,
                                        data,
                                        RaiseEventOptions.Default,
                                        SendOptions.SendReliable);
        }
    }

    // The function invoked when the master client loads sets other client stats
    void LoadPlayerExperienceFromEvent(byte playerID, int xp, byte playerLevel, byte gunPoints, byte repairPoints, byte movePoints, byte numberOfSkillPointsChosen)
    {
        // A playerID of 4 or more, or any id past the array length, is logged and dropped.
        if (playerExperienceStats == null || playerID >= playerExperienceStats.Length)
        {
            Debug.LogError("Player experience received for unknown player id: " + playerID);
            return;
        }

        // The entry is replaced rather than changed in place, so anything holding the old
        // PlayerExperience reference keeps the stale values.
        PlayerExperience newEntry = new PlayerExperience(playerID, playerLevel, xp, gunPoints, repairPoints, movePoints, numberOfSkillPointsChosen);

        playerExperienceStats[playerID] = newEntry;

        if (GameController.I &&
            GameController.I.variables &&
            GameController.I.variables.hud.playerPanels[playerID] != null)
        {
            // Update XP slider and player text
            GameController.I.variables.hud.playerPanels[playerID].UpdateXPSlider(playerID);
            GameController.I.variables.hud.playerPanels[playerID].SetLevelText(playerID);
        }
    }

    // Event Receivers
    // This receives the experience data from master client, and sets it for our current client
    private void NetworkingClient_EventReceived(EventData obj)
    {
        if (obj.Code == NetworkingController.I.loadPlayerExperiences)
        {
            object[] data = obj.CustomData as object[];
            // Any payload with the wrong shape or types is silently ignored.
            if (data != null &&
                data.Length >= 7 &&
                data[0] is byte playerID &&
                data[1] is int xp &&
                data[2] is byte playerLevel &&
                data[3] is byte gunPoints &&
                data[4] is byte repairPoints &&
                data[5] is byte movePoints &&
                data[6] is byte numberOfSkillPointsChosen)
            {
                LoadPlayerExperienceFromEvent(playerID, xp, playerLevel, gunPoints, repairPoints, movePoints, numberOfSkillPointsChosen);
            }
        }
    }
    #endregion
    
    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }

    public enum SkillType
    {
        gun,
        repair,
        move
    }
}
