/*
 * Keeps the player's level, XP, prestige count and two unlocked nightmare levels in one persistent
 * instance reachable through I. Start loads the saved values from SaveController; GainXP adds XP,
 * calls LevelUp once per threshold crossed, and saves, while the two Increase methods overwrite
 * one nightmare level, report it to analytics and save. Every save writes all five values together
 * as one PlayerLevelPersistentData, so each save path must copy them all. Prestige colours and
 * icons are looked up by prestige level.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Controls which features/options the player has unlocked
/// </summary>
public class PlayerLevelController : MonoBehaviour
{
    public static PlayerLevelController I;

    [SerializeField] private bool loadPlayerLevelStatsOnStart = true;

    [Tooltip("How much more XP players get if they hit their personal best in a run")]
    public float personalBestXPMultiplier = 1.2f;

    [Header("Player Stats")]
    [Tooltip("The player's current level")]
    [SerializeField] private ObscuredInt _playerLevel = 1;
    [Tooltip("How much XP the player has towards their next level")]
    [SerializeField] private ObscuredInt _playerXP = 0;
    [Tooltip("How many times the player has prestiged (reset all of their unlocks in exchange for a new character and title)")]
    [SerializeField] private ObscuredInt _playerPrestigeLevel = 0;

    [Tooltip("Max nightmare level unlocked in campaign mode")]
    [SerializeField] private ObscuredInt _nightmareLevel = 0;
    [Tooltip("Max nightmare level unlocked while playing challenge mode in the demo")]
    [SerializeField] private ObscuredInt _demoNightmareLevel = 0;

    [Header("Graphs")]
    public XpManager xpGraphs;

    [Header("Prestige Visuals")]
    public Color[] prestigeColors;
    public Sprite[] prestigeIcons;

    #region main functions

    /// <summary>
    /// A second instance, for example from reloading the scene that holds this object, destroys
    /// itself so the first one and its loaded stats survive scene loads.
    /// </summary>
    private void Awake()
    {
        if (I != this && I != null)
        {
            Destroy(gameObject);
            return;
        }

        I = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // When this is off, the serialized inspector values stay as the starting stats.
        if (loadPlayerLevelStatsOnStart)
        {
            PlayerLevelPersistentData playerLevelStats = SaveController.I.LoadPlayerLevelStats();

            playerLevel = playerLevelStats.playerLevel;
            playerXP = playerLevelStats.playerXP;
            playerPrestigeLevel = playerLevelStats.playerPrestigeLevel;
            demoNightmareLevel = playerLevelStats.demoNightmareLevel;
            nightmareLevel = playerLevelStats.nightmareLevel;
        }
    }

    #endregion // main functions

    #region private functions

    public int playerLevel
    {
        get => _playerLevel;
        // Stored as ObscuredInt behind plain int properties; the setters convert explicitly and
        // the getters rely on the type's implicit conversion back to int.
        set => _playerLevel = (ObscuredInt)value;
    }

    public int playerXP
    {
        get => _playerXP;
        set => _playerXP = (ObscuredInt)value;
    }

    public int playerPrestigeLevel
    {
        get => _playerPrestigeLevel;
        set => _playerPrestigeLevel = (ObscuredInt)value;
    }

    public int nightmareLevel
    {
        get => _nightmareLevel;
        set => _nightmareLevel = (ObscuredInt)value;
    }

    public int demoNightmareLevel
    {
        get => _demoNightmareLevel;
        set => _demoNightmareLevel = (ObscuredInt)value;
    }

    #endregion // private functions

    #region public functions

    /// <summary>
    /// Adds xp to the player's total, levels up while enough xp has been earned, and saves the player's level stats
    /// </summary>
    /// <param name="xpAmount"></param>
    public void GainXP(int xpAmount)
    {        
        // Past level 10 no XP is added and nothing is saved.
        if (playerLevel > 10)
        {
            Debug.LogError("Trying to gain xp past max level");
            return;
        }

        playerXP += xpAmount;

        //level up if earned enough xp
        if (playerXP >= xpGraphs.GetXPValue("xpRequiredPerLevel", playerLevel))
        {
            // One gain can cross several levels: with 30 XP at level 3, a gain of 150 and 100
            // needed at level 3 leaves 80 at level 4; if level 4 needs 120, the loop stops there.
            while (playerXP >= xpGraphs.GetXPValue("xpRequiredPerLevel", playerLevel))
            {
                // The float requirement is rounded before it is subtracted from the int XP, and
                // the clamp keeps XP from going below zero.
                playerXP = Mathf.Clamp(playerXP - Mathf.RoundToInt(xpGraphs.GetXPValue("xpRequiredPerLevel", playerLevel)), 0, int.MaxValue);
                LevelUp(playerLevel + 1);
            }
        }

        //save to player's overall xp stats
        PlayerLevelPersistentData data = new PlayerLevelPersistentData();
        data.playerLevel = playerLevel;
        data.playerXP = playerXP;
        data.playerPrestigeLevel = playerPrestigeLevel;
        data.demoNightmareLevel = demoNightmareLevel;
        data.nightmareLevel = nightmareLevel;

        SaveController.I.SavePlayerLevel(data);
    }

    /// <summary>
    /// Get the color linked to the level. 0 is not prestiged, then 1-3 are prestigers
    /// </summary>
    /// <param name="prestigeLevel"></param>
    /// <returns></returns>
    public Color GetPrestigeColor(int prestigeLevel)
    {
        if (prestigeLevel <= 0)
        {
            Debug.LogError("Trying to get sprite for prestige level 0");
            return Color.white;
        }
        
        // Level 0 and below are rejected above; levels past the end reuse the last entry, so with
        // four colours prestige 6 gets index 3.
        if (prestigeLevel < prestigeColors.Length)
        {
            return prestigeColors[prestigeLevel];
        }
        else
        {
            return prestigeColors[prestigeColors.Length - 1];
        }
    }

    /// <summary>
    /// Get the icon sprite linked to the level. 0 is not prestiged, then 1-3 are prestigers
    /// </summary>
    /// <param name="prestigeLevel"></param>
    /// <returns></returns>
    public Sprite GetPrestigeSprite(int prestigeLevel)
    {
        if (prestigeLevel <= 0)
        {
            Debug.LogError("Trying to get sprite for prestige level 0");
            return null;
        }

        // Same lookup as GetPrestigeColor, except that level 0 or below returns null instead of
        // white.
        if (prestigeLevel < prestigeIcons.Length)
        {
            return prestigeIcons[prestigeLevel];
        }
        else
        {
            return prestigeIcons[prestigeIcons.Length - 1];
        }
    }

    /// <summary>
    /// Level the player up, prestiging and resetting to level 1 when reaching the max level
    /// </summary>
    /// <param name="toLevel"></param>
    public void LevelUp(int toLevel)
    {
        // Achievements see the requested level before any prestige reset, so reaching 10 reports
        // 10 and then the new prestige count.
        AchievementController.I.list.LevelUp(toLevel);

        // Reaching level 10 adds one prestige and restarts at level 1; inside GainXP's loop, the
        // next requirement checked is then level 1's.
        if (toLevel >= 10)
        {
            playerPrestigeLevel++;
            AchievementController.I.list.Prestige(playerPrestigeLevel);

            toLevel = 1;
        }

        playerLevel = toLevel;
    }

    public void IncreaseDemoNightmareLevel(int newNightmareLevel)
    {
        // Assigned outright rather than compared with the current value, so a lower level passed
        // in replaces a higher one.
        demoNightmareLevel = newNightmareLevel;
        AnalyticsController.I.UnlockDemoNightmareMode(demoNightmareLevel);

        PlayerLevelPersistentData data = new PlayerLevelPersistentData();
        data.playerLevel = playerLevel;
        data.playerXP = playerXP;
        data.playerPrestigeLevel = playerPrestigeLevel;
        data.demoNightmareLevel = demoNightmareLevel;
        data.nightmareLevel = nightmareLevel;

        SaveController.I.SavePlayerLevel(data);
    }

    public void IncreaseNightmareLevel(int newNightmareLevel)
    {
        nightmareLevel = newNightmareLevel;
        AnalyticsController.I.UnlockNightmareMode(nightmareLevel);

        // Same full snapshot as in GainXP, so the saved record keeps the other stats as they are.
        PlayerLevelPersistentData data = new PlayerLevelPersistentData();
        data.playerLevel = playerLevel;
        data.playerXP = playerXP;
        data.playerPrestigeLevel = playerPrestigeLevel;
        data.demoNightmareLevel = demoNightmareLevel;
        data.nightmareLevel = nightmareLevel;

        SaveController.I.SavePlayerLevel(data);
    }
    
    #endregion // public functions
}
