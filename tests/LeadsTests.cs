using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>
/// Leads from reading the code (values that don't meet, parts nothing starts, slips), each
/// checked through the game's own classes, grouped by the job they belong to.
/// </summary>
public class LeadsTests : GameTest
{
    static GameObject Inactive(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>The scenario controller's Inspector references, which the autosave reader needs.</summary>
    static void GiveScenarios()
    {
        ScenarioController.I.defaultScenario = ScriptableObject.CreateInstance<Scenario>();
        ScenarioController.I.defaultScenario.name = "Normal";
        ScenarioController.I.defaultScenario.isCustomScenario = false;
        ScenarioController.I.customScenario = ScriptableObject.CreateInstance<Scenario>();
        ScenarioController.I.customScenario.name = "Custom";
    }

    #region Run seed

    [Fact]
    public void OneSeedStringGivesTheSameChildSeedsInEveryRun()
    {
        GameObject seedObject = Inactive("SeedController");
        SeedController seeds = seedObject.AddComponent<SeedController>();
        seeds.gameSeedUpdated = new UnityEngine.Events.UnityEvent(); // as the scene serialises it
        seedObject.SetActive(true);

        seeds.gameSeed = "00001234";

        // A constant, so a per-process string hash (as .NET's) fails here in a new run.
        Assert.Equal(1258509841, seeds.mapSeed);
        int firstRoll = seeds.mapRandom.Next();
        seeds.gameSeed = "00001234";
        Assert.Equal(firstRoll, seeds.mapRandom.Next());
    }

    #endregion

    #region Challenge mode (demo game over)

    [Fact]
    public void ChallengeModeNightmareLevelReachesTheNextRunsDifficulty()
    {
        Boot();
        AchievementController.I.playerLevel.demoNightmareLevel = 3;
        DemoController.I.demoModeEnabled = true;
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("run");
        new GameObject("CharacterSelectController").AddComponent<CharacterSelectController>();
        new GameObject("PlaytestController").AddComponent<PlaytestController>();
        new GameObject("WorldController").AddComponent<WorldController>();
        GameObject transition = new GameObject("SceneController");
        transition.AddComponent<CanvasGroup>();
        transition.AddComponent<SceneController>();
        new GameObject("GameController").AddComponent<GameController>();
        GameOverPanel panel = Inactive("GameOverPanel").AddComponent<GameOverPanel>();

        panel.PlayAgain();

        DifficultyController next = new GameObject("DifficultyController").AddComponent<DifficultyController>();
        Assert.Equal(3, next.currentNightmareLevel);
        Assert.Equal(DifficultyController.Difficulty.hard, next.currentDifficulty);
    }

    #endregion

    #region Debug start (playtest settings)

    [Fact]
    public void DebugStartingPlayerLevelIsGivenToEveryPlayer()
    {
        GameObject game = Inactive("GameController");
        game.AddComponent<GameController>();
        ExperienceController experience = new GameObject("ExperienceController").AddComponent<ExperienceController>();
        experience.transform.SetParent(game.transform);
        for (int i = 0; i < experience.playerExperienceStats.Length; i++)
        {
            experience.playerExperienceStats[i] = new PlayerExperience(i, 1, 0, 0, 0, 0, 0);
        }
        game.SetActive(true);
        GameObject playtestObject = Inactive("PlaytestController");
        PlaytestController playtest = playtestObject.AddComponent<PlaytestController>();
        playtest.debugModeEnabled = true;
        typeof(PlaytestController).GetField("startingPlayerLevel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(playtest, 3);
        playtestObject.SetActive(true);

        playtest.StartPlaytestController();

        Assert.All(experience.playerExperienceStats, stats => Assert.Equal(3, stats.playerLevel));
    }

    #endregion

    #region Autosave and scenario files

    [Fact]
    public void ClearedAutosaveOffersNoResumeAfterARestart()
    {
        Boot();
        GiveScenarios();
        ES3Settings autosaveFile = new ES3Settings(ES3.Location.Cache) { path = SaveController.I.autosaveController.autosaveFileName };
        ES3.Save("aut_hasData", true, autosaveFile);
        ES3.StoreCachedFile(autosaveFile);
        SaveController.I.autosaveController.LoadFileToMemory();
        Assert.True(SaveController.I.CheckIfHasAutosaveData());

        SaveController.I.autosaveController.ClearAutosaveFile(); // at game over

        EngineLoop.Reset();
        Boot();
        GiveScenarios();
        SaveController.I.autosaveController.LoadFileToMemory(); // as the main menu does
        Assert.False(SaveController.I.CheckIfHasAutosaveData());
    }

    [Fact]
    public void CustomScenarioSavedToTheAutosaveFileLoadsBackFromIt()
    {
        Boot();
        GiveScenarios();
        Scenario custom = ScriptableObject.CreateInstance<Scenario>();
        custom.name = "Custom";
        custom.shipHealth = 0.5f;
        custom.playerXP = 2.5f;
        ES3Settings autosaveFile = new ES3Settings(ES3.Location.Cache) { path = SaveController.I.autosaveController.autosaveFileName };

        SaveController.I.SaveScenario(custom, autosaveFile);
        ES3.StoreCachedFile(autosaveFile);
        Scenario loaded = SaveController.I.LoadScenario(SaveController.I.autosaveController.autosaveFileName);

        Assert.True(loaded.isCustomScenario);
        Assert.Equal(0.5f, loaded.shipHealth);
        Assert.Equal(2.5f, loaded.playerXP);
        Assert.False(ES3.KeyExists("sce_playerXP"));
    }

    #endregion
}
