using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's start (the first mission), the mission loop with its rewards, game over with its
/// personal bests, XP and play again, and the demo's rules, each run from the call that starts it
/// on the fewest game-scene objects the path touches.
/// </summary>
public class MissionLoopTests : ShipSceneTest
{
    /// <summary>
    /// What a combat mission pays: an even split of 100, 50 XP, one sure common upgrade roll into
    /// the ship's loot box, and a progress rise of 10 a mission for one player.
    /// </summary>
    Mission PayingCombat()
    {
        Mission combat = game.missionC.combatMission;
        combat.missionCompleteReward = 100;
        combat.xpReward = 50;
        game.seedC.currentRewardsRandom = new System.Random(5); // as the map's mission trigger hands on
        combat.missionManagerToSpawn = ShopScene.Prefab("CombatManager", Package.Type.none);
        game.upgradeC.worldUpgradeRewards = new[] { new WorldIndexUpgradeRewards { missionRewards = new[] { new MissionUpgradeRewards {
            // A common probability of 1, with every other rarity at zero rolls, makes exactly one
            // common upgrade certain.
            missionType = Mission.Type.combat, commonUpgProbabilityPerRoll = 1f, uncommonUpgNumberOfRolls = 0, rareUpgNumberOfRolls = 0, epicUpgNumberOfRolls = 0, legendaryUpgNumberOfRolls = 0 } } } };
        // Damage is the only type a common roll can pick.
        game.upgradeC.upgradeTypeSpawnProbabilities = new[] { new UpgradeTypeProbabilityByRarity { rarity = Upgrade.Rarity.common, damage = 1 } };
        ShopScene.LootBoxPrefab(ship.gameObject.AddComponent<LootBoxController>());
        // Rises are indexed by player count, so one player takes (10, 10).
        Set(game.progressC, "progressIncreasesPerMissionByPlayerCount", new[] { Vector2.zero, new Vector2(10, 10), new Vector2(20, 20) });
        return combat;
    }

    // ---- the mission loop ----

    [Fact]
    public void ACompletedMissionPaysTheCrewSavesAndReopensTheMap()
    {
        MissionScene();
        Mission combat = PayingCombat();

        game.missionC.StartMission(combat);
        Assert.Same(combat, game.missionC.currentMission);
        Assert.Equal(HUDController.HUDMode.combat, vars.hud.currentMode);
        Assert.Equal(CaptainsChair.Mode.slowEscape, chair.mode);
        // Thirty frames let the started mission run before it is completed.
        EngineLoop.Frames(30);

        game.missionC.CompleteMission(true);
        // With one player, the even split hands player 0 the whole 100.
        Assert.Equal(100, game.walletC.GetPlayerBalance(0));
        Assert.Equal(50, game.experienceC.playerExperienceStats[0].xp);
        Assert.Equal(1, AchievementController.I.totalCombatMissionsCompleted);
        Assert.Single(ship.packagesParent.GetComponentsInChildren<LootBox>());
        Assert.Equal(HUDController.HUDMode.missionComplete, vars.hud.currentMode);
        // Completing a mission writes the autosave.
        Assert.True(SaveController.I.CheckIfHasAutosaveData());

        // The captain's chair, charged, leaves for the map.
        chair.ChangeMode(CaptainsChair.Mode.navigatingMap);
        // The 600 frames cover the chair's charge and the move to the map. Progress ends at 11
        // after the one-player rise of 10.
        EngineLoop.Frames(600);
        Assert.Equal(11f, game.progressC.currentProgressLevel);
        Assert.True(game.missionC.mapIsOpen);
        Assert.Null(game.missionC.currentMission);
        Assert.Equal(HUDController.HUDMode.map, vars.hud.currentMode);
        Assert.Equal(CaptainsChair.Mode.navigatingMap, chair.mode);
        // Compared with == so that Unity's null check counts a destroyed manager as gone;
        // Assert.Null would not.
        Assert.True(game.missionC.currentMissionManager == null);
    }

    [Fact]
    public void AMissionStartRunsToItsEndAfterTheLastWorldsChairWentWithItsScene()
    {
        MissionScene();
        // The last world's chair listened to the persistent mission controller's start events and
        // was destroyed with its scene when the world change loaded this one.
        CaptainsChair lastWorlds = Chair(ship);
        // One frame lets the chair start listening before it is destroyed; the Destroy then lands
        // at the end of the next frame.
        EngineLoop.Frame();
        UnityEngine.Object.Destroy(lastWorlds.gameObject);
        EngineLoop.Frame();

        game.missionC.StartMission(PayingCombat());

        // One recorded duration shows StartMission ran to its end despite the destroyed listener.
        Assert.Single(Get<List<float>>(game.missionC, "missionDurations"));
    }

    // ---- the game's start: the first mission ----

    [Fact]
    public void AFreshRunStartsTheIntroWithTheShipGroundedAndInputOff()
    {
        MissionScene();
        vars.players[0].input.inputEnabled = true;

        // World index 0 starts the intro.
        game.missionC.StartGame();
        EngineLoop.Frame();

        Assert.Same(game.missionC.intro, game.missionC.currentMission);
        Assert.True(vars.introCam.gameObject.activeSelf);
        Assert.False(vars.hud.playerHull.gameObject.activeSelf);
        Assert.False(vars.players[0].input.inputEnabled);
        Assert.False(ship.GetComponent<Hover>().currentlyHovering);
        Assert.Equal(CaptainsChair.Mode.fastEscape, chair.mode);
    }

    [Fact]
    public void ALaterWorldIsSavedAndStartsAtTheShop()
    {
        MissionScene();
        // Any world after the first skips the intro.
        WorldController.I.currentWorldIndex = 1;

        game.missionC.StartGame();

        Assert.Same(game.missionC.shop, game.missionC.currentMission);
        Assert.True(SaveController.I.CheckIfHasAutosaveData());
        // The autosave is written at the start and records the world index.
        Assert.Equal(1, SaveController.I.autosaveController.currentData.worldIndex);
        Assert.True(Get<GameObject>(vars.hud.playerPanels[0], "shopPanel").activeSelf);
    }

    [Fact]
    public void TheDemoChallengeStartsItsOwnIntroAndNeverAutosaves()
    {
        MissionScene();
        DemoController.I.demoModeEnabled = true;
        DemoController.I.gameMode = DemoController.Mode.challenge;
        vars.proDun.challengeDemoDungeon = new GameObject("ChallengeMap");
        vars.players[0].input.inputEnabled = true;

        game.missionC.StartGame();
        Assert.Same(game.missionC.demoChallengeIntro, game.missionC.currentMission);
        Assert.False(vars.players[0].input.inputEnabled);
        Assert.False(ship.GetComponent<Hover>().currentlyHovering);

        Set(DemoController.I, "worldIndexEquivalentByMissionsComplete", new[] { 0 });
        game.missionC.StartMission(PayingCombat());
        game.missionC.CompleteMission(true);
        Assert.Single(ship.packagesParent.GetComponentsInChildren<LootBox>());
        // Demo runs never autosave, even after a completed mission.
        Assert.False(SaveController.I.CheckIfHasAutosaveData());
    }

    [Fact]
    public void AFailedMissionStillPaysAndCountsButGivesNoUpgradeOrAchievement()
    {
        MissionScene();
        Mission combat = PayingCombat();
        game.missionC.StartMission(combat);

        // A failed mission still pays and counts as complete, but gives no loot box and no
        // achievement.
        game.missionC.CompleteMission(false);

        Assert.Equal(100, game.walletC.GetPlayerBalance(0));
        Assert.Equal(1, game.missionC.missionsComplete);
        Assert.Contains(combat, game.missionC.completedAndSkippedMissions);
        Assert.Empty(ship.packagesParent.GetComponentsInChildren<LootBox>());
        Assert.Equal(0, AchievementController.I.totalCombatMissionsCompleted);
    }

    // ---- game over ----

    /// <summary>
    /// The game-over panel with its progress, run-stats and summary sections, each wired as the
    /// scene holds it; the map ship that run progress is measured by.
    /// </summary>
    GameOverPanel GameOverScreen()
    {
        GameObject go = new GameObject("GameOver");
        // Built inactive so that no section wakes before it is wired.
        go.SetActive(false);
        GameOverPanel panel = go.AddComponent<GameOverPanel>();
        Wire(panel);
        panel.difficultyIcons = new[] { new GameObject("Easy"), new GameObject("Normal"), new GameObject("Hard") };
        panel.sectionHeader = Child<LocalizedText>(go, "Header");
        Set(panel, "emptySelectable", Child<Button>(go, "Empty"));
        panel.progressPanel = Section<GameOverProgress>(panel);
        panel.statsPanel = Section<GameOverRunStats>(panel);
        panel.summaryPanel = Section<GameOverSummary>(panel);
        panel.achievementsPanel = Section<GameOverAchievements>(panel);
        WorldProgressSlider world = Inactive<WorldProgressSlider>("WorldProgress");
        Set(world, "includePercentThroughWorld", false);
        Set(panel.progressPanel, "worldProgressSlider", world);
        vars.mapShip = Inactive<MapShipController>("MapShip");
        vars.gameOverPanel = go;
        return panel;
    }

    static T Section<T>(GameOverPanel panel) where T : Component
    {
        T section = Child<T>(panel.gameObject, typeof(T).Name);
        section.gameObject.SetActive(false);
        Set(section, "gameOverPanel", panel);
        Wire(section);
        return section;
    }

    [Fact]
    public void GameOverGivesTheRunXPSavesRaisedBestsAndPlaysAgainOffline()
    {
        MissionScene();
        GameOverPanel panel = GameOverScreen();
        // Stored bests are 5 missions and 1 kill, and the run below makes 2 and 9. Each stat keeps
        // its own maximum, so (5, 9) is saved.
        PersonalBestsPersistentData best = new PersonalBestsPersistentData { missionsComplete = 5, enemiesKilled = 1 };
        SaveController.I.SavePBStats(best);
        game.missionC.missionsComplete = 2;
        game.missionC.enemiesKilled = 9;
        new GameObject("CharacterSelect").AddComponent<CharacterSelectController>();
        GameObject fade = new GameObject("SceneController");
        fade.AddComponent<CanvasGroup>();
        fade.AddComponent<PhotonView>();
        fade.AddComponent<SceneController>();
        // The seed is kept to show that play again rolls a new one.
        string seed = (string)PhotonNetwork.CurrentRoom.CustomProperties["seed"];

        game.EndGame(false);
        // The 130 frames let the game-over panel open its progress section.
        EngineLoop.Frames(130);
        Assert.True(panel.progressPanel.gameObject.activeSelf);
        // Run XP is world 0's xpPerWorld times the personal-best multiplier, rounded to whole XP.
        int runXP = Mathf.RoundToInt(AchievementController.I.playerLevel.xpGraphs.GetXPValue("xpPerWorld", 0) * AchievementController.I.playerLevel.personalBestXPMultiplier);
        Assert.Equal(runXP, AchievementController.I.playerLevel.playerXP);

        // Next skips the counting, then opens the run stats: the bests are saved, only raised.
        Button next = Get<Button>(panel, "nextButton");
        next.onClick.Invoke();
        next.onClick.Invoke();
        Assert.True(panel.statsPanel.gameObject.activeSelf);
        PersonalBestsPersistentData saved = SaveController.I.LoadPBStats();
        Assert.Equal((5, 9), (saved.missionsComplete, saved.enemiesKilled));
        // One progress entry is stored for this run.
        Assert.Single(saved.mediumPreviousRunProgress);

        panel.PlayAgain();
        EngineLoop.Frames(120);
        Assert.Equal("CharacterSelect", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Play again reloads character select with a new seed.
        Assert.NotEqual(seed, PhotonNetwork.CurrentRoom.CustomProperties["seed"]);
    }

    // ---- demo ----

    [Fact]
    public void ACompletedDemoChallengeUnlocksTheNextNightmareLevelOnlyFromTheTopOne()
    {
        MissionScene();
        DemoController.I.demoModeEnabled = true;
        DemoController.I.gameMode = DemoController.Mode.challenge;
        GameObject go = new GameObject("DemoGameOver");
        go.SetActive(false);
        Wire(go.AddComponent<DemoGameOverPanel>());
        vars.demoGameOverPanel = go;
        PlayerLevelController level = AchievementController.I.playerLevel;
        // With level 1 unlocked and a run at level 1, winning at the top level raises it to 2, and
        // the raise is saved.
        level.demoNightmareLevel = 1;
        Set(game.difficultyC, "_currentNightmareLevel", 1); // the room's "nig", read at the scene's start

        game.EndGame(true);
        EngineLoop.Frames(130);
        Assert.True(go.activeSelf);
        Assert.Equal(2, level.demoNightmareLevel);
        Assert.Equal(2, SaveController.I.LoadPlayerLevelStats().demoNightmareLevel);

        // A run below the unlocked level leaves it.
        go.SetActive(false);
        Set(game.difficultyC, "_currentNightmareLevel", 1); // the room's "nig", read at the scene's start
        // Switching the panel off and on runs its check again for a run at level 1, now below the
        // unlocked 2.
        go.SetActive(true);
        Assert.Equal(2, level.demoNightmareLevel);
    }
}
