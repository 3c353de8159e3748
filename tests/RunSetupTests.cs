/*
 * Checks three steps of setting up a run, each building only the objects its class reads. The seed
 * controller derives a map seed and random stream from the seed string. In demo mode, the
 * game-over panel's Play Again carries the saved nightmare level into a new difficulty controller.
 * The playtest controller's debug starting level reaches every player. Objects start inactive so
 * fields can be set before their Awake runs.
 */
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>
/// Setting up a run: the run seed, challenge mode's difficulty and the debug starting level, each
/// checked through the game's own classes.
/// </summary>
public class RunSetupTests : GameTest
{
    /// <summary>
    /// Components added to the returned object don't run Awake or OnEnable until it is switched on.
    /// </summary>
    static GameObject Inactive(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    #region Run seed

    [Fact]
    public void OneSeedStringGivesTheSameChildSeedsInEveryRun()
    {
        GameObject seedObject = Inactive("SeedController");
        SeedController seeds = seedObject.AddComponent<SeedController>();
        seeds.gameSeedUpdated = new UnityEngine.Events.UnityEvent(); // as the scene serialises it
        seedObject.SetActive(true);

        // Setting gameSeed derives mapSeed and reseeds mapRandom.
        seeds.gameSeed = "00001234";

        // A constant, so a per-process string hash (as .NET's) fails here in a new run.
        Assert.Equal(1258509841, seeds.mapSeed);
        // Setting the same seed again restarts mapRandom, so its first draw repeats.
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
        // A saved demo nightmare level of 3, demo mode on and an offline room make up the state
        // the game-over panel reads.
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
        // The panel stays inactive; PlayAgain is called on it directly.
        GameOverPanel panel = Inactive("GameOverPanel").AddComponent<GameOverPanel>();

        panel.PlayAgain();

        // A fresh difficulty controller stands for the next run's. It reads level 3 and hard
        // difficulty from what PlayAgain left.
        DifficultyController next = new GameObject("DifficultyController").AddComponent<DifficultyController>();
        Assert.Equal(3, next.currentNightmareLevel);
        Assert.Equal(DifficultyController.Difficulty.hard, next.currentDifficulty);
    }

    #endregion

    #region Debug start (playtest settings)

    [Fact]
    public void DebugStartingPlayerLevelIsGivenToEveryPlayer()
    {
        // The experience controller is a child of the inactive game controller, and all its
        // players start at level 1 before the root is switched on.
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
        // startingPlayerLevel is private, so it is set through reflection.
        typeof(PlaytestController).GetField("startingPlayerLevel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(playtest, 3);
        playtestObject.SetActive(true);

        playtest.StartPlaytestController();

        // Every slot in playerExperienceStats ends at level 3, not only the first.
        Assert.All(experience.playerExperienceStats, stats => Assert.Equal(3, stats.playerLevel));
    }

    #endregion
}
