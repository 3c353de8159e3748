using UnityEngine;

/// <summary>
/// Persistent singleton that receives the game's progress events. It keeps the player's lifetime
/// stats (runs started, play time, tutorial complete, highest completed level, player level) in
/// the save file through SaveController, and logs each event. No analytics service is reached.
/// </summary>
public class AnalyticsController : MonoBehaviour
{
    public static AnalyticsController I;

    [Tooltip("Whether each event is written to the log")]
    [SerializeField] private bool logEvents = true;

    [Header("Debug")]
    [ReadOnly] [SerializeField] private AnalyticsPersistentData _stats;

    /// <summary>
    /// Loaded on first use, so an event raised before Start still counts toward the saved stats.
    /// </summary>
    AnalyticsPersistentData stats
    {
        get
        {
            if (_stats == null)
            {
                _stats = SaveController.I ? SaveController.I.LoadAnalyticsStats() : null;
                // Loading can be switched off, in which case counting starts from zero.
                if (_stats == null)
                {
                    _stats = new AnalyticsPersistentData();
                }
            }
            return _stats;
        }
    }

    private void Awake()
    {
        // A duplicate from a reloaded scene destroys itself, so the first instance persists.
        if (I != this && I != null)
        {
            Destroy(gameObject);
            return;
        }

        I = this;
        DontDestroyOnLoad(gameObject);

        // Cleared so the stats are read from the save file on first use rather than kept from the
        // inspector.
        _stats = null;
    }

    void Start()
    {
        LogEvent("Session start, runs started so far: " + stats.totalRunsStarted);
    }

    private void Update()
    {
        // Play time counts real time while a run is going, paused or not.
        if (GameController.I && !GameController.I.gameHasEnded)
        {
            stats.totalPlayTime += Time.unscaledDeltaTime;
        }
    }

    private void OnApplicationQuit()
    {
        SaveStats();
    }

    #region Events

    public void RunStart()
    {
        stats.totalRunsStarted++;
        LogEvent("Run start " + stats.totalRunsStarted);
        SaveStats();
    }

    public void GameOver()
    {
        LogEvent("Game over, play time " + Mathf.RoundToInt(stats.totalPlayTime) + "s");
        SaveStats();
    }

    public void GameSceneStart()
    {
        LogEvent("Game scene start");
    }

    public void TutorialStart()
    {
        LogEvent("Tutorial start");
    }

    public void TutorialComplete()
    {
        stats.tutorialComplete = true;
        LogEvent("Tutorial complete");
        SaveStats();
    }

    public void MissionStart(float progressLevel)
    {
        LogEvent("Mission start at progress level " + progressLevel);
    }

    /// <summary>
    /// The highest completed level only rises.
    /// </summary>
    public void MissionComplete(float progressLevel)
    {
        if (progressLevel > stats.highestCompletedLevelIndex)
        {
            stats.highestCompletedLevelIndex = progressLevel;
        }
        LogEvent("Mission complete at progress level " + progressLevel);
        SaveStats();
    }

    public void BossStart(int worldIndex)
    {
        LogEvent("Boss start in world " + worldIndex);
    }

    public void BossComplete(int worldIndex)
    {
        LogEvent("Boss complete in world " + worldIndex);
    }

    public void WorldComplete(int worldIndex)
    {
        LogEvent("World complete " + worldIndex);
        SaveStats();
    }

    public void LevelUpCharacter(int playerLevel, ExperienceController.SkillType skill)
    {
        LogEvent("Character level " + playerLevel + ", skill " + skill);
    }

    public void GainAchievement(Achievement achievement)
    {
        if (achievement == null) { return; }
        LogEvent("Achievement " + achievement.requirementTextKey);
    }

    public void PurchaseShopItem(ShopItem shopItem)
    {
        if (shopItem == null) { return; }
        LogEvent("Shop item installed " + shopItem.name);
    }

    public void UnlockNightmareMode(int nightmareLevel)
    {
        LogEvent("Nightmare level unlocked " + nightmareLevel);
        SaveStats();
    }

    public void UnlockDemoNightmareMode(int nightmareLevel)
    {
        LogEvent("Demo nightmare level unlocked " + nightmareLevel);
        SaveStats();
    }

    #endregion

    void SaveStats()
    {
        // The player level is the meta level, read at each save.
        if (PlayerLevelController.I)
        {
            stats.playerLevel = PlayerLevelController.I.playerLevel;
        }

        if (SaveController.I)
        {
            SaveController.I.SaveAnalyticsStats(stats);
        }
    }

    void LogEvent(string message)
    {
        if (logEvents)
        {
            Debug.Log("Analytics: " + message);
        }
    }
}
