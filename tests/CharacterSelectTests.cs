/*
 * Drives character select, the MissionLoad loading screen, the intro tutorial and the pause-menu
 * quit by building each scene's objects by hand between frame steps. BuildCharacterSelect opens an
 * offline Photon room so the join moves to CharacterSelect, then adds the controllers, room, top
 * panel and two tubes that the tests drive through Join, Confirm and the room's StartGame.
 * BuildMissionLoad adds the loading screen only once MissionLoad has become the active scene, and
 * the tests then step frames until Game activates. BuildIntro builds on the game scene, and the
 * tests advance IntroController's stages. The fields are filled by these builders, so a builder
 * must run before a test reads them.
 */
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Name = CharacterSelectController.CharacterName;

/// <summary>
/// Character select (players join tubes, confirm, the host starts the countdown) and the loading
/// screen that follows (MissionLoad holds the Game scene until the cinematic hands on), each run
/// through the game's own handlers on the fewest objects the scenes would hold.
/// </summary>
public class CharacterSelectTests : ShipSceneTest
{
    /// <summary>
    /// Set by BuildCharacterSelect. After the scene switch, the first test expects it to compare
    /// equal to null, because Unity's equality treats a destroyed component as null.
    /// </summary>
    CharacterSelectRoom room;
    CharacterSelectionPanel[] panels;
    /// <summary>
    /// The reward kay requires. The lock test unlocks it and then deactivates it through
    /// AchievementController to flip CheckIfCharacterUnlocked.
    /// </summary>
    Reward lockedReward;

    /// <summary>
    /// Read afresh on each access, so every assert sees the scene as it stands after the frames
    /// just stepped.
    /// </summary>
    static string ActiveScene { get { return SceneManager.GetActiveScene().name; } }

    // ---- scenes ----

    /// <summary>
    /// Boots the services, opens an offline room as CreateGamePanel does (fixed seed) and lets
    /// NetworkingController.OnJoinedRoom move to CharacterSelect, then builds that scene: the fade,
    /// the button sprites, the character list (bob free, kay locked behind a reward) and the room
    /// with its tubes.
    /// </summary>
    void BuildCharacterSelect(bool resume = false)
    {
        Boot();
        // Resume path: an empty custom scenario, with the autosave loaded into memory and flagged
        // as loading, so character select works from the autosave file the test wrote beforehand.
        if (resume)
        {
            ScenarioController.I.customScenario = ScriptableObject.CreateInstance<Scenario>();
            SaveController.I.autosaveController.LoadFileToMemory(); // as MainMenu.Start does
            SaveController.I.autosaveController.currentlyLoadingFromSave = true; // as MainMenu.Resume does
        }
        // The scene being left gets its own fade object before the join changes scenes;
        // CharacterSelect gets a second one once it is active.
        SceneFade();
        PhotonNetwork.OfflineMode = true;
        // Four player slots. The "shi" value is what the top panel is later expected to show as
        // the ship name; the other keys are passed as given.
        PhotonNetwork.CreateRoom("run", new RoomOptions { MaxPlayers = 4, CustomRoomProperties = new Hashtable { { "seed", "00000042" }, { "shi", "Nimbus" }, { "dif", (byte)1 }, { "nig", (byte)0 } } });
        // 90 frames, a second and a half at the 60 frames per second these tests count in, let
        // OnJoinedRoom's scene load finish.
        EngineLoop.Frames(90);
        Assert.Equal("CharacterSelect", ActiveScene);

        SceneFade();
        new GameObject("ButtonSprites").AddComponent<ButtonSpritesController>();
        new GameObject("WorldController").AddComponent<WorldController>();
        // The controller is added to an inactive object, so Awake and OnEnable only run once its
        // models and colors are in place and the object is activated.
        GameObject characters = Inactive("CharacterSelectController");
        CharacterSelectController select = characters.AddComponent<CharacterSelectController>();
        lockedReward = ScriptableObject.CreateInstance<Reward>();
        lockedReward.name = "kayReward";
        // bob has no unlock reward and kay is gated by lockedReward. Scrolling from bob by one
        // step reaches kay.
        select.characterModels = new[] { Character(Name.bob, null), Character(Name.kay, lockedReward) };
        // Four entries, one per player slot the room allows.
        select.playerColors = new Color[4];
        characters.SetActive(true);

        // The room object stays inactive while its PhotonView, networking link, panels and tubes
        // are attached, and is then activated as a whole.
        GameObject roomObject = Inactive("CharacterSelectRoom");
        roomObject.AddComponent<PhotonView>();
        room = roomObject.AddComponent<CharacterSelectRoom>();
        CharacterSelectNetworking networking = roomObject.AddComponent<CharacterSelectNetworking>();
        Set(networking, "characterSelectRoom", room);
        // The confirmation and countdown panels start hidden; tests check that they open or stay
        // shut.
        room.mainMenuConfirmation = Child<CharacterSelectMainMenuConfirmation>(roomObject, "MainMenuConfirmation", false);
        room.gameStartPanel = Child<CharacterSelectStartGamePanel>(roomObject, "StartGamePanel", false);
        room.gameStartPanel.countdownText = Child<Text>(room.gameStartPanel.gameObject, "Countdown");
        room.topPanel = TopPanel(roomObject);
        // Two tubes, whose ids match their index in panels. Join and Confirm index tubes through
        // panels.
        panels = new[] { Tube(roomObject, 0), Tube(roomObject, 1) };
        room.characterSelectionPanels = panels;
        roomObject.SetActive(true);
        // One frame lets the newly active components run Start before a test acts.
        EngineLoop.Frame();
    }

    /// <summary>
    /// A fade object with the CanvasGroup, PhotonView and SceneController it is built from. Each
    /// scene the tests fade into or out of gets one.
    /// </summary>
    static void SceneFade()
    {
        GameObject fade = new GameObject("SceneFade");
        fade.AddComponent<CanvasGroup>();
        fade.AddComponent<PhotonView>();
        fade.AddComponent<SceneController>();
    }

    /// <summary>
    /// Makes an inactive model tagged with the character's name and pairs it with the reward that
    /// unlocks it. A null reward means the character is free.
    /// </summary>
    static CharacterModelAttribute Character(Name name, Reward unlockReward)
    {
        GameObject model = Inactive(name + "Model");
        model.AddComponent<CharacterModel>().characterName = name;
        CharacterModelAttribute character = new CharacterModelAttribute { name = name, model = model };
        Set(character, "rewardRequiredToUnlock", unlockReward);
        return character;
    }

    CharacterSelectTopPanel TopPanel(GameObject roomObject)
    {
        // After Wire, the startGamePanel field holds an object that gets an Animator here. The
        // two-player test expects that object to be active once both tubes confirm.
        CharacterSelectTopPanel top = Child<CharacterSelectTopPanel>(roomObject, "TopPanel");
        Set(top, "room", room);
        Set(top, "difficultySprites", new Sprite[4]);
        Wire(top);
        Get<GameObject>(top, "startGamePanel").AddComponent<Animator>();
        return top;
    }

    /// <summary>One tube: its join prompt and the info panel the join path fills.</summary>
    static CharacterSelectionPanel Tube(GameObject roomObject, int id)
    {
        // Created inactive so the id and references are set before the panel's Awake runs.
        GameObject tube = Inactive("Tube" + id);
        tube.transform.SetParent(roomObject.transform);
        tube.AddComponent<PhotonView>();
        CharacterSelectionPanel panel = tube.AddComponent<CharacterSelectionPanel>();
        panel.characterSelectionPlayerID = id;
        Wire(panel);
        // The join button sprite sits on a Prompt child of the joinButtonPanel that Wire filled
        // in.
        panel.joinButton = Child<Image>(panel.joinButtonPanel, "Prompt").gameObject.AddComponent<CustomButtonSprite>();
        // The info panel is created inactive, given its PhotonView and wired, then turned on, so
        // it starts with every reference set.
        panel.infoPanel = Child<CharacterInfoPanel>(tube, "Info", false);
        panel.infoPanel.gameObject.AddComponent<PhotonView>();
        Wire(panel.infoPanel);
        panel.infoPanel.gameObject.SetActive(true);
        return panel;
    }

    /// <summary>Joins a tube as ProcessButtonInputs does offline when a player presses Interact.</summary>
    void Join(int tube, int rewiredId)
    {
        // The Rewired id is separate from the tube number: the tests join tube 0 with player 4 and
        // tube 1 with player 0. Every join starts on bob.
        panels[tube].ChangeState(CharacterSelectionPanel.State.playerChoosingCharacter, Rewired.ReInput.players.GetPlayer(rewiredId), Name.bob, PhotonNetwork.LocalPlayer.NickName, 0);
    }

    /// <summary>Confirms the shown character as ProcessButtonInputs does on Interact.</summary>
    void Confirm(int tube)
    {
        CharacterSelectionPanel panel = panels[tube];
        // Confirms the character the info panel currently shows and keeps the Rewired player the
        // join assigned.
        panel.ChangeState(CharacterSelectionPanel.State.playerConfirmed, panel.assignedRewiredPlayer, panel.infoPanel.currentCharacter.characterName, PhotonNetwork.LocalPlayer.NickName, 0);
    }

    /// <summary>The MissionLoad scene: the loading screen with its planet cinematic and skip panel.</summary>
    static Planet_Explosion_Slow_Beam BuildMissionLoad()
    {
        SceneFade();
        // Inactive until its cinematic, visuals and skip panel are set, so LoadingScreen wakes
        // with all of them in place.
        GameObject screen = Inactive("LoadingScreen");
        LoadingScreen loading = screen.AddComponent<LoadingScreen>();
        GameObject planet = new GameObject("PlanetExplosion");
        planet.transform.SetParent(screen.transform);
        // The cinematic is a child of the planet visuals. The resume test reads its parent's
        // active state to see which visuals the loading screen chose.
        Planet_Explosion_Slow_Beam cinematic = Child<Planet_Explosion_Slow_Beam>(planet, "Beam");
        Set(loading, "planetExplosionVisuals", planet);
        Set(loading, "warpShipVisuals", new GameObject("WarpShip"));
        // The skip panel starts hidden. The skip test expects it to be showing once the game scene
        // has loaded.
        LoadingScreenSkip skip = Child<LoadingScreenSkip>(screen, "Skip", false);
        Set(skip, "planetExplosion", cinematic);
        Set(loading, "skipPanel", skip);
        screen.SetActive(true);
        return cinematic;
    }

    static GameObject Inactive(string name)
    {
        // Components added to the returned object wait to run Awake until the caller activates it.
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static T Child<T>(GameObject parent, string name, bool active) where T : Component
    {
        // Passing false keeps T from waking until the child is turned on. The child is also
        // inactive whenever its parent is.
        GameObject go = new GameObject(name);
        go.SetActive(active);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    // ---- character select to the game scene ----

    [Fact]
    public void TwoPlayersJoinConfirmAndTheHostsStartLoadsMissionLoadThenTheGame()
    {
        BuildCharacterSelect();
        // Both tubes join and confirm before the room's checks and the top panel are read.
        Join(0, 4);
        Join(1, 0);
        Confirm(0);
        Confirm(1);
        Assert.True(room.CheckIfAllTubesConfirmed());
        // The ship name comes from the room's "shi" property.
        Assert.Equal("Nimbus", Get<TMP_Text>(room.topPanel, "shipNameText").text);
        Assert.True(Get<GameObject>(room.topPanel, "startGamePanel").activeSelf);

        // StartGame runs the countdown. 250 frames, just over four seconds, cover it and the scene
        // load.
        room.StartGame();
        EngineLoop.Frames(4 * 60 + 10);
        Assert.Equal("MissionLoad", ActiveScene);
        // The choices survive the scene change on CharacterSelectController, so both tubes' bob
        // picks are still readable in MissionLoad.
        Assert.Equal(new[] { Name.bob, Name.bob }, new[] { CharacterSelectController.I.characterChoices[0], CharacterSelectController.I.characterChoices[1] });
        Assert.True(room == null); // the character select scene is gone

        // Three seconds into the loading screen the game scene has loaded but is held back. Twelve
        // more seconds let the cinematic finish and hand over to Game.
        Planet_Explosion_Slow_Beam cinematic = BuildMissionLoad();
        EngineLoop.Frames(3 * 60);
        Assert.True(cinematic.gameSceneLoaded);
        Assert.Equal("MissionLoad", ActiveScene);
        EngineLoop.Frames(12 * 60);
        Assert.Equal("Game", ActiveScene);
    }

    /// <summary>Boots straight into MissionLoad from an offline room, as the countdown leaves it.</summary>
    Planet_Explosion_Slow_Beam LoadMissionLoad()
    {
        // No character select here: the room carries only the seed, and LoadLevel goes straight to
        // MissionLoad. Two frames let that load finish before its objects are built.
        Boot();
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("run", new RoomOptions { CustomRoomProperties = new Hashtable { { "seed", "00000042" } } });
        new GameObject("WorldController").AddComponent<WorldController>();
        PhotonNetwork.LoadLevel("MissionLoad");
        EngineLoop.Frames(2);
        return BuildMissionLoad();
    }

    [Fact]
    public void SkippingTheCinematicActivatesTheGameOnceItHasLoadedButNotBefore()
    {
        Planet_Explosion_Slow_Beam cinematic = LoadMissionLoad();
        cinematic.playerSkipped = true; // as LoadingScreenSkip does on Skip
        // Half a second in, the game has not loaded yet, so a skip alone must not switch scenes.
        EngineLoop.Frames(30);
        Assert.False(cinematic.gameSceneLoaded);
        Assert.Equal("MissionLoad", ActiveScene);

        // Two more seconds: the game has loaded and the skip panel is showing. Two seconds after
        // that, Game is active.
        EngineLoop.Frames(2 * 60);
        Assert.True(cinematic.gameSceneLoaded);
        Assert.True(cinematic.GetComponentInParent<LoadingScreen>().GetComponentInChildren<LoadingScreenSkip>(true).gameObject.activeSelf);
        EngineLoop.Frames(2 * 60);
        Assert.Equal("Game", ActiveScene);
    }

    // ---- the rules under it ----

    [Fact]
    public void ATubeStillChoosingBlocksTheStartUntilItsPlayerLeaves()
    {
        BuildCharacterSelect();
        // With every tube empty the check fails. The test expects it to pass once one tube is
        // confirmed and the other is empty, so an empty tube does not block the start but a
        // confirmed player is needed.
        Assert.False(room.CheckIfAllTubesConfirmed());
        Join(0, 4);
        Join(1, 0);
        Confirm(0);

        // With tube 1 still choosing, StartGame neither shows the countdown nor changes scenes
        // within five seconds.
        room.StartGame();
        EngineLoop.Frames(5 * 60);
        Assert.Equal("CharacterSelect", ActiveScene);
        Assert.False(room.gameStartPanel.gameObject.activeSelf);

        panels[1].ChangeState(CharacterSelectionPanel.State.noPlayerAssigned, null); // Cancel offline
        // Leaving brings the join prompt back and clears the controller's Rewired slot for that
        // tube.
        Assert.True(panels[1].joinPanel.activeSelf);
        Assert.Null(CharacterSelectController.I.rewiredPlayers[1]);
        Assert.True(room.CheckIfAllTubesConfirmed());
    }

    [Fact]
    public void UnconfirmingDuringTheCountdownCancelsItAndReopensTheRoom()
    {
        BuildCharacterSelect();
        Join(0, 4);
        Join(1, 0);
        Confirm(0);
        Confirm(1);
        room.StartGame();
        // A second and a half into the countdown, it reads 2 and the room is closed to new
        // players.
        EngineLoop.Frames(90);
        Assert.Equal("2", room.gameStartPanel.countdownText.text);
        Assert.False(PhotonNetwork.CurrentRoom.IsOpen);

        panels[1].ChangeState(CharacterSelectionPanel.State.playerChoosingCharacter, panels[1].assignedRewiredPlayer, Name.bob, "", 0); // Cancel on a confirmed tube
        // Five seconds later the scene has not changed. The countdown is cleared, characters are
        // no longer locked and the room is open again.
        EngineLoop.Frames(5 * 60);

        Assert.Equal("CharacterSelect", ActiveScene);
        Assert.False(room.gameStartPanel.gameObject.activeSelf);
        Assert.Null(room.gameStartCountdown);
        Assert.False(room.charactersLocked);
        Assert.True(PhotonNetwork.CurrentRoom.IsOpen);
    }

    [Fact]
    public void ALockedCharacterShowsAsLockedUntilItsRewardIsUnlockedAndActive()
    {
        BuildCharacterSelect();
        Join(0, 4);
        CharacterInfoPanel info = panels[0].infoPanel;
        // One scroll step moves from bob to kay, the next entry in characterModels. A frame lets
        // the panel update.
        info.ScrollCharacters(1f);
        EngineLoop.Frame();

        Assert.Equal(Name.kay, info.currentCharacter.characterName);
        // A locked character shows the lock icon and keeps its model hidden.
        Assert.True(info.characterLockedIcon.activeSelf);
        Assert.False(info.currentCharacter.gameObject.activeSelf);
        Assert.False(CharacterSelectController.I.CheckIfCharacterUnlocked(Name.kay));

        // Unlocking the reward unlocks kay. Marking the unlocked reward inactive locks kay again,
        // so the reward must be both unlocked and active.
        AchievementController.I.UnlockReward(lockedReward);
        Assert.True(CharacterSelectController.I.CheckIfCharacterUnlocked(Name.kay));
        AchievementController.I.ToggleUnlockedRewardIsActive(lockedReward, false);
        Assert.False(CharacterSelectController.I.CheckIfCharacterUnlocked(Name.kay));
    }

    [Fact]
    public void AResumedRunTakesItsCharactersFromTheAutosaveAndShowsTheWarpShip()
    {
        // Writes the autosave file the resume path reads: a has-data flag, and the starting
        // characters kay for tube 0 and shipAI for tube 1.
        ES3Settings autosave = new ES3Settings(ES3.Location.File) { path = "tmwAutosave.es3" };
        ES3.Save("aut_hasData", true, autosave);
        ES3.Save("aut_startingPlayers", new[] { Name.kay, Name.shipAI }, autosave);
        BuildCharacterSelect(resume: true);

        // Tube 0 arrives already choosing kay, and the character cannot be changed. The shipAI
        // slot's tube is hidden.
        Assert.Equal(CharacterSelectionPanel.State.playerChoosingCharacter, panels[0].currentState);
        Assert.Equal(Name.kay, panels[0].infoPanel.currentCharacter.characterName);
        Assert.False(panels[0].infoPanel.canChangeCharacter);
        Assert.False(panels[1].gameObject.activeSelf); // the bot's tube
        // Cancelling on a resumed tube does not empty it; it stays choosing.
        panels[0].ChangeState(CharacterSelectionPanel.State.noPlayerAssigned, null);
        Assert.Equal(CharacterSelectionPanel.State.playerChoosingCharacter, panels[0].currentState);

        room.ProcessClickForLoadedGame(0); // the keyboard-and-mouse player claims the tube
        Assert.Equal(CharacterSelectionPanel.State.playerConfirmed, panels[0].currentState);
        Assert.Equal(Name.kay, CharacterSelectController.I.characterChoices[0]);

        // On to MissionLoad. For a resumed run the loading screen is expected to show the warp
        // ship and to hide the planet visuals the cinematic sits under.
        room.StartGame();
        EngineLoop.Frames(4 * 60 + 10);
        Assert.Equal("MissionLoad", ActiveScene);
        Planet_Explosion_Slow_Beam cinematic = BuildMissionLoad();
        EngineLoop.Frame();
        LoadingScreen loading = cinematic.GetComponentInParent<LoadingScreen>();
        // warpShipVisuals is a non-public field, so it is read by reflection.
        Assert.True(((GameObject)typeof(LoadingScreen).GetField("warpShipVisuals", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(loading)).activeSelf);
        Assert.False(cinematic.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void BackingOutOfAnEmptyTubeAsksThenLeavesForTheMainMenu()
    {
        BuildCharacterSelect();
        room.MainMenuButtonPressed(); // Cancel from a player with no tube
        Assert.True(room.mainMenuConfirmation.gameObject.activeSelf);

        // Confirming leads out: 90 frames later MainMenu is active, the CharacterSelectController
        // is destroyed, the room has been left and the disconnect canvas stays hidden.
        room.mainMenuConfirmation.OpenMainMenu();
        EngineLoop.Frames(90);

        Assert.Equal("MainMenu", ActiveScene);
        Assert.False(CharacterSelectController.I);
        Assert.False(PhotonNetwork.InRoom);
        Assert.False(NetworkingController.I.disconnectCanvas.gameObject.activeSelf);
    }

    // ---- the intro tutorial and quitting to the main menu ----

    IntroController intro;
    /// <summary>
    /// Set by BuildIntro. The tests read their isLockedForPlayers as the stages advance.
    /// </summary>
    Dispenser toolbox, ammo;

    /// <summary>
    /// The game scene as the intro uses it: the ship with its toolbox and ammo dispensers and the
    /// intro hull breach, the chair, the cameras, and the intro object with its prompts, tips,
    /// letterbox and the enemy prefab in the pool. Start runs on the first frame.
    /// </summary>
    void BuildIntro()
    {
        GameScene();
        // The gameplay camera starts off and inactive. Skipping to the enemy ship is expected to
        // turn it on.
        vars.cam = Child<CameraController>(vars.gameObject, "Cam");
        vars.cam.enabled = false;
        vars.cam.gameObject.SetActive(false);
        vars.introCam = Child<Camera>(vars.gameObject, "IntroCam");
        vars.hud.playerPanels = new[] { Child<PlayerPanel>(new GameObject("PlayerPanels"), "Panel0") };
        Ship ship = PlayerShip();
        ship.gameObject.AddComponent<Hover>();
        ship.gameObject.AddComponent<ShipBotController>().botParent = ship.transform;
        // Two dispensers that differ only in package type, toolbox or bomb, each registered in the
        // ship's matching list.
        toolbox = Station<Dispenser>(0f, ship.transform, d => Set(d, "_packageType", Package.Type.toolbox));
        ammo = Station<Dispenser>(0f, ship.transform, d => Set(d, "_packageType", Package.Type.bomb));
        ship.toolboxDispensers.Add(toolbox);
        ship.ammoDispensers.Add(ammo);
        vars.introHullBreach = Station<HullBreach>(0f, ship.transform);
        vars.toolboxDispenser = toolbox;
        vars.captainsChair = Inactive("CaptainsChair").AddComponent<CaptainsChair>(); // only its lock is read
        vars.playerShip = ship;
        ship.gameObject.SetActive(true);

        // The enemy prefab goes into Photon's DefaultPool cache under its own name. Instantiating
        // that name yields the "(Clone)" objects the tests look for.
        GameObject enemy = Inactive("IntroEnemyShip");
        enemy.AddComponent<PhotonView>();
        ((DefaultPool)PhotonNetwork.PrefabPool).ResourceCache[enemy.name] = enemy;
        // The intro object stays inactive until its prompts, tips, letterbox and fields are set.
        // The final frame runs Start.
        GameObject introObject = Inactive("Intro");
        introObject.AddComponent<PhotonView>();
        introObject.AddComponent<Animator>();
        intro = introObject.AddComponent<IntroController>();
        Child<IntroLetterboxCanvas>(introObject, "Letterbox");
        IntroButtonPrompts prompts = Child<IntroButtonPrompts>(introObject, "Prompts");
        Wire(prompts);
        // The tips panel's Animator is added on a child created inactive; IntroTipsPanel is then
        // added and the child turned on.
        IntroTipsPanel tips = Child<Animator>(introObject, "Tips", false).gameObject.AddComponent<IntroTipsPanel>();
        tips.gameObject.SetActive(true);
        Wire(intro);
        Set(intro, "buttonPrompts", prompts);
        Set(intro, "tipsPanel", tips);
        // No extra players and no bots, so both arrays are empty.
        Set(intro, "player2to4SprintPrompts", new IntroButtonPrompts[0]);
        Set(intro, "botPositions", new Transform[0]);
        Set(intro, "introEnemyPrefab", enemy);
        introObject.SetActive(true);
        EngineLoop.Frame();
    }

    IntroController.Stage Stage { get { return Get<IntroController.Stage>(intro, "currentStage"); } }

    [Fact]
    public void TheIntroStagesAdvanceToTheMapAndFinishingItMarksTheTutorialDone()
    {
        BuildIntro();
        // At start the intro camera is off, the toolbox is locked and the chair is free.
        Assert.False(vars.introCam.gameObject.activeSelf);
        Assert.True(toolbox.isLockedForPlayers);
        Assert.False(vars.captainsChair.isLockedForPlayers);

        intro.EnablePlayerControls(); // the cinematic's end signal
        EngineLoop.Frame();
        Assert.Equal(IntroController.Stage.getToolbox, Stage);
        Assert.False(toolbox.isLockedForPlayers);

        intro.ChangeToCracksStage(); // the intro enemy's death
        EngineLoop.Frame(); // the hull is whole: on to the map
        Assert.Equal(IntroController.Stage.openMap, Stage);
        // Reaching openMap marks the mission complete and unlocks the ammo dispenser.
        Assert.True(game.missionC.missionComplete);
        Assert.False(ammo.isLockedForPlayers);

        // Invoking openMap completes the intro. Destroying the intro object then records the
        // tutorial as done for the session.
        game.missionC.openMap.Invoke();
        Assert.Equal(IntroController.Stage.complete, Stage);
        UnityEngine.Object.Destroy(intro.gameObject);
        EngineLoop.Frame();
        Assert.True(SaveController.I.hasCompletedTutorialThisSession);
    }

    [Fact]
    public void SkippingToTheEnemyShipSpawnsItAndItsFirstHitStartsTheSecondRepair()
    {
        BuildIntro();
        intro.SkipToEnemyShip();
        EngineLoop.Frame();

        // The jump spawns the enemy and turns on the gameplay camera. It locks ammo and leaves the
        // toolbox free.
        Assert.Equal(IntroController.Stage.enemyAppears, Stage);
        Assert.NotNull(GameObject.Find("IntroEnemyShip(Clone)"));
        Assert.True(vars.cam.gameObject.activeSelf);
        Assert.True(ammo.isLockedForPlayers);
        Assert.False(toolbox.isLockedForPlayers);

        // One point of damage to the ammo dispenser counts as the enemy's first hit, and moves the
        // stage to getToolbox2.
        ammo.interactableHealth.TakeDamage(1f, false, false);
        EngineLoop.Frame();
        Assert.Equal(IntroController.Stage.getToolbox2, Stage);
    }

    [Fact]
    public void ThePlayerShipDyingWhileTheEnemyAppearsBringsAFreshEnemy()
    {
        BuildIntro();
        SceneFade();
        intro.SkipToEnemyShip();
        EngineLoop.Frame();
        // Counts the spawned enemies by their clone name.
        int EnemiesSpawned() => System.Array.FindAll(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "IntroEnemyShip(Clone)").Length;
        Assert.Equal(1, EnemiesSpawned());

        // Raising shipStartDeath and stepping twenty one-second frames leaves the stage at
        // enemyAppears, with a second enemy spawned.
        vars.playerShip.health.shipStartDeath.Invoke();
        EngineLoop.Frames(20, 1f);
        Assert.Equal(IntroController.Stage.enemyAppears, Stage);
        Assert.Equal(2, EnemiesSpawned());
    }

    [Fact]
    public void SkippingTheWholeIntroGivesControlBackAndTheIntroCameraGlidesOut()
    {
        BuildIntro();
        // The intro camera gets a letterbox and SkipIntroController and is turned on. The hull HUD
        // is hidden and the main camera is set at a known point.
        GameObject introCam = vars.introCam.gameObject;
        Child<IntroLetterboxCanvas>(introCam, "Letterbox");
        SkipIntroController skip = introCam.AddComponent<SkipIntroController>();
        introCam.SetActive(true); // as the intro mission turns it on
        vars.hud.playerHull.gameObject.SetActive(false);
        Camera.main.transform.position = new Vector3(0, 40, -10);

        skip.SkipIntro(); // the dialogue's end while the intro camera is on
        // Skipping shows the hull HUD at once. Four seconds later the intro camera is off and has
        // ended at the main camera's position.
        Assert.True(vars.hud.playerHull.gameObject.activeSelf);
        EngineLoop.Frames(4 * 60);

        Assert.False(introCam.activeSelf);
        Assert.Equal(new Vector3(0, 40, -10), introCam.transform.position);
    }

    [Fact]
    public void QuittingFromThePauseMenuReturnsToTheMainMenu()
    {
        GameScene();
        SceneFade();
        // Created only so the quit can be checked to destroy it.
        new GameObject("CharacterSelectController").AddComponent<CharacterSelectController>();
        new GameObject("WorldController").AddComponent<WorldController>();
        GameObject pause = Inactive("PauseMenu");
        pause.AddComponent<MenuSelectedButtonReset>();
        vars.pauseCanvas = pause.AddComponent<pauseMenu>();
        Set(vars.pauseCanvas, "mainPauseAnimator", pause.AddComponent<Animator>());
        vars.pauseCanvas.quitPanel = Child<PauseMenuQuitPanel>(pause, "QuitPanel", false);
        Wire(vars.pauseCanvas.quitPanel);
        // Pausing stops time. The quit must set the time scale back to 1.
        GameController.I.TogglePause(true);
        Assert.Equal(0f, Time.timeScale);

        // The pause menu's Quit and then the quit panel's Quit are called in turn, with 90 frames
        // allowed for the scene change.
        vars.pauseCanvas.Quit();
        vars.pauseCanvas.quitPanel.Quit();
        EngineLoop.Frames(90);

        Assert.Equal("MainMenu", ActiveScene);
        Assert.False(GameController.I);
        Assert.False(ScenarioController.I);
        Assert.False(CharacterSelectController.I);
        Assert.Equal(1f, Time.timeScale);
    }
}
