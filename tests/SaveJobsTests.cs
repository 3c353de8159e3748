/*
 * Runs the main menu's meta jobs on the persistent services. Each test sets state through the
 * game's own calls, then relaunches to check what the save folder gives back. Launch creates the
 * services, fills every private Achievement field of the achievement list from its field name,
 * adds the given rewards and three scenarios, and runs one frame for their start. Relaunch resets
 * the engine loop and launches again without rewards. Tests that need rewards after a restart
 * reset the loop and call Launch with new reward assets, which are matched by name. Make, Options,
 * Ach and NewScenario build or read the Inspector-held objects the tests set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The meta jobs of the main menu: settings, achievements, levels, rewards, language, scenarios,
/// autosave and analytics, each through the persistent services as the start creates them plus
/// the few Inspector-held objects the main-menu scene gives them.
/// </summary>
public class SaveJobsTests : GameTest
{
    /// <summary>
    /// Rebuilt on each Launch, so after a relaunch these fields hold the new assets.
    /// </summary>
    protected Scenario defaultScenario, customScenario, presetScenario;

    /// <summary>
    /// The object starts inactive so private fields can be set before Awake; the caller switches it
    /// on.
    /// </summary>
    protected static T Make<T>(string name, GameObject parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent) { go.transform.SetParent(parent.transform); }
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Adds count options labelled "0" to count-1, so any value up to count-1 selects a real
    /// option: 2 for the resolutions, 7 for the controller prompts.
    /// </summary>
    static Dropdown Options(Dropdown dropdown, int count)
    {
        for (int i = 0; i < count; i++) { dropdown.options.Add(new Dropdown.OptionData(i.ToString())); }
        return dropdown;
    }

    /// <summary>
    /// Reads a private Achievement field by name from the controller's current list, so after a
    /// relaunch it returns the new launch's achievement.
    /// </summary>
    protected static Achievement Ach(string name)
    {
        return (Achievement)typeof(AchievementList).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AchievementController.I.list);
    }

    protected static Scenario NewScenario(string name, string abbreviation, bool custom)
    {
        Scenario s = ScriptableObject.CreateInstance<Scenario>();
        s.name = name;
        s.abbreviationKey = abbreviation;
        s.isCustomScenario = custom;
        return s;
    }

    /// <summary>
    /// A launch: the services as the start creates them, the Inspector's achievement list (counts
    /// from the field names, run-based ones named "InARun", a given reward on the achievement of
    /// its name) and the scenarios.
    /// </summary>
    protected void Launch(params Reward[] rewards)
    {
        // Services.Create builds the persistent services; the achievement list is then filled in
        // place.
        Services.Create();
        foreach (FieldInfo f in typeof(AchievementList).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (f.FieldType != typeof(Achievement)) { continue; }
            // Names starting with "reach" plus letters, "complete" or "spendOver" take the number
            // that follows as their requirement. For example, "complete5CombatMissionsInARun"
            // needs 5, "reachLevel3" needs 3 and "spendOver1000InARun" needs 1000. Other names,
            // such as "putOutAFire", need 1.
            Match count = Regex.Match(f.Name, @"^(?:reach\D+|complete|spendOver)(\d+)");
            // Only names containing "InARun" drop their progress between runs. A reward attaches
            // only to the achievement named like it; Array.Find gives null when none matches.
            f.SetValue(AchievementController.I.list, new Achievement
            {
                requirementTextKey = f.Name,
                valueRequiredForCompletion = count.Success ? int.Parse(count.Groups[1].Value) : 1,
                saveProgressBetweenRuns = !f.Name.Contains("InARun"),
                reward = Array.Find(rewards, r => r.name == f.Name),
            });
        }
        AchievementController.I.allRewards.AddRange(rewards);

        defaultScenario = NewScenario("Default", "scenario_default_abbreviation", false);
        customScenario = NewScenario("Custom", "scenario_custom_abbreviation", true);
        presetScenario = NewScenario("Preset", "scenario_preset_abbreviation", false);
        ScenarioController.I.defaultScenario = defaultScenario;
        ScenarioController.I.customScenario = customScenario;
        ScenarioController.I.scenarios.Add(presetScenario);
        Set(SaveController.I, "defaultScenario", defaultScenario);

        // One frame runs the services' Start, where saved data is read.
        EngineLoop.Frame();
    }

    /// <summary>A reward asset as the scene's list holds it (assets are loaded anew each launch).</summary>
    protected static T NewReward<T>(string name) where T : Reward
    {
        T reward = ScriptableObject.CreateInstance<T>();
        reward.name = name;
        return reward;
    }

    /// <summary>Quits and launches again on the same save folder.</summary>
    protected void Relaunch()
    {
        // No rewards are passed to Launch, so the achievements rebuilt here carry none.
        EngineLoop.Reset();
        Launch();
    }

    // ---- Settings ----

    [Fact]
    public void SettingsChangedInThePanelAreSavedOnCloseAndRestoredOnTheNextLaunch()
    {
        Launch();
        // First-launch defaults, before any settings are saved.
        Assert.True(SettingsController.I.cameraShake);
        Assert.Equal(0.5f, AudioController.I.musicVolume);
        Assert.Equal(LocalizationController.Language.English, LocalizationController.I.currentLanguage);

        // The panel and every sub-menu are built inactive with their private fields set, as the
        // menu scene's Inspector would set them.
        MenuSettingsPanel panel = Make<MenuSettingsPanel>("Settings");
        GameObject p = panel.gameObject;
        GameplaySubMenu gsm = Make<GameplaySubMenu>("Gameplay", p);
        gsm.languageDropdown = Make<Dropdown>("Language", p);
        foreach (string t in new[] { "cameraShakeToggle", "controllerVibrationToggle", "keyboardAimingToggle", "parallaxToggle", "hoverToggle", "playerNamesToggle", "crewTasksToggle", "crewTasksToggle2", "chatFilterToggle" })
        {
            Set(gsm, t, Make<Toggle>(t, p));
        }
        AudioSubMenu asm = Make<AudioSubMenu>("Audio", p);
        asm.musicSlider = Make<Slider>("Music", p);
        asm.sfxSlider = Make<Slider>("Sfx", p);
        Set(asm, "musicDisplay", Make<Text>("MusicText", p));
        Set(asm, "sfxDisplay", Make<Text>("SfxText", p));
        VideoSubMenu vsm = Make<VideoSubMenu>("Video", p);
        vsm.videoModeToggles = new[] { Make<Toggle>("FullWindow", p), Make<Toggle>("Exclusive", p), Make<Toggle>("Windowed", p), Make<Toggle>("Maximized", p) };
        vsm.resolutionDropdown = Options(Make<Dropdown>("Resolution", p), 2);
        // The dropdown's two options line up with these two sizes, which are set through
        // reflection.
        Set(vsm, "possibleResolutions", new[] { new Vector2(1920, 1080), new Vector2(1280, 720) });
        Set(vsm, "settingsPanel", panel);
        // The confirmation panel and the video sub-menu point at each other, and both point at the
        // settings panel.
        vsm.confirmationPanel = Make<VideoConfirmationPanel>("Confirm");
        Set(vsm.confirmationPanel, "vsm", vsm);
        Set(vsm.confirmationPanel, "settingsPanel", panel);
        Set(vsm.confirmationPanel, "timerText", Make<Text>("Timer", p));
        panel.csm = Make<ControlSubmenu>("Controls", p);
        Set(panel.csm, "controllerPromptsDropdown", Options(Make<Dropdown>("Prompts", p), 7));
        panel.csm.controlMapper = new GameObject("ControlMapper");
        panel.csm.resetDefaultsButton = Make<Button>("Reset", p);
        Set(panel, "topButtons", new Button[0]);
        Set(panel, "gsm", gsm);
        Set(panel, "vsm", vsm);
        Set(panel, "asm", asm);
        foreach (string tab in new[] { "gsmTab", "vsmTab", "asmTab", "csmTab", "settingsBackButton" }) { Set(panel, tab, new GameObject(tab)); }

        // Thirty frames let the panel's start and its sub-menus settle.
        p.SetActive(true);
        EngineLoop.Frames(30);
        // Of these eight settings, only keyboard aiming ends on.
        gsm.TurnOffCameraShake();
        gsm.TurnOffRumble();
        gsm.TurnOnKeyboardAiming();
        gsm.TurnOffParallax();
        gsm.TurnOffHover();
        gsm.TurnOffPlayerNames();
        gsm.TurnOffCrewTaskFlexibility();
        gsm.TurnOffChatFilter();
        gsm.languageDropdown.value = (int)LocalizationController.Language.German;
        gsm.ChangeLanguage();
        panel.ActivateAudioPanel();
        asm.musicSlider.value = 0.2f;
        asm.updateMusicVolume();
        asm.sfxSlider.value = 0.9f;
        asm.updateSFXVolume();
        panel.ActivateControlsPanel();
        // The prompts dropdown is private on ControlSubmenu, so it is read back through
        // reflection.
        Dropdown prompts = (Dropdown)typeof(ControlSubmenu).GetField("controllerPromptsDropdown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel.csm);
        // Option 3 is asserted as dualShock after the relaunch.
        prompts.value = 3;
        panel.csm.UpdateControllerPromptSettings();
        panel.ActivateVideoPanel();
        // Option 1 picks the second entry of possibleResolutions, 1280 by 720. Each video change
        // is confirmed on the confirmation panel.
        vsm.resolutionDropdown.value = 1;
        vsm.UpdateResolution();
        vsm.confirmationPanel.Confirm();
        // Switching the first toggle off and the third on picks Windowed mode.
        vsm.videoModeToggles[0].isOn = false;
        vsm.videoModeToggles[2].isOn = true;
        vsm.UpdateVideoMode();
        vsm.confirmationPanel.Confirm();
        // Back closes the panel; the settings must be saved by then for the relaunch to read them.
        panel.Back();

        Relaunch();
        SettingsController s = SettingsController.I;
        // Same order as the calls above, with only keyboard aiming true.
        Assert.Equal(new[] { false, false, true, false, false, false, false, false },
            new[] { s.cameraShake, s.rumbleControllers, s.keyboardAiming, s.backgroundParallax, s.shipHover, s.showPlayerNames, s.crewCanDoOtherTasksWhileAssigned, s.chatFilterActive });
        Assert.Equal(ButtonSpritesController.ControllerName.dualShock, s.forceSpecificControllerSprites);
        Assert.Equal(LocalizationController.Language.German, LocalizationController.I.currentLanguage);
        Assert.Equal(0.2f, AudioController.I.musicVolume);
        Assert.Equal(0.9f, AudioController.I.sfxVolume);
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
    }

    // ---- Achievements ----

    [Fact]
    public void MissionCountersCompleteAchievementsOnceUnlockTheirRewardsAndAreReadBackOnTheNextLaunch()
    {
        // Named after the run-based achievement, so Launch attaches it there.
        Reward reward = NewReward<Reward>("complete5CombatMissionsInARun");
        Launch(reward);

        // Six combat missions: past the run-based requirement of 5, far below the lifetime 30.
        for (int i = 0; i < 6; i++) { AchievementController.I.list.CompleteCombatMission(); }

        Assert.True(AchievementController.I.CheckIfAchievementComplete(Ach("complete5CombatMissionsInARun")));
        Assert.Equal(6, Ach("complete30CombatMissions").currentValue);
        // One reward is unlocked and one achievement completed this run; the sixth mission doesn't
        // complete it again.
        Assert.Single(AchievementController.I.unlockedRewards);
        Assert.Single(AchievementController.I.list.achievementsCompletedThisRun);
        // Switched off on its card: it stays off on the next launch, where its achievement loads complete.
        AchievementController.I.ToggleUnlockedRewardIsActive(reward, false);

        EngineLoop.Reset();
        // A new reward asset stands for the reloaded scene asset and is matched by name.
        Launch(reward = NewReward<Reward>("complete5CombatMissionsInARun"));
        // The lifetime total of six is read back on the new launch.
        Assert.Equal(6, AchievementController.I.totalCombatMissionsCompleted);
        Assert.Equal(6, Ach("complete30CombatMissions").currentValue);
        // The completed run-based achievement loads at its required 5, not the 6 counted.
        Assert.Equal(5, Ach("complete5CombatMissionsInARun").currentValue);
        Assert.True(AchievementController.I.CheckIfRewardUnlocked(reward));
        Assert.False(AchievementController.I.CheckIfRewardIsActive(reward));
        // The list of achievements completed this run starts empty on a new launch.
        Assert.Empty(AchievementController.I.list.achievementsCompletedThisRun);
    }

    [Fact]
    public void RunBasedProgressResetsAtARunsStartWhileLifetimeProgressAndCompletedOnesStay()
    {
        Launch();
        AchievementController.I.list.CompleteSurvivalMission();
        AchievementController.I.list.CompleteSurvivalMission();
        // A single purchase of 1200 completes spendOver1000InARun.
        AchievementController.I.list.PurchaseSomethingInShop(1200);

        Relaunch();
        // The incomplete run-based count drops to 0 and the lifetime count keeps 2. The completed
        // spend achievement stays at 1000, with 1000 as its start-of-run value.
        Assert.Equal(0, Ach("complete3SurvivalMissionsInARun").currentValue);
        Assert.Equal(2, Ach("complete10SurvivalMissions").currentValue);
        Assert.Equal(1000, Ach("spendOver1000InARun").currentValue);
        Assert.Equal(1000, Ach("spendOver1000InARun").valueAtStartOfRun);
    }

    [Fact]
    public void AReturnLowersOnlyIncompleteSpendAchievementsAndDemoModeCompletesOnlyThePrologue()
    {
        Launch();
        AchievementList list = AchievementController.I.list;
        list.PurchaseSomethingInShop(1100);
        // After spending 1100 and returning 600, the completed run-based achievement keeps 1000.
        // The incomplete lifetime one and the money total fall to 1100 - 600 = 500.
        list.ReturnSomethingToShop(600);
        Assert.Equal(1000, Ach("spendOver1000InARun").currentValue);
        Assert.Equal(500, Ach("spendOver10000").currentValue);
        Assert.Equal(500, AchievementController.I.totalMoneySpent);

        // In demo mode, putting out a fire completes nothing, while the demo prologue completes.
        DemoController.I.demoModeEnabled = true;
        list.PutOutFire();
        AchievementController.I.CompleteAchievement(list.demoPrologueComplete);
        Assert.False(AchievementController.I.CheckIfAchievementComplete(Ach("putOutAFire")));
        Assert.True(AchievementController.I.CheckIfAchievementComplete(list.demoPrologueComplete));
    }

    // ---- Player level and prestige ----

    [Fact]
    public void GameOverXpRaisesSeveralLevelsInOneGainAndIsReadBackOnTheNextLaunch()
    {
        Launch();
        // Level 1 on a fresh save.
        PlayerLevelController level = AchievementController.I.playerLevel;
        Assert.Equal(1, level.playerLevel);

        // Placeholder graph: 1000 XP at level 1, 1250 at level 2.
        level.GainXP(2500);
        Assert.Equal((3, 250), (level.playerLevel, level.playerXP));
        // The level achievement's value follows the level, so reachLevel3 completes and
        // reachLevel4 stays open.
        Assert.Equal(3, Ach("reachLevel3").currentValue);
        Assert.True(AchievementController.I.CheckIfAchievementComplete(Ach("reachLevel3")));
        Assert.False(AchievementController.I.CheckIfAchievementComplete(Ach("reachLevel4")));

        Relaunch();
        Assert.Equal((3, 250), (AchievementController.I.playerLevel.playerLevel, AchievementController.I.playerLevel.playerXP));
        Assert.True(AchievementController.I.CheckIfAchievementComplete(Ach("reachLevel3")));
    }

    [Fact]
    public void ReachingTheTopLevelPrestigesBackToLevelOneAndNightmareUnlocksAreSaved()
    {
        Launch();
        PlayerLevelController level = AchievementController.I.playerLevel;
        level.playerLevel = 9;
        // At level 9, 3000 XP prestiges back to level 1, the next 1000 gives level 2, and 10 is
        // left.
        level.GainXP(3000 + 1000 + 10);
        Assert.Equal((2, 10, 1), (level.playerLevel, level.playerXP, level.playerPrestigeLevel));
        Assert.True(AchievementController.I.CheckIfAchievementComplete(Ach("reachPrestige1")));
        // reachLevel9 completes as well as reachPrestige1.
        Assert.True(AchievementController.I.CheckIfAchievementComplete(Ach("reachLevel9")));

        // Both nightmare levels go into the save along with level, XP and prestige.
        level.IncreaseNightmareLevel(2);
        level.IncreaseDemoNightmareLevel(1);
        Relaunch();
        level = AchievementController.I.playerLevel;
        Assert.Equal((2, 10, 1, 2, 1), (level.playerLevel, level.playerXP, level.playerPrestigeLevel, level.nightmareLevel, level.demoNightmareLevel));

        // Set past the top level, a gain of 100 leaves XP at the 10 read back.
        level.playerLevel = 11;
        level.GainXP(100);
        Assert.Equal(10, level.playerXP);
    }

    // ---- Rewards ----

    [Fact]
    public void RewardsUnlockOnceToggleActiveAndGateCharactersWhileDemoModeReportsThemLocked()
    {
        CharacterReward character = NewReward<CharacterReward>("CharacterReward");
        AbilityReward ability = NewReward<AbilityReward>("AbilityReward");
        Launch(character, ability);
        CharacterModelAttribute model = new CharacterModelAttribute();
        // The model's private reward fields point at the two rewards, so its unlock state follows
        // theirs.
        Set(model, "rewardRequiredToUnlock", character);
        Set(model, "rewardRequiredToUnlockAbility", ability);
        // Locked while neither reward is unlocked.
        Assert.False(model.isUnlocked);

        AchievementController.I.UnlockReward(character);
        // A second unlock of the same reward isn't counted again, leaving two rewards in total.
        AchievementController.I.UnlockReward(character);
        AchievementController.I.UnlockReward(ability);
        Assert.Equal(2, AchievementController.I.unlockedRewards.Count);
        Assert.True(model.isUnlocked && model.abilityIsUnlocked);

        // Switching the character reward off locks the model again, while the reward itself stays
        // unlocked.
        AchievementController.I.ToggleUnlockedRewardIsActive(character, false);
        Assert.False(model.isUnlocked);

        EngineLoop.Reset();
        // New reward assets, matched by name, stand for the reloaded scene.
        Launch(character = NewReward<CharacterReward>("CharacterReward"), ability = NewReward<AbilityReward>("AbilityReward"));
        Assert.True(AchievementController.I.CheckIfRewardUnlocked(character));
        Assert.False(AchievementController.I.CheckIfRewardIsActive(character));
        Assert.True(AchievementController.I.CheckIfRewardIsActive(ability));

        // Demo mode reports even an unlocked, active reward as locked and inactive.
        DemoController.I.demoModeEnabled = true;
        Assert.False(AchievementController.I.CheckIfRewardUnlocked(ability));
        Assert.False(AchievementController.I.CheckIfRewardIsActive(ability));
    }

    // ---- Language ----

    [Fact]
    public void LookUpsFallBackToEnglishAndReportMissingKeysAndAChangeRefreshesShownTexts()
    {
        Launch();
        Assert.Equal(LocalizationController.Language.English, LocalizationController.I.currentLanguage);
        string key = "upgrade_health";
        string english = LocalizationController.I.GetLocalizedValue(key);
        // The English lookup of a real key isn't the missing-key text, which any unknown key
        // returns.
        Assert.NotEqual("Localized text not found", english);
        Assert.Equal("Localized text not found", LocalizationController.I.GetLocalizedValue("no_such_key"));

        LocalizedText shown = Make<LocalizedText>("Label");
        Text label = shown.gameObject.AddComponent<Text>();
        Set(shown, "_key", key);
        shown.gameObject.SetActive(true);
        // The label is cleared after it is switched on, so only the language change can fill it
        // again.
        label.text = "";

        LocalizationController.I.ChangeLanguage(LocalizationController.Language.Russian, false);
        // The Russian lookup returns the English text, and the shown label is rewritten with it.
        Assert.Equal(english, LocalizationController.I.GetLocalizedValue(key));
        Assert.Equal(english, label.text);
    }

    [Fact]
    public void ATextThatFitsItsBoxAndTypesItselfOutIsVisibleWhileItTypes()
    {
        Launch();
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        // The label sits under a Canvas.
        LocalizedText shown = Make<LocalizedText>("Label", canvas);
        Text label = shown.gameObject.AddComponent<Text>();
        // The case checked is best-fit sizing combined with typing over time.
        label.resizeTextForBestFit = true;
        shown.typeTextOverTime = true;
        Set(shown, "_key", "upgrade_health");
        shown.gameObject.SetActive(true);
        // After five frames the label is fully opaque and holds text while it types.
        EngineLoop.Frames(5);
        Assert.Equal(1f, label.color.a);
        Assert.NotEqual("", label.text);
    }

    // ---- Scenarios ----

    [Fact]
    public void ACustomScenarioFromTheRoomConvertsBackIsSavedAndLoadsAfterRelaunch()
    {
        Launch();
        Scenario chosen = ScriptableObject.CreateInstance<Scenario>();
        chosen.shipHealth = 2f;
        chosen.permanentDamage = 3;
        chosen.bombDamage = 0.5f;

        PhotonNetwork.OfflineMode = true;
        // The room carries the custom scenario's key under "sce" and the chosen values as an
        // object array under "customScenario".
        RoomOptions options = new RoomOptions { CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "sce", customScenario.abbreviationKey }, { "customScenario", chosen.ConvertCustomScenarioToObjectArray() } } };
        PhotonNetwork.CreateRoom("room", options);
        EngineLoop.Frame();

        // Joining converts the array back into the current scenario.
        Scenario current = ScenarioController.I.currentScenario;
        Assert.Equal((2f, 3, 0.5f), (current.shipHealth, current.permanentDamage, current.bombDamage));

        Relaunch();
        // After the relaunch, the saved scenario loads as custom with the room's values.
        Scenario loaded = SaveController.I.LoadScenario("");
        Assert.True(loaded.isCustomScenario);
        Assert.Equal((2f, 3), (loaded.shipHealth, loaded.permanentDamage));
    }

    [Fact]
    public void APresetScenarioLoadsByNameAndEachCompletionIsRecordedOncePerDifficulty()
    {
        Launch();
        // With nothing saved, the default scenario loads; once saved, the preset comes back as the
        // same asset.
        Assert.Same(defaultScenario, SaveController.I.LoadScenario(""));
        SaveController.I.SaveScenario(presetScenario);
        Assert.Same(presetScenario, SaveController.I.LoadScenario(""));

        // Hard twice, easy once and a null scenario record two entries: a repeated scenario and
        // difficulty isn't stored again, and the null is skipped.
        ScenarioController.I.CompleteScenario(presetScenario, DifficultyController.Difficulty.hard);
        ScenarioController.I.CompleteScenario(presetScenario, DifficultyController.Difficulty.hard);
        ScenarioController.I.CompleteScenario(presetScenario, DifficultyController.Difficulty.easy);
        ScenarioController.I.CompleteScenario(null, DifficultyController.Difficulty.easy);

        Relaunch();
        PlayerScenarioStatsPersistentData stats = SaveController.I.LoadPlayerScenarioStats();
        Assert.Equal(new[] { "Preset", "Preset" }, stats.scenarioNames);
        Assert.Equal(new[] { DifficultyController.Difficulty.hard, DifficultyController.Difficulty.easy }, stats.scenarioDifficulties);

        Scenario short_ = ScriptableObject.CreateInstance<Scenario>();
        // Converting from an array of 16 null entries leaves shipHealth at 1.
        short_.ConvertFromCustomScenarioObjectArray(new object[16]);
        Assert.Equal(1f, short_.shipHealth);
    }

    // ---- Autosave and resume ----

    [Fact]
    public void ResumeIsOfferedOnlyWhileAnAutosaveHoldsDataAndARunThatEndedLeavesNone()
    {
        Launch();
        AutosaveController autosave = SaveController.I.autosaveController;
        autosave.LoadFileToMemory();
        // With no autosave file yet, no data is reported.
        Assert.False(SaveController.I.CheckIfHasAutosaveData());

        // The keys as Save writes them: cached, then stored in one step.
        ES3Settings file = new ES3Settings(ES3.Location.Cache) { path = autosave.autosaveFileName };
        ES3.Save("aut_gameSeed", "12345678", file);
        ES3.Save("aut_scenarioName", customScenario.name, file);
        // The custom scenario's playerXP of 2.5 is saved into the autosave file through that
        // file's settings.
        customScenario.playerXP = 2.5f;
        SaveController.I.SaveScenario(customScenario, file);
        ES3.Save("aut_walletBalances", new[] { 10, 20, 0, 0 }, file);
        ES3.Save("aut_playerLevels", new[] { 2, 3 }, file);
        ES3.Save("aut_currentWorldIndex", 1, file);
        ES3.Save("aut_mapSeedUseCount", 7, file);
        // aut_hasData is the flag that makes the autosave count as holding data.
        ES3.Save("aut_hasData", true, file);
        // Storing the cached file writes every key above to disk at once.
        ES3.StoreCachedFile(file);

        Relaunch();
        autosave = SaveController.I.autosaveController;
        autosave.LoadFileToMemory();
        Assert.True(SaveController.I.CheckIfHasAutosaveData());
        AutosavePersistentData data = autosave.currentData;
        // aut_currentWorldIndex and aut_mapSeedUseCount come back as worldIndex and mapSeedUses.
        Assert.Equal(("12345678", 1, 7), (data.gameSeed, data.worldIndex, data.mapSeedUses));
        Assert.Equal(new[] { 10, 20, 0, 0 }, data.walletBalances);
        // The run's custom scenario comes back from the autosave file, not the menu's save.
        Assert.Equal((true, 2.5f), (data.scenario.isCustomScenario, data.scenario.playerXP));
        // The scenario went only into the autosave file, so the default save has no sce_playerXP
        // key.
        Assert.False(ES3.KeyExists("sce_playerXP"));
        // Two saved player levels give a four-slot array with slot 2 empty.
        Assert.Equal(4, data.playerExperienceStats.Length);
        Assert.Null(data.playerExperienceStats[2]);

        // A save outside a room (not the master) only marks the autosave empty, as the game's end does.
        autosave.Save();
        // The relaunch reads the autosave that was just marked empty.
        Relaunch();
        SaveController.I.autosaveController.LoadFileToMemory();
        Assert.False(SaveController.I.CheckIfHasAutosaveData());

        // An autosave that can't be read offers no resume either.
        System.IO.File.WriteAllText(System.IO.Path.Combine(saveFolder, autosave.autosaveFileName), "{ \"aut_hasData\": tr");
        Relaunch();
        SaveController.I.autosaveController.LoadFileToMemory();
        Assert.False(SaveController.I.CheckIfHasAutosaveData());
    }

    // ---- Analytics stats, wallet ----

    [Fact]
    public void RunsPlayTimeTutorialAndHighestLevelAreCountedAndReadBackAndTheWalletMovesMoney()
    {
        Launch();
        // 1000 XP at level 1 gives level 2, the player level read back.
        AchievementController.I.playerLevel.GainXP(1000);
        GameController game = Make<GameController>("GameController");
        WalletController wallet = Make<WalletController>("WalletController", game.gameObject);
        game.gameObject.SetActive(true);
        // These sixty frames are the only time run, and the play time read back falls near 1.
        EngineLoop.Frames(60);
        AnalyticsController.I.TutorialComplete();
        AnalyticsController.I.MissionComplete(3.5f);
        // Of the two mission values, the higher one, 3.5, is kept as the highest completed level
        // index.
        AnalyticsController.I.MissionComplete(2f);

        wallet.SetPlayerBalance(0, 300);
        // Outside a room, the balance isn't set.
        Assert.Equal(0, wallet.GetPlayerBalance(0));
        PhotonNetwork.OfflineMode = true;
        wallet.SetPlayerBalance(0, 300);
        wallet.SetPlayerBalance(2, 150);
        // Player 7's 999 isn't kept, so the total is 300 + 150 = 450.
        wallet.SetPlayerBalance(7, 999);
        // Calculating mission rewards with null leaves player 0 at 300.
        wallet.CalculateMissionRewards(null);
        Assert.Equal((300, 0, 450), (wallet.GetPlayerBalance(0), wallet.GetPlayerBalance(7), wallet.GetTotalBalanceForAllPlayers()));

        // GameOver records the run before the relaunch reads the stats back.
        AnalyticsController.I.GameOver();
        Relaunch();
        AnalyticsPersistentData stats = SaveController.I.LoadAnalyticsStats();
        Assert.Equal((1, true, 3.5f, 2), (stats.totalRunsStarted, stats.tutorialComplete, stats.highestCompletedLevelIndex, stats.playerLevel));
        Assert.InRange(stats.totalPlayTime, 0.9f, 1.1f);
    }
}
