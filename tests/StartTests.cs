/*
 * Tests that booting creates the controller singletons, writes a save file with the achievement
 * keys and stays offline, and that the program requests quit on empty input, with the analytics
 * play time saved on quit.
 */
using System;
using System.IO;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void BootCreatesTheServicesAndWritesTheAchievementSave()
    {
        Boot();

        Assert.NotNull(SaveController.I);
        Assert.NotNull(NetworkingController.I);
        Assert.NotNull(AchievementController.I.playerLevel.xpGraphs);
        Assert.NotNull(AnalyticsController.I);
        Assert.True(File.Exists(Path.Combine(saveFolder, "SaveFile.es3")));
        Assert.True(ES3.KeyExists("ach_achievementKeys"));
        Assert.False(PhotonNetwork.IsConnected);
    }

    [Fact]
    public void WhenInputEndsTheStartQuitsAndTheServicesSaveOnQuit()
    {
        // An empty reader makes the first console read hit end of input.
        Console.SetIn(new StringReader(""));

        Program.Main();

        Assert.True(EngineLoop.QuitRequested);
        // This key is expected only from the quit-time save.
        Assert.True(ES3.KeyExists("ana_totalPlayTime"));
    }
}
