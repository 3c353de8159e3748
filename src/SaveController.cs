/*
 * Persists player settings, achievements, rewards, analytics, personal bests, player level,
 * per-scenario stats and scenario setups through the ES3 key-value store, and caches the last
 * object of each kind that was saved or loaded. One instance is kept across scene loads, and Start
 * fills the caches for achievements, settings, analytics, personal bests and scenario stats. Each
 * Save and Load method checks its switch, probes the store with ThrowsException on one of its own
 * keys and stops if that read fails, then moves every field under its own prefixed key. Missing
 * keys fall back to the defaults of a newly built data object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//Handles saving and loading game data such as settings, progress, and analytics
public class SaveController : MonoBehaviour
{

    #region SINGLETON

    public static SaveController I;

    #endregion

    #region VARIABLES

    [HeaderAttribute("Saving & Loading")]
    [SerializeField] private bool saveGameStats = true;
    /// <summary>
    /// When false, every Load method returns null at once, so callers must handle null as well as
    /// default-filled objects.
    /// </summary>
    [SerializeField] private bool loadGameStats = true;

    /// <summary>
    /// Read only by CheckIfHasAutosaveData, which inspects its currentData.
    /// </summary>
    public AutosaveController autosaveController;

    /// <summary>
    /// Lets editor play sessions write stats; with it false, the Save methods that consult
    /// shouldSave write nothing in the editor.
    /// </summary>
    [SerializeField] private bool saveStatsFromEditorSessions = false;

    //Debug Settings
    [HeaderAttribute("Debug Settings")]
    [Tooltip("Stores a reference to whether the player has seen the intro (reset when application is quit)")] public bool hasCompletedTutorialThisSession = false;

    //Default scenario
    [SerializeField] private Scenario defaultScenario;

    //Debug
    [HeaderAttribute("Debug")]
    [ReadOnlyAttribute, SerializeField] private AchievementsPersistentData savedAchievements;
    /// <summary>
    /// Cache fields: each Save method points its field at the object just written and each Load
    /// method at the object just read, so the inspector shows the last data that passed through;
    /// LoadRewards can set savedRewards back to null.
    /// </summary>
    [ReadOnlyAttribute, SerializeField] private RewardsPersistentData savedRewards;
    /// <summary>
    /// Public so other code can read the current settings without another store read; it is null
    /// until Start runs LoadSettings, and it stays null if loading is switched off.
    /// </summary>
    [ReadOnlyAttribute] public SettingsPersistentData savedSettings;
    [ReadOnlyAttribute, SerializeField] private AnalyticsPersistentData savedAnalytics;
    [ReadOnlyAttribute, SerializeField] private PersonalBestsPersistentData savedPBs;
    [ReadOnlyAttribute, SerializeField] private PlayerLevelPersistentData savedPlayerLevel;
    [ReadOnlyAttribute, SerializeField] private PlayerScenarioStatsPersistentData savedScenarioStats;


    #endregion

    #region BUILT-IN

    /// <summary>
    /// The caches are cleared here and filled in Start, so any code that reads them before this
    /// object's Start sees null.
    /// </summary>
    void Awake()
    {
        if (I != this && I != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            I = this;
            // Keeps the controller and its caches alive when scenes change.
            DontDestroyOnLoad(this.gameObject);
        }

        savedAchievements = null;
        savedSettings = null;
        savedAnalytics = null;
        savedPBs = null;
        savedScenarioStats = null;
    }

    /// <summary>
    /// Fills five of the seven caches; savedRewards and savedPlayerLevel are set only when
    /// LoadRewards or LoadPlayerLevelStats is called. Each loader also assigns its own cache, so
    /// these assignments store the same object a second time.
    /// </summary>
    private void Start()
    {
        savedAchievements = LoadAchievements();
        savedSettings = LoadSettings();
        savedAnalytics = LoadAnalyticsStats();
        savedPBs = LoadPBStats();
        savedScenarioStats = LoadPlayerScenarioStats();
    }
    #endregion

    #region METHODS

    /// <summary>
    /// True only when the autosave controller holds data and that data is flagged as having an
    /// autosave; a null currentData counts as no autosave.
    /// </summary>
    public bool CheckIfHasAutosaveData()
    {
        if (autosaveController.currentData != null && autosaveController.currentData.hasAutosaveData)
        {
            return true;
        }
        return false;
    }

    #region HELPER

    /// <summary>
    /// Decides whether Save methods may write. Example: saveGameStats true in the editor with
    /// saveStatsFromEditorSessions false gives false; the same settings in a built player give
    /// true; saveGameStats false gives false everywhere.
    /// </summary>
    private bool shouldSave()
    {
        if (saveGameStats)
        {
            if (Application.isEditor)
            {
                if (saveStatsFromEditorSessions)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    private bool shouldLoad()
    {
        return loadGameStats;
    }

    /// <summary>
    /// Probes the store by asking whether a key exists and reports true only if that call throws,
    /// for example when the save file cannot be read; whether the key is present is ignored. Every
    /// Save and Load method except the scenario pair calls this first and backs out on true.
    /// </summary>
    private bool ThrowsException(string key)
    {
        try
        {
            ES3.KeyExists(key);
        }
        catch (Exception)
        {
            Debug.LogError("Unable to load key: " + key);
            return true;
        }

        return false;
    }

    #endregion

    #region ACHIEVEMENTS

    /// <summary>
    /// Flattens the achievement list into three parallel lists, where index a in each belongs to
    /// data[a], then adds four running totals read from AchievementController.I. All seven values
    /// go to separate keys, and the same lists are put into the cache.
    /// </summary>
    public void SaveAchievements(List<Achievement> data)
    {
        if (!shouldSave())
        {
            return;
        }
        if (ThrowsException("ach_achievementKeys"))
        {
            return;
        }

        List<string> achievementKeys = new List<string>();
        List<int> achievementValues = new List<int>();
        List<int> achievementValuesAtStartOfRun = new List<int>();
        for (int a = 0; a < data.Count; a++)
        {
            achievementKeys.Add(data[a].requirementTextKey);
            achievementValues.Add(data[a].currentValue);
            achievementValuesAtStartOfRun.Add(data[a].valueAtStartOfRun);
        }

        int totalCombatMissionsCompleted = AchievementController.I.totalCombatMissionsCompleted;
        int totalMinigameMissionsCompleted = AchievementController.I.totalMinigameMissionsCompleted;
        int totalSurvivalMissionsCompleted = AchievementController.I.totalSurvivalMissionsCompleted;

        int totalMoneySpent = AchievementController.I.totalMoneySpent;

        // LoadAchievements reads these lists back by the same keys, so the value lists stay
        // aligned with the requirement keys only if all three are written together like this.
        ES3.Save("ach_achievementKeys", achievementKeys);
        ES3.Save("ach_achievementValues", achievementValues);
        ES3.Save("ach_achievementValuesAtStartOfRun", achievementValuesAtStartOfRun);

        ES3.Save("ach_totalCombatMissionsCompleted", totalCombatMissionsCompleted);
        ES3.Save("ach_totalMinigameMissionsCompleted", totalMinigameMissionsCompleted);
        ES3.Save("ach_totalSurvivalMissionsCompleted", totalSurvivalMissionsCompleted);
        ES3.Save("ach_totalMoneySpent", totalMoneySpent);

        AchievementsPersistentData newAch = new AchievementsPersistentData();
        newAch.requirementKeys = achievementKeys;
        newAch.currentValues = achievementValues;
        newAch.valuesAtStartOfRun = achievementValuesAtStartOfRun;
        newAch.totalCombatMissionsCompleted = totalCombatMissionsCompleted;
        newAch.totalMinigameMissionsCompleted = totalMinigameMissionsCompleted;
        newAch.totalSurvivalMissionsCompleted = totalSurvivalMissionsCompleted;
        newAch.totalMoneySpent = totalMoneySpent;
        savedAchievements = newAch;
    }

    /// <summary>
    /// Returns null if loading is off, and an empty object with zero totals if the probe fails.
    /// </summary>
    public AchievementsPersistentData LoadAchievements()
    {
        if (!shouldLoad())
        {
            return null;
        }
        AchievementsPersistentData returnAch = new AchievementsPersistentData();

        if (ThrowsException("ach_achievementKeys"))
        {
            return returnAch;
        }

        // Reads anything only when the combat total key exists, so a store holding the lists but
        // not that total yields empty lists; each load keeps the constructor's empty list or zero
        // as its default for a missing key.
        if (ES3.KeyExists("ach_totalCombatMissionsCompleted"))
        {
            returnAch.requirementKeys = ES3.Load("ach_achievementKeys", returnAch.requirementKeys);
            returnAch.currentValues = ES3.Load("ach_achievementValues", returnAch.currentValues);
            returnAch.valuesAtStartOfRun = ES3.Load("ach_achievementValuesAtStartOfRun", returnAch.valuesAtStartOfRun);

            returnAch.totalCombatMissionsCompleted = ES3.Load("ach_totalCombatMissionsCompleted", returnAch.totalCombatMissionsCompleted);
            returnAch.totalMinigameMissionsCompleted = ES3.Load("ach_totalMinigameMissionsCompleted", returnAch.totalMinigameMissionsCompleted);
            returnAch.totalSurvivalMissionsCompleted = ES3.Load("ach_totalSurvivalMissionsCompleted", returnAch.totalSurvivalMissionsCompleted);

            returnAch.totalMoneySpent = ES3.Load("ach_totalMoneySpent", returnAch.totalMoneySpent);
        }

        savedAchievements = returnAch;
        return returnAch;
    }

    #endregion
    #region REWARDS

    /// <summary>
    /// Skips null entries instead of writing placeholders, so names and active flags stay paired by
    /// index even when the input has gaps. Example: [A active, null, B inactive] saves names [A, B]
    /// and flags [true, false].
    /// </summary>
    public void SaveRewards(List<RewardActive> rewards)
    {
        if (!shouldSave())
        {
            return;
        }
        if (rewards == null)
        {
            return;
        }
        if (ThrowsException("rew_rewardNames"))
        {
            return;
        }

        List<string> rewardNames = new List<string>();
        List<bool> rewardsActive = new List<bool>();
        if (rewards.Count > 0)
        {
            for (int a = 0; a < rewards.Count; a++)
            {
                if (rewards[a] != null)
                {
                    // The name comes from each entry's reward object, so two rewards sharing a
                    // name are saved as separate entries with the same name.
                    rewardNames.Add(rewards[a].reward.name);
                    rewardsActive.Add(rewards[a].isActive);
                }
            }
        }

        ES3.Save("rew_rewardNames", rewardNames);
        ES3.Save("rew_rewardsActive", rewardsActive);

        RewardsPersistentData newSave = new RewardsPersistentData();
        newSave.rewardNames = rewardNames;
        newSave.rewardsActive = rewardsActive;
        savedRewards = newSave;
    }

    /// <summary>
    /// Unlike the other loaders, returns null both when the probe fails and when no reward names
    /// are stored, so a null result does not tell an empty save from an unreadable one.
    /// </summary>
    public RewardsPersistentData LoadRewards()
    {
        if (!shouldLoad())
        {
            return null;
        }
        if (ThrowsException("rew_rewardNames"))
        {
            return null;
        }

        RewardsPersistentData returnRew = null;
        List<string> rewardNames = new List<string>();
        rewardNames = ES3.Load("rew_rewardNames", rewardNames);

        List<bool> rewardsActive = new List<bool>();
        rewardsActive = ES3.Load("rew_rewardsActive", rewardsActive);

        // An empty name list leaves returnRew null, and that null also replaces the cache.
        if (rewardNames.Count > 0)
        {
            returnRew = new RewardsPersistentData();
            returnRew.rewardNames = rewardNames;
            returnRew.rewardsActive = rewardsActive;
        }

        savedRewards = returnRew;
        return returnRew;
    }

    #endregion
    #region SETTINGS

    /// <summary>
    /// Writes all fourteen settings under set_ keys and caches the same object; a null argument
    /// writes nothing.
    /// </summary>
    public void SaveSettings(SettingsPersistentData settingsToSave)
    {
        if (!shouldSave())
        {
            return;
        }

        if (settingsToSave == null)
        {
            return;
        }
        if (ThrowsException("set_cameraShake"))
        {
            return;
        }

        ES3.Save("set_cameraShake", settingsToSave.cameraShake);
        ES3.Save("set_controllerRumble", settingsToSave.controllerRumble);
        ES3.Save("set_keyboardAiming", settingsToSave.keyboardAiming);
        
        ES3.Save("set_backgroundParallax", settingsToSave.backgroundParallax);
        ES3.Save("set_shipHover", settingsToSave.shipHover);
        ES3.Save("set_playerNameLabels", settingsToSave.playerNameLabels);
        ES3.Save("set_crewCanDoOtherTasks", settingsToSave.crewCanDoOtherTasks);
        ES3.Save("set_chatFilterActive", settingsToSave.chatFilterActive);

        ES3.Save("set_shipName", settingsToSave.shipName);
        ES3.Save("set_defaultDifficulty", settingsToSave.defaultDifficulty);

        ES3.Save("set_forceControllerSprites", settingsToSave.forceControllerSprites);
        ES3.Save("set_musicVolume", settingsToSave.musicVolume);
        ES3.Save("set_sfxVolume", settingsToSave.sfxVolume);
        ES3.Save("set_language", settingsToSave.language);

        savedSettings = settingsToSave;
    }

    /// <summary>
    /// Starts from a new SettingsPersistentData, so any key not found keeps its field initializer,
    /// for example 0.5 for both volumes; a failed probe returns those defaults untouched.
    /// </summary>
    public SettingsPersistentData LoadSettings()
    {
        if (!shouldLoad())
        {
            return null;
        }

        SettingsPersistentData returnCus = new SettingsPersistentData();

        if (ThrowsException("set_cameraShake"))
        {
            return returnCus;
        }

        returnCus.cameraShake = ES3.Load("set_cameraShake", returnCus.cameraShake);
        returnCus.controllerRumble = ES3.Load("set_controllerRumble", returnCus.controllerRumble);
        returnCus.keyboardAiming = ES3.Load("set_keyboardAiming", returnCus.keyboardAiming);

        returnCus.backgroundParallax = ES3.Load("set_backgroundParallax", returnCus.backgroundParallax);
        returnCus.shipHover = ES3.Load("set_shipHover", returnCus.shipHover);
        returnCus.playerNameLabels = ES3.Load("set_playerNameLabels", returnCus.playerNameLabels);
        returnCus.crewCanDoOtherTasks = ES3.Load("set_crewCanDoOtherTasks", returnCus.crewCanDoOtherTasks);
        returnCus.chatFilterActive = ES3.Load("set_chatFilterActive", returnCus.chatFilterActive);

        // The ship name uses the typed load that takes no fallback value, so it is guarded by
        // KeyExists to keep the default name when the key is absent.
        if (ES3.KeyExists("set_shipName"))
        {
            returnCus.shipName = ES3.Load<string>("set_shipName");
        }
        returnCus.defaultDifficulty = ES3.Load("set_defaultDifficulty", returnCus.defaultDifficulty);

        returnCus.forceControllerSprites = ES3.Load("set_forceControllerSprites", returnCus.forceControllerSprites);
        returnCus.musicVolume = ES3.Load("set_musicVolume", returnCus.musicVolume);
        returnCus.sfxVolume = ES3.Load("set_sfxVolume", returnCus.sfxVolume);
        returnCus.language = ES3.Load("set_language", returnCus.language);

        savedSettings = returnCus;
        return returnCus;
    }

    #endregion
    #region ANALYTICS

    /// <summary>
    /// Writes five analytics values under ana_ keys; null input or a failed probe leaves both the
    /// store and the cache unchanged.
    /// </summary>
    public void SaveAnalyticsStats(AnalyticsPersistentData analyticsDataToSave)
    {
        if (!shouldSave())
        {
            return;
        }

        if (analyticsDataToSave == null)
        {
            return;
        }
        if (ThrowsException("ana_highestCompletedLevelIndex"))
        {
            return;
        }

        ES3.Save("ana_highestCompletedLevelIndex", analyticsDataToSave.highestCompletedLevelIndex);
        ES3.Save("ana_totalRunsStarted", analyticsDataToSave.totalRunsStarted);
        ES3.Save("ana_totalPlayTime", analyticsDataToSave.totalPlayTime);
        ES3.Save("ana_tutorialComplete", analyticsDataToSave.tutorialComplete);
        ES3.Save("ana_playerLevel", analyticsDataToSave.playerLevel);

        savedAnalytics = analyticsDataToSave;
    }

    /// <summary>
    /// Missing keys stay at zero or false, the defaults of a fresh AnalyticsPersistentData.
    /// </summary>
    public AnalyticsPersistentData LoadAnalyticsStats()
    {
        if (!shouldLoad())
        {
            return null;
        }

        AnalyticsPersistentData returnAna = new AnalyticsPersistentData();

        if (ThrowsException("ana_highestCompletedLevelIndex"))
        {
            return returnAna;
        }

        returnAna.highestCompletedLevelIndex = ES3.Load("ana_highestCompletedLevelIndex", returnAna.highestCompletedLevelIndex);
        returnAna.totalRunsStarted = ES3.Load("ana_totalRunsStarted", returnAna.totalRunsStarted);
        returnAna.totalPlayTime = ES3.Load("ana_totalPlayTime", returnAna.totalPlayTime);
        returnAna.tutorialComplete = ES3.Load("ana_tutorialComplete", returnAna.tutorialComplete);
        returnAna.playerLevel = ES3.Load("ana_playerLevel", returnAna.playerLevel);

        savedAnalytics = returnAna;
        return returnAna;
    }

    #endregion
    #region BESTS

    /// <summary>
    /// Writes the three previous-run lists and eight best values, reading the best values through
    /// their properties.
    /// </summary>
    public void SavePBStats(PersonalBestsPersistentData pBsToSave)
    {
        if (!shouldSave())
        {
            return;
        }

        if (pBsToSave == null)
        {
            return;
        }
        if (ThrowsException("pb_easyPreviousRunProgress"))
        {
            return;
        }

        ES3.Save("pb_easyPreviousRunProgress", pBsToSave.easyPreviousRunProgress);
        ES3.Save("pb_mediumPreviousRunProgress", pBsToSave.mediumPreviousRunProgress);
        ES3.Save("pb_hardPreviousRunProgress", pBsToSave.hardPreviousRunProgress);
        ES3.Save("pb_missionsComplete", pBsToSave.missionsComplete);
        ES3.Save("pb_enemiesKilled", pBsToSave.enemiesKilled);
        ES3.Save("pb_runDuration", pBsToSave.runDuration);
        ES3.Save("pb_damageDealt", pBsToSave.damageDealt);
        ES3.Save("pb_damageReceived", pBsToSave.damageReceived);
        ES3.Save("pb_damageRepaired", pBsToSave.damageRepaired);
        ES3.Save("pb_upgradesInstalled", pBsToSave.upgradesInstalled);
        ES3.Save("pb_itemsPurchased", pBsToSave.itemsPurchased);

        savedPBs = pBsToSave;
    }

    public PersonalBestsPersistentData LoadPBStats()
    {
        if (!shouldLoad())
        {
            return null;
        }

        PersonalBestsPersistentData returnPad = new PersonalBestsPersistentData();

        if (ThrowsException("pb_easyPreviousRunProgress"))
        {
            return returnPad;
        }

        // The best values below pass through setters that accept only a larger value; a fresh
        // object starts at zero, so a stored 12 is kept, while a stored negative value would leave
        // the field at 0.
        returnPad.easyPreviousRunProgress = ES3.Load("pb_easyPreviousRunProgress", returnPad.easyPreviousRunProgress);
        returnPad.mediumPreviousRunProgress = ES3.Load("pb_mediumPreviousRunProgress", returnPad.mediumPreviousRunProgress);
        returnPad.hardPreviousRunProgress = ES3.Load("pb_hardPreviousRunProgress", returnPad.hardPreviousRunProgress);
        returnPad.missionsComplete = ES3.Load("pb_missionsComplete", returnPad.missionsComplete);
        returnPad.enemiesKilled = ES3.Load("pb_enemiesKilled", returnPad.enemiesKilled);
        returnPad.runDuration = ES3.Load("pb_runDuration", returnPad.runDuration);
        returnPad.damageDealt = ES3.Load("pb_damageDealt", returnPad.damageDealt);
        returnPad.damageReceived = ES3.Load("pb_damageReceived", returnPad.damageReceived);
        returnPad.damageRepaired = ES3.Load("pb_damageRepaired", returnPad.damageRepaired);
        returnPad.upgradesInstalled = ES3.Load("pb_upgradesInstalled", returnPad.upgradesInstalled);
        returnPad.itemsPurchased = ES3.Load("pb_itemsPurchased", returnPad.itemsPurchased);

        savedPBs = returnPad;
        return returnPad;
    }

    #endregion
    #region PLAYER LEVEL

    /// <summary>
    /// Writes five level values; afterwards the cache refers to the caller's object.
    /// </summary>
    public void SavePlayerLevel(PlayerLevelPersistentData playerLevelToSave)
    {
        if (!shouldSave())
        {
            return;
        }

        if (playerLevelToSave == null)
        {
            return;
        }
        if (ThrowsException("lev_playerLevel"))
        {
            return;
        }

        ES3.Save("lev_playerLevel", playerLevelToSave.playerLevel);
        ES3.Save("lev_playerXP", playerLevelToSave.playerXP);
        ES3.Save("lev_playerPrestigeLevel", playerLevelToSave.playerPrestigeLevel);
        ES3.Save("lev_demoNightmareLevel", playerLevelToSave.demoNightmareLevel);
        ES3.Save("lev_nightmareLevel", playerLevelToSave.nightmareLevel);
        
        savedPlayerLevel = playerLevelToSave;
    }

    /// <summary>
    /// Missing keys keep playerLevel at 1 and the other values at 0, the defaults of
    /// PlayerLevelPersistentData.
    /// </summary>
    public PlayerLevelPersistentData LoadPlayerLevelStats()
    {
        if (!shouldLoad())
        {
            return null;
        }

        PlayerLevelPersistentData returnLev = new PlayerLevelPersistentData();

        if (ThrowsException("lev_playerLevel"))
        {
            return returnLev;
        }

        returnLev.playerLevel = ES3.Load("lev_playerLevel", returnLev.playerLevel);
        returnLev.playerXP = ES3.Load("lev_playerXP", returnLev.playerXP);
        returnLev.playerPrestigeLevel = ES3.Load("lev_playerPrestigeLevel", returnLev.playerPrestigeLevel);
        returnLev.demoNightmareLevel = ES3.Load("lev_demoNightmareLevel", returnLev.demoNightmareLevel);
        returnLev.nightmareLevel = ES3.Load("lev_nightmareLevel", returnLev.nightmareLevel);

        savedPlayerLevel = returnLev;
        return returnLev;
    }

    #endregion
    #region SCENARIO STATS

    /// <summary>
    /// Stores the names list and the difficulties list under two keys; nothing here checks that the
    /// two have the same length.
    /// </summary>
    public void SavePlayerScenarioStats(PlayerScenarioStatsPersistentData statsToSave)
    {
        if (!shouldSave())
        {
            return;
        }

        if (statsToSave == null)
        {
            return;
        }
        if (ThrowsException("sceStats_names"))
        {
            return;
        }

        ES3.Save("sceStats_names", statsToSave.scenarioNames);
        ES3.Save("sceStats_difficulties", statsToSave.scenarioDifficulties);

        savedScenarioStats = statsToSave;
    }

    /// <summary>
    /// Missing keys leave the two empty lists from the field initializers.
    /// </summary>
    public PlayerScenarioStatsPersistentData LoadPlayerScenarioStats()
    {
        if (!shouldLoad())
        {
            return null;
        }


        PlayerScenarioStatsPersistentData returnStats = new PlayerScenarioStatsPersistentData();

        if (ThrowsException("sceStats_names"))
        {
            return returnStats;
        }

        returnStats.scenarioNames = ES3.Load("sceStats_names", returnStats.scenarioNames);
        returnStats.scenarioDifficulties = ES3.Load("sceStats_difficulties", returnStats.scenarioDifficulties);

        savedScenarioStats = returnStats;
        return returnStats;
    }

    #endregion
    #region SCENARIO

    /// <summary>
    /// Writes a scenario to the given ES3 settings target, or to the default file when none is
    /// given. Unlike the other Save methods it does not consult shouldSave, so it writes even in
    /// editor sessions with stat saving off. A null scenario is replaced by this object's
    /// defaultScenario field.
    /// </summary>
    public void SaveScenario(Scenario scenario, ES3Settings customSaveFile = null)
    {
        if (scenario == null)
        {
            scenario = defaultScenario;
        }
        
        if(customSaveFile == null)
        {
            customSaveFile = ES3Settings.defaultSettings;
        }
        // Probes the target with the same settings before writing; if that read throws, nothing is
        // written.
        try
        {
            ES3.KeyExists("sce_isCustom", customSaveFile);
        }
        catch (Exception)
        {
            Debug.LogError("Unable to save scenario data");
            return;
        }

        // The custom flag and the name are what LoadScenario uses to choose between rebuilding the
        // tuning values and looking the scenario up by name.
        ES3.Save("sce_isCustom", scenario.isCustomScenario, customSaveFile);
        ES3.Save("sce_name", scenario.name, customSaveFile);

        ES3.Save("sce_shipHealth", scenario.shipHealth, customSaveFile);
        ES3.Save("sce_oxygenDrain", scenario.oxygenDrain, customSaveFile);
        ES3.Save("sce_playerDamage", scenario.playerDamage, customSaveFile);
        ES3.Save("sce_overheat", scenario.overheat, customSaveFile);
        ES3.Save("sce_ammoRespawn", scenario.ammoRespawn, customSaveFile);
        ES3.Save("sce_enemyHealth", scenario.enemyHealth, customSaveFile);
        ES3.Save("sce_enemyCrew", scenario.enemyCrew, customSaveFile);
        ES3.Save("sce_enemyMoveSpeed", scenario.enemyMoveSpeed, customSaveFile);
        ES3.Save("sce_mapSize", scenario.mapSize, customSaveFile);
        ES3.Save("sce_playerXP", scenario.playerXP, customSaveFile);
        ES3.Save("sce_permanentDamage", scenario.permanentDamage, customSaveFile);
        ES3.Save("sce_repairableDuration", scenario.repairableDuration, customSaveFile);
        ES3.Save("sce_hullBreachHealth", scenario.hullBreachHealth, customSaveFile);
        ES3.Save("sce_vulnerabilityDamage", scenario.vulnerabilityDamage, customSaveFile);
    }

    /// <summary>
    /// Resolves a scenario from a file path, where an empty string means the default save path. A
    /// missing or unreadable file, or one without sce_name, yields
    /// ScenarioController.I.defaultScenario rather than this object's own defaultScenario field.
    /// </summary>
    public Scenario LoadScenario(string customFileLocation)
    {
        if (!shouldLoad())
        {
            return null;
        }

        if(customFileLocation == "")
        {
            customFileLocation = ES3Settings.defaultSettings.path;
        }

        if (ES3.FileExists(customFileLocation))
        {
            try
            {
                ES3.KeyExists("sce_name", customFileLocation);
            }
            catch (Exception)
            {
                Debug.LogError("Unable to load scenario data");
                return ScenarioController.I.defaultScenario;
            }
        }

        // Runs after the probe, so the KeyExists call here is reached only for a file that exists
        // and could be read.
        if (!ES3.FileExists(customFileLocation) || !ES3.KeyExists("sce_name", customFileLocation))
        {
            return ScenarioController.I.defaultScenario;
        }

        // A missing sce_isCustom key loads as false and sends the scenario down the name-lookup
        // path.
        bool isCustom = false;
        isCustom = ES3.Load("sce_isCustom", customFileLocation, isCustom);

        if (isCustom)
        {
            // A fresh in-memory Scenario instance whose fields start at the type's defaults, which
            // any missing tuning key keeps; only the fourteen tuning values are read into it.
            Scenario savedCustomScenario = ScriptableObject.CreateInstance<Scenario>();

            savedCustomScenario.shipHealth = ES3.Load("sce_shipHealth", customFileLocation, savedCustomScenario.shipHealth);
            savedCustomScenario.oxygenDrain = ES3.Load("sce_oxygenDrain", customFileLocation, savedCustomScenario.oxygenDrain);
            savedCustomScenario.playerDamage = ES3.Load("sce_playerDamage", customFileLocation, savedCustomScenario.playerDamage);
            savedCustomScenario.overheat = ES3.Load("sce_overheat", customFileLocation, savedCustomScenario.overheat);
            savedCustomScenario.ammoRespawn = ES3.Load("sce_ammoRespawn", customFileLocation, savedCustomScenario.ammoRespawn);
            savedCustomScenario.enemyHealth = ES3.Load("sce_enemyHealth", customFileLocation, savedCustomScenario.enemyHealth);
            savedCustomScenario.enemyCrew = ES3.Load("sce_enemyCrew", customFileLocation, savedCustomScenario.enemyCrew);
            savedCustomScenario.enemyMoveSpeed = ES3.Load("sce_enemyMoveSpeed", customFileLocation, savedCustomScenario.enemyMoveSpeed);
            savedCustomScenario.mapSize = ES3.Load("sce_mapSize", customFileLocation, savedCustomScenario.mapSize);
            savedCustomScenario.playerXP = ES3.Load("sce_playerXP", customFileLocation, savedCustomScenario.playerXP);
            savedCustomScenario.permanentDamage = ES3.Load("sce_permanentDamage", customFileLocation, savedCustomScenario.permanentDamage);
            savedCustomScenario.repairableDuration = ES3.Load("sce_repairableDuration", customFileLocation, savedCustomScenario.repairableDuration);
            savedCustomScenario.hullBreachHealth = ES3.Load("sce_hullBreachHealth", customFileLocation, savedCustomScenario.hullBreachHealth);
            savedCustomScenario.vulnerabilityDamage = ES3.Load("sce_vulnerabilityDamage", customFileLocation, savedCustomScenario.vulnerabilityDamage);

            return savedCustomScenario;
        }
        else
        {
            string scenarioName = "";
            if (ES3.KeyExists("sce_name", customFileLocation))
            {
                scenarioName = ES3.Load<string>("sce_name", customFileLocation);
            }
            // Returns whatever ScenarioController maps the stored name to.
            return ScenarioController.I.GetScenarioFromName(scenarioName);
        }
    }

    #endregion

    /// <summary>
    /// Clears all seven caches and deletes the default ES3 file; files at other paths, such as
    /// scenarios saved through custom settings, are not touched here.
    /// </summary>
    public void DeleteSaveFiles()
    {
        savedAchievements = null;
        savedRewards = null;
        savedSettings = null;
        savedAnalytics = null;
        savedPBs = null;
        savedPlayerLevel = null;
        savedScenarioStats = null;
        ES3.DeleteFile();
    }

    #endregion

}
#region SAVE TYPES

/// <summary>
/// Container for achievement progress; the constructor creates the three lists, so fallback values
/// during loading are empty lists rather than null.
/// </summary>
[System.Serializable]
public class AchievementsPersistentData
{
    /// <summary>
    /// Parallel lists: index a in each refers to the same achievement, as written by
    /// SaveAchievements.
    /// </summary>
    public List<String> requirementKeys;
    public List<int> currentValues;
    public List<int> valuesAtStartOfRun;

    public int totalCombatMissionsCompleted;
    public int totalMinigameMissionsCompleted;
    public int totalSurvivalMissionsCompleted;

    public int totalMoneySpent;


    public AchievementsPersistentData()
    {
        requirementKeys = new List<string>();
        currentValues = new List<int>();
        valuesAtStartOfRun = new List<int>();
    }
}

/// <summary>
/// Reward names paired by index with their active flags; the constructor starts both empty.
/// </summary>
[System.Serializable]
public class RewardsPersistentData
{
    public List<string> rewardNames;
    public List<bool> rewardsActive;

    public RewardsPersistentData()
    {
        rewardNames = new List<string>();
        rewardsActive = new List<bool>();
    }
}

/// <summary>
/// The field initializers are the values a first launch gets, since LoadSettings keeps them for any
/// missing key.
/// </summary>
[System.Serializable]
public class SettingsPersistentData
{
    [HeaderAttribute("Gameplay")]
    public bool cameraShake = true;
    public bool controllerRumble = true;
    /// <summary>
    /// No initializer, so keyboard aiming starts off.
    /// </summary>
    public bool keyboardAiming;
    public bool backgroundParallax = true;
    public bool shipHover = true;
    public bool playerNameLabels = true;
    public bool crewCanDoOtherTasks = true;
    public bool chatFilterActive = true;

    public string shipName = "The Platypus";
    public DifficultyController.Difficulty defaultDifficulty = DifficultyController.Difficulty.normal;

    [HeaderAttribute("Controls")]
    public ButtonSpritesController.ControllerName forceControllerSprites;

    [HeaderAttribute("Audio")]
    public float musicVolume = 0.5f;
    public float sfxVolume = 0.5f;

    [HeaderAttribute("Language")]
    public LocalizationController.Language language;
}

/// <summary>
/// Each best value lives in a private serialized field whose property setter only raises it, so
/// assigning one run's stat keeps the higher of the old and new values; the backing fields can only
/// be lowered by building a new object.
/// </summary>
[System.Serializable]
public class PersonalBestsPersistentData
{
    [HeaderAttribute("Previous Runs")]
    [Tooltip("How far (represented as a float) players got in previous runs")]
    public List<float> easyPreviousRunProgress = new List<float>();
    /// <summary>
    /// One list per difficulty; unlike the best values, these lists have no guard and are saved and
    /// loaded whole.
    /// </summary>
    public List<float>  mediumPreviousRunProgress = new List<float>();
    public List<float>  hardPreviousRunProgress = new List<float>();

    //PB Stats
    [HeaderAttribute("Progress")]
    [SerializeField] private int _missionsComplete;
    /// <summary>
    /// Example: with _missionsComplete at 5, assigning 3 leaves 5, and assigning 8 makes it 8.
    /// </summary>
    public int missionsComplete
    {
        get { return _missionsComplete; }
        set { if (value > _missionsComplete) { _missionsComplete = value; } }
    }
    [SerializeField] private int _enemiesKilled;
    public int enemiesKilled
    {
        get { return _enemiesKilled; }
        set { if (value > _enemiesKilled) { _enemiesKilled = value; } }
    }

    [HeaderAttribute("Run Stats")]
    [SerializeField] private float _runDuration;
    /// <summary>
    /// Longest run duration seen, under the same raise-only rule, so a shorter run never lowers it.
    /// </summary>
    public float runDuration
    {
        get { return _runDuration; }
        set { if (value > _runDuration) { _runDuration = value; } }
    }

    [SerializeField] private float _damageDealt;
    public float damageDealt
    {
        get { return _damageDealt; }
        set { if (value > _damageDealt) { _damageDealt = value; } }
    }

    [SerializeField] private float _damageReceived;
    public float damageReceived
    {
        get { return _damageReceived; }
        set { if (value > _damageReceived) { _damageReceived = value; } }
    }

    [SerializeField] private float _damageRepaired;
    public float damageRepaired
    {
        get { return _damageRepaired; }
        set { if (value > _damageRepaired) { _damageRepaired = value; } }
    }

    [SerializeField] private int _upgradesInstalled;
    public int upgradesInstalled
    {
        get { return _upgradesInstalled; }
        set { if (value > _upgradesInstalled) { _upgradesInstalled = value; } }
    }

    [SerializeField] private int _itemsPurchased;
    public int itemsPurchased
    {
        get { return _itemsPurchased; }
        set { if (value > _itemsPurchased) { _itemsPurchased = value; } }
    }
}

/// <summary>
/// All fields default to zero or false when nothing is stored.
/// </summary>
[System.Serializable]
public class AnalyticsPersistentData
{
    public float highestCompletedLevelIndex;

    public int totalRunsStarted;
    public float totalPlayTime;
    public bool tutorialComplete;

    public int playerLevel;
}

/// <summary>
/// playerLevel starts at 1 rather than 0, which is what a player with no saved level gets.
/// </summary>
[System.Serializable]
public class PlayerLevelPersistentData
{
    public int playerLevel = 1;
    public int playerXP;
    public int playerPrestigeLevel;
    public int demoNightmareLevel;
    public int nightmareLevel;
}

/// <summary>
/// Two lists that are saved and loaded under separate keys; both start empty.
/// </summary>
[System.Serializable]
public class PlayerScenarioStatsPersistentData
{
    public List<string> scenarioNames = new List<string>();
    public List<DifficultyController.Difficulty> scenarioDifficulties = new List<DifficultyController.Difficulty>();
}

#endregion
