/*
 * Runs the game's flow against a real GameController in an offline Photon room. BuildGame creates
 * the services, controllers and scene variables under an inactive root and activates the root
 * last, so the controllers' Awake and OnEnable run only once all of them exist. GameSceneVariables
 * stays disabled, so each test calls StartGame, BuildDungeon, StartMission or the warp gate
 * itself. Each test then steps EngineLoop frames and checks seed, difficulty, map, sector, world,
 * pause or end-of-game state. Fill fills in the panel, animator and canvas fields the scene would
 * otherwise provide, using reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using ProDun;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's run from its start to its end: the first mission, the mission loop, sectors and
/// worlds, game over, intro/pause/quit/feedback and the demo's rules. Each test builds the fewest
/// game-scene objects the path touches.
/// </summary>
public class GameFlowJobsTests : GameTest
{
    /// <summary>
    /// Set by BuildGame; null until it runs.
    /// </summary>
    GameController game;
    GameSceneVariables vars;

    /// <summary>Gives a component's empty panel, animator and canvas fields plain objects, as the scene would.</summary>
    static T Fill<T>(T component) where T : Component
    {
        // Uses typeof(T), the static type, so fields that exist only on a subclass of T are not
        // visited.
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
        {
            // Skips any field already holding a live value. A destroyed Unity object tests false
            // though its reference is not null, so it is filled again. Value-type fields box to
            // non-null and are always skipped.
            if (f.GetValue(component) != null && !(f.GetValue(component) is UnityEngine.Object o && !o)) { continue; }
            // Arrays become empty arrays of their element type, never null.
            if (f.FieldType.IsArray) { f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0)); }
            else if (f.FieldType == typeof(GameObject)) { f.SetValue(component, new GameObject(f.Name)); }
            else if (f.FieldType == typeof(CanvasGroup) || f.FieldType == typeof(Animator) || f.FieldType == typeof(LocalizedText))
            {
                // Adds a child named after the field carrying a component of the field's exact
                // type.
                f.SetValue(component, Child<Component>(component.gameObject, f.Name, f.FieldType));
            }
        }
        return component;
    }

    /// <summary>
    /// Creates a named child under parent and adds a component of the given runtime type.
    /// </summary>
    static Component Child<TBase>(GameObject parent, string name, Type type)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.AddComponent(type);
    }

    /// <summary>
    /// Boots the services, joins an offline room with the given properties and builds the game
    /// controller with its sub-controllers and the scene variables (left disabled, so their Start,
    /// which spawns players, does not run: the test calls what it would).
    /// </summary>
    void BuildGame(ExitGames.Client.Photon.Hashtable roomProps = null)
    {
        Boot();
        Time.timeScale = 1; // EngineLoop.Reset leaves an earlier test's time scale
        // Offline mode lets CreateRoom make a local room without a server.
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("room");
        // The properties are set on the room before the game root is activated.
        if (roomProps != null) { PhotonNetwork.CurrentRoom.SetCustomProperties(roomProps); }
        new GameObject("WorldController").AddComponent<WorldController>();
        new GameObject("PlaytestController").AddComponent<PlaytestController>();

        GameObject root = new GameObject("GameController");
        // Controllers are added under an inactive root, so none wakes before its siblings exist.
        root.SetActive(false);
        game = root.AddComponent<GameController>();
        MissionController missionC = Child<MissionController>(root);
        missionC.intro = NewMission("intro", Mission.Type.tutorial);
        missionC.shop = NewMission("shop", Mission.Type.shop);
        missionC.scenarioIntro = NewMission("scenarioIntro", Mission.Type.tutorial);
        missionC.demoChallengeIntro = NewMission("demoChallengeIntro", Mission.Type.tutorial);
        // Called after the four missions are assigned; Fill skips fields that are already set, so
        // it leaves them as they are.
        Fill(missionC);
        Child<SeedController>(root);
        Child<DifficultyController>(root);
        Child<ProgressionController>(root);
        Child<WalletController>(root);
        Child<DialogueController>(root);
        Sector(root);
        // Every test starts with a blank default scenario.
        ScenarioController.I.defaultScenario = ScriptableObject.CreateInstance<Scenario>();

        GameObject scene = new GameObject("GameScene");
        vars = scene.AddComponent<GameSceneVariables>();
        vars.enabled = false;
        vars.proDun = Child<ProDunGenerator>(scene, "Map");
        vars.cam = Child<CameraController>(scene);
        GameObject hud = new GameObject("HUD");
        hud.AddComponent<PhotonView>();
        vars.hud = Fill(hud.AddComponent<HUDController>());
        vars.gameOverPanel = new GameObject("GameOver");
        // The end panels start hidden, so tests can see when one is switched on.
        vars.gameOverPanel.SetActive(false);
        vars.demoGameOverPanel = new GameObject("DemoGameOver");
        vars.demoGameOverPanel.SetActive(false);
        // Activating the root runs the Awake and OnEnable of every controller under it.
        root.SetActive(true);
    }

    [Fact]
    public void AResumedStartReadsTheRoomBuildsTheMapAndOpensIt()
    {
        // The room's seed, difficulty and nightmare entries are read back by the assertions below.
        BuildGame(new ExitGames.Client.Photon.Hashtable { { "seed", "12345678" }, { "dif", (byte)2 }, { "nig", (byte)1 } });
        EngineLoop.Frame();

        // Marked as resumed from a save before StartGame runs, which the test expects to lead to
        // the map being opened.
        vars.sceneResumedFromSave = true;
        game.missionC.StartGame();
        EngineLoop.Frame();

        Assert.Equal("12345678", game.seedC.gameSeed);
        Assert.Equal(DifficultyController.Difficulty.hard, game.difficultyC.currentDifficulty);
        Assert.Equal(1, game.difficultyC.currentNightmareLevel);
        Assert.Equal(12, vars.proDun.currentDungeonRooms.Count);
        Assert.True(game.missionC.mapIsOpen);
        Assert.Equal(HUDController.HUDMode.map, vars.hud.currentMode);
    }

    [Fact]
    public void MapRoomsTakeASeededMissionTypeAndTheRoomsBesideTheStartAreCombat()
    {
        BuildGame(new ExitGames.Client.Photon.Hashtable { { "seed", "44444444" } });
        GameObject prefab = new GameObject("MissionRoom");
        prefab.SetActive(false);
        MapMissionTrigger trigger = prefab.AddComponent<MapMissionTrigger>();
        // Each visual field the trigger reads gets an object of its own.
        foreach (string visuals in new[] { "combatVisuals", "minigameVisuals", "challengingVisuals", "survivalVisuals", "encounterVisuals", "randomVisuals" })
        {
            Set(trigger, visuals, new GameObject(visuals));
        }
        ProDunPrefabRoomContainer container = ScriptableObject.CreateInstance<ProDunPrefabRoomContainer>();
        container.ThemeList.Add(new Theme("Default", new List<PrefabList> {
            new PrefabList("mission", new List<PrefabObject> { new PrefabObject(1, prefab) }) }));
        vars.proDun.roomContainer = container;
        // World 0 gets 30 rooms, checked right after the build.
        WorldController.I.numberOfRoomsByWorldIndex = new[] { 30 };

        vars.proDun.BuildDungeon();

        Assert.Equal(30, vars.proDun.currentDungeonRooms.Count);
        Vector3 start = vars.proDun.currentDungeonRooms[0].transform.position;
        List<Mission.Type> types = new List<Mission.Type>();
        // Skips room 0, the start, and checks the other 29.
        foreach (GameObject room in vars.proDun.currentDungeonRooms.GetRange(1, 29))
        {
            Mission.Type type = room.GetComponent<MapMissionTrigger>().missionType;
            types.Add(type);
            // Any room within one preset width of the start must be combat.
            if (Vector3.Distance(room.transform.position, start) <= vars.proDun.roomPresetSize.x) { Assert.Equal(Mission.Type.combat, type); }
        }
        Assert.Contains(Mission.Type.minigame, types);
        Assert.DoesNotContain(Mission.Type.survival, types); // none in world 0

        // The room's own seed picks the mission of its type.
        game.missionC.minigameMissions = new[] { NewMission("race", Mission.Type.minigame), NewMission("rune", Mission.Type.minigame) };
        // Reseeding with the same value must give the same pick.
        game.seedC.currentMissionRandom = new System.Random(7);
        Mission first = game.missionC.SelectMission(Mission.Type.minigame);
        // Cleared so the second draw starts from the same list state as the first.
        game.missionC.completedAndSkippedMissions.Clear();
        game.seedC.currentMissionRandom = new System.Random(7);
        Assert.Same(first, game.missionC.SelectMission(Mission.Type.minigame));
    }

    [Fact]
    public void SectorModsArePickedFromTheSeedAndTheWarpGateLeadsOnOrToTheWin()
    {
        BuildGame(new ExitGames.Client.Photon.Hashtable { { "seed", "55555555" } });
        SectorModList mods = game.sectorC.GetComponent<SectorModList>();
        foreach (string name in new[] { "a", "b", "c" })
        {
            SectorMod mod = ScriptableObject.CreateInstance<SectorMod>();
            mod.name = name;
            mods.allSectorMods.Add(mod);
        }
        EngineLoop.Frame();

        // Two mods drawn from three, and they must differ.
        SectorMod[] pair = game.sectorC.GetRandomSectorMods(false);
        Assert.NotEqual(pair[0], pair[1]);
        game.sectorC.ActivateSectorMod(pair[0]);
        Assert.Equal(pair[0], game.sectorC.currentlyActiveMod);
        // After one is activated, two mods can still be offered.
        Assert.Equal(2, game.sectorC.GetRandomSectorMods(false).Length);


        // Two worlds: the first warp moves to world 1, the second completes the game.
        WorldController.I.totalNumberOfWorlds = 2;
        WarpGate gate = new GameObject("WarpGate").AddComponent<WarpGate>();
        gate.WarpSceneComplete();
        // 130 frames for the warp sequence to finish.
        EngineLoop.Frames(130);
        Assert.Equal(1, WorldController.I.currentWorldIndex);
        Assert.False(game.gameHasEnded);

        // The last world is completed before the fade reads it, even with no fade delay.
        Set(gate, "fadeOutDelay", 0f);
        // Warping from world 1 of 2 ends the game as complete while the world index stays 1.
        gate.WarpSceneComplete();
        EngineLoop.Frames(130);
        Assert.True(game.gameHasEnded && game.gameComplete);
        Assert.Equal(1, WorldController.I.currentWorldIndex);
    }

    [Fact]
    public void GameOverShowsItsPanelAfterTwoSeconds()
    {
        BuildGame();
        EngineLoop.Frame();

        // false asks for the ordinary game over, not the demo one.
        game.EndGame(false);
        EngineLoop.Frames(60);
        Assert.True(game.gameHasEnded);
        // After 60 frames the game has ended but the panel is still hidden.
        Assert.False(vars.gameOverPanel.activeSelf);
        EngineLoop.Frames(70);
        // After 130 frames in all the panel shows, while the demo panel stays off.
        Assert.True(vars.gameOverPanel.activeSelf);
        Assert.False(vars.demoGameOverPanel.activeSelf);
    }

    [Fact]
    public void PauseFreezesTimeOfflineAndTheFeedbackFormPausesToo()
    {
        BuildGame();
        GameObject pause = new GameObject("Pause");
        pause.SetActive(false);
        pause.AddComponent<MenuSelectedButtonReset>();
        // The pause canvas is kept inactive and filled by Fill; the test expects TogglePause to
        // show it.
        vars.pauseCanvas = Fill(pause.AddComponent<pauseMenu>());
        EngineLoop.Frame();

        game.TogglePause(true);
        // Offline, pausing sets the time scale to 0, and unpausing sets it back to 1.
        Assert.Equal(0, Time.timeScale);
        Assert.True(pause.activeSelf);
        game.TogglePause(false);
        Assert.Equal(1, Time.timeScale);

        GameObject form = new GameObject("Feedback");
        form.AddComponent<AeLa.EasyFeedback.FeedbackForm>();
        form.AddComponent<FeedbackGamePauser>();
        // Opening feedback is expected to pause the game through the FeedbackGamePauser on the
        // form.
        vars.pauseCanvas.Feedback();
        Assert.Equal(0, Time.timeScale);
    }

    [Fact]
    public void DemoRunEndsAtTheFirstMissionPastWorldZero()
    {
        BuildGame();
        DemoController.I.demoModeEnabled = true;
        EngineLoop.Frame();
        // World index 1 is set after the first frame, so the demo check sees a world past 0.
        WorldController.I.currentWorldIndex = 1;

        game.missionC.combatMission = NewMission("combat", Mission.Type.combat);
        game.missionC.StartMission(game.missionC.combatMission);
        // The run ends in the StartMission call itself, before any frame runs.
        Assert.True(game.gameHasEnded && game.gameComplete);
        EngineLoop.Frames(130);
        // The demo's own panel shows after 130 frames, not the ordinary game-over panel.
        Assert.True(vars.demoGameOverPanel.activeSelf);
        Assert.False(vars.gameOverPanel.activeSelf);
    }
}
