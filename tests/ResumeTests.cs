/*
 * Runs a whole game run through save and resume on scene objects built by hand. Services fills the
 * scenario and save controllers' Inspector fields after Boot. RunScene builds the game scene's
 * controllers, HUD, map and player ship under an inactive root, so their Awake runs only once
 * everything is wired. The first test plays a run in an offline room and saves it, resets the
 * engine loop as a new launch, and drives the main menu's Resume. It then loads the game scene,
 * calls RunScene again and checks each restored value. RunScene reassigns gunItem, slot and
 * savedMod, so checks after the resume compare against the rebuilt objects, not the saved ones.
 */
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Autosave and resume through the game's own code, and the ship name in looked-up texts: a run
/// on a test-built ship is saved by AutosaveController.Save, the main menu offers and starts the
/// resume, and the game scene's start restores the run.
/// </summary>
public class ResumeTests : ShipSceneTest
{
    /// <summary>
    /// The one item in the shop's list. After the resume it is a new instance, so a match shows the
    /// slot's item was looked up in the current shop list.
    /// </summary>
    ShopItem gunItem;
    InteractableSlot slot;
    /// <summary>
    /// The cooldown mod, activated and put in the loot box before the save. It is rebuilt on each
    /// RunScene, so after the resume it is found again by its field name.
    /// </summary>
    Mod savedMod;

    /// <summary>The services' Inspector fields: scenarios and the autosave notice.</summary>
    void Services()
    {
        // Boot has to run first, because the lines below use ScenarioController.I and
        // SaveController.I.
        Boot();
        Scenario standard = ScriptableObject.CreateInstance<Scenario>();
        standard.name = "Standard";
        // "std" is the key the room's "sce" property carries for this scenario; both the resume
        // and the room-switch test check it.
        standard.abbreviationKey = "std";
        ScenarioController.I.defaultScenario = standard;
        ScenarioController.I.customScenario = ScriptableObject.CreateInstance<Scenario>();
        ScenarioController.I.customScenario.name = "Custom";
        ScenarioController.I.customScenario.abbreviationKey = "cus";
        ScenarioController.I.customScenario.isCustomScenario = true;
        // The save controller keeps its own private default-scenario reference, which is filled
        // through reflection.
        Set(SaveController.I, "defaultScenario", standard);
        GameObject notice = new GameObject("AutosaveCanvas");
        // The autosave notice object starts hidden.
        notice.SetActive(false);
        Set(SaveController.I.autosaveController, "autosaveCanvas", notice);
        // A fade object with a CanvasGroup and a SceneController, for the scene changes that the
        // menu's Resume starts.
        new GameObject("SceneFade").AddComponent<CanvasGroup>().gameObject.AddComponent<SceneController>();
    }

    /// <summary>
    /// The game scene's objects the save and the resume touch, in the room already joined: the
    /// game controller with its sub-controllers, the HUD, the map, and the player ship with a gun
    /// slot, an ammo dispenser, crew and loot box. The variables' own Start is left off.
    /// </summary>
    void RunScene()
    {
        // Tagged so Camera.main finds it.
        new GameObject("Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";
        new GameObject("WorldController").AddComponent<WorldController>();
        new GameObject("PlaytestController").AddComponent<PlaytestController>();
        new GameObject("CharacterSelect").AddComponent<CharacterSelectController>().characterModels = new CharacterModelAttribute[0];
        GameObject root = new GameObject("GameController");
        // Kept inactive while its children are added, so no controller's Awake runs until the
        // whole tree exists and the root is switched on.
        root.SetActive(false);
        game = root.AddComponent<GameController>();
        Child<MissionController>(root, "Missions").bossMissions = new Mission[0];
        // Each sub-controller goes on its own child, named after its type.
        foreach (System.Type t in new[] { typeof(PlayerShipController), typeof(DifficultyController), typeof(ProgressionController), typeof(WalletController), typeof(DialogueController), typeof(SeedController), typeof(UpgradeController) })
        {
            new GameObject(t.Name).AddComponent(t).transform.SetParent(root.transform);
        }
        ExperienceController experience = Child<ExperienceController>(root, "Experience");
        // Four players at level 1 with zero XP; the run later overwrites player 0's entry before
        // the save.
        for (int i = 0; i < 4; i++) { experience.playerExperienceStats[i] = new PlayerExperience(i, 1, 0, 0, 0, 0, 0); }
        game.sectorC = Sector(root);
        ShopController shopC = Child<ShopController>(root, "Shop");
        gunItem = ShopScene.NewShopItem("TestGun", InteractableSlot.Type.gun, "Gun", ShopScene.Rarity(Upgrade.Rarity.common, 100, 0, 5));
        shopC.allItems = new[] { gunItem };
        shopC.skillItems = new ShopItem[0];
        ModController modC = Child<ModController>(root, "Mods");
        // Every public Mod field gets a fresh Mod named after the field. The saved loot box lists
        // mods by name, so these names are what the resume matches.
        foreach (FieldInfo f in typeof(ModController).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.FieldType != typeof(Mod)) { continue; }
            Mod m = ScriptableObject.CreateInstance<Mod>();
            m.name = f.Name;
            m.removeFromRandomModList = true;
            f.SetValue(modC, m);
        }
        savedMod = modC.cooldownMod;
        modC.modPackagePrefab = new GameObject("ModPackage");

        // Disabled so the variables' own Start stays off while the test sets their references.
        vars = new GameObject("GameScene").AddComponent<GameSceneVariables>();
        vars.enabled = false;
        vars.cam = Child<CameraController>(vars.gameObject, "Cam");
        vars.proDun = Child<ProDun.ProDunGenerator>(vars.gameObject, "Map");
        Hud();
        vars.hud.crewPanels = new[] { Child<CrewPanel>(vars.hud.gameObject, "Crew0"), Child<CrewPanel>(vars.hud.gameObject, "Crew1") };
        // Each crew panel is wired and then hidden.
        foreach (CrewPanel crewPanel in vars.hud.crewPanels) { Wire(crewPanel); crewPanel.gameObject.SetActive(false); }
        vars.hud.playerPanels = new PlayerPanel[4];
        for (int i = 0; i < 4; i++) { Wire(vars.hud.playerPanels[i] = Child<PlayerPanel>(vars.hud.gameObject, "Player" + i)); }

        // The gun prefab the slot installs, and the ship.
        GameObject gunPrefab = Station<Incinerator>(0f, null, s => s.shopItem = gunItem).gameObject;
        gunPrefab.SetActive(false);
        gunPrefab.name = "Gun";
        gunItem.interactablePrefab = gunPrefab;
        ((DefaultPool)PhotonNetwork.PrefabPool).ResourceCache["Gun"] = gunPrefab;
        ship = PlayerShip();
        ship.packagesParent = new GameObject("Packages").transform;
        ship.packagesParent.SetParent(ship.transform);
        Station<Incinerator>(0f, ship.transform).gameObject.AddComponent<BotTarget>();
        // The dispenser's private package type is set to bomb through reflection, and it gets its
        // own shop item.
        Station<Dispenser>(0f, ship.transform, d => { Set(d, "_packageType", Package.Type.bomb); d.shopItem = ShopScene.NewShopItem("AmmoDispenser", InteractableSlot.Type.interactable, "Ammo"); });
        slot = Child<InteractableSlot>(ship.gameObject, "GunSlot");
        // The slot needs a PhotonView, so its view ID is set by hand here.
        slot.gameObject.AddComponent<PhotonView>().ViewID = 20;
        slot.type = InteractableSlot.Type.gun;
        ShipCrewController crew = ship.gameObject.AddComponent<ShipCrewController>();
        Wire(crew);
        // The Inspector's reference to the pooled prefab: looked up by its model's name, spawned by its own.
        GameObject botPrefab = new GameObject(CrewBotPrefab(CharacterSelectController.CharacterName.kay, 5, 5).name);
        Child<CharacterModel>(botPrefab, "Model").characterName = CharacterSelectController.CharacterName.kay;
        crew.botPrefabs = new[] { botPrefab };
        // Bots spawn under the ship's own transform.
        ship.gameObject.AddComponent<ShipBotController>().botParent = ship.transform;
        ShopScene.LootBoxPrefab(ship.gameObject.AddComponent<LootBoxController>());

        // Switching the root and the ship on runs their Awake and OnEnable; the frame after that
        // runs Start.
        root.SetActive(true);
        ship.gameObject.SetActive(true);
        EngineLoop.Frame();
    }

    /// <summary>
    /// Joins the positions of the generated rooms with semicolons, so two layouts can be compared
    /// as one string.
    /// </summary>
    string Rooms()
    {
        return string.Join(";", vars.proDun.currentDungeonRooms.ConvertAll(r => r.transform.position.ToString()));
    }

    [Fact]
    public void ARunSavedAfterAMissionIsResumedFromTheMainMenuWithItsShipMapAndPlayers()
    {
        // ---- the run: an offline room with its seed, a mission done ----
        Services();
        // The room's "seed" property is the run seed the resume must give back. One frame lets the
        // join's callbacks run.
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("x", new RoomOptions { CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "seed", "12345678" } } });
        EngineLoop.Frame();
        RunScene();
        WorldController.I.currentWorldIndex = 1;
        vars.proDun.BuildDungeon();
        EngineLoop.Frame();
        // Taken right after the map is built, before any later step can draw from the map seed.
        int mapUses = game.seedC.mapSeedUseCount;
        string map = Rooms();
        slot.PutInteractableInSlot(gunItem, InteractableStats.CreateInteractableStatsInstance("Gun", Upgrade.Rarity.rare, false));
        ShipCrewController crew = ship.GetComponent<ShipCrewController>();
        crew.SpawnCrewMember(crew.botPrefabs[0], false, new byte[] { 2, 1, 0 });
        EngineLoop.Frame();
        // Grey damage of 4 on a hull of 30, so the resume must show 26 current hull health.
        ship.health.currentGreyDamage = 4f;
        game.modC.ActivateMod(savedMod);
        game.progressC.currentProgressLevel = 2.5f;
        game.walletC.SetPlayerBalance(0, 300);
        game.experienceC.playerExperienceStats[0] = new PlayerExperience(0, 3, 40, 1, 1, 0, 2);
        // One epic armor upgrade and the saved mod's name go into the loot box; both are checked
        // after the resume.
        ship.GetComponent<LootBoxController>().SpawnOrFillLootBox(new byte[] { (byte)Upgrade.Rarity.epic }, new byte[] { (byte)Upgrade.Type.armor }, new[] { 2.2f }, new[] { savedMod.name }, null);
        EngineLoop.Frame();

        SaveController.I.autosaveController.Save();

        // ---- a new launch: the main menu offers Resume and starts it ----
        EngineLoop.Reset();
        Services();
        GameObject canvas = new GameObject("Canvas");
        // The menu canvas stays inactive until every private field the menu and its create panel
        // use has been set.
        canvas.SetActive(false);
        canvas.AddComponent<MenuSelectedButtonReset>();
        MainMenu menu = canvas.AddComponent<MainMenu>();
        Button resume = Child<Button>(canvas, "Resume");
        Set(menu, "resumeButton", resume);
        CreateGamePanel create = Child<CreateGamePanel>(canvas, "CreateGamePanel");
        create.gameObject.SetActive(false);
        Set(create, "shipNameField", Child<InputField>(create.gameObject, "ShipName"));
        Set(create, "seedField", Child<InputField>(create.gameObject, "Seed"));
        Set(create, "shipSkinDropdown", Child<ShipSkinDropdown>(create.gameObject, "Skin"));
        Set(create, "maxPlayersPanel", Child<Transform>(create.gameObject, "MaxPlayers").gameObject);
        // The create button gets a UISound, and the field takes the Button on that same object.
        Set(create, "createButton", Child<Button>(create.gameObject, "Create").gameObject.AddComponent<UISound>().GetComponent<Button>());
        Set(menu, "createLocalPanel", create);
        canvas.SetActive(true);
        EngineLoop.Frame();
        // Resume is offered because the autosave written above holds data.
        Assert.True(resume.interactable);
        // Another scenario picked in the menu's scenario panel and backed out of: the menu's save holds it.
        SaveController.I.SaveScenario(ScenarioController.I.customScenario);

        menu.Resume();
        // Two hundred frames let the scene change finish.
        EngineLoop.Frames(200);
        Assert.Equal("CharacterSelect", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The room and the current scenario come back as the run's Standard scenario ("std"), even
        // though the menu's save was switched to Custom just before.
        Assert.Equal(("std", "Standard"), (PhotonNetwork.CurrentRoom.CustomProperties["sce"], ScenarioController.I.currentScenario.name));

        // ---- the game scene, as character select loads it; its start as the offline branch runs it ----
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        // Photon's message queue is switched back on before the scene is rebuilt.
        PhotonNetwork.IsMessageQueueRunning = true;
        EngineLoop.Frame();
        RunScene();
        // Ship state is loaded before StartGame.
        game.playerShipC.LoadShipState();
        game.missionC.StartGame();
        EngineLoop.Frame();

        Assert.True(vars.sceneResumedFromSave);
        Assert.Equal("12345678", game.seedC.gameSeed);
        // The same map seed use count and the same room positions show the map was built again
        // from the saved seed.
        Assert.Equal((mapUses, map), (game.seedC.mapSeedUseCount, Rooms()));
        Assert.Equal((30f, 4f), (ship.health.maxHullHealth, ship.health.currentGreyDamage));
        // 30 max hull health minus 4 grey damage.
        Assert.Equal(26f, ship.health.currentHullHealth);
        // The installed item is the rebuilt shop list's item, and its stats keep the rare rarity
        // set before the save.
        Assert.Same(gunItem, slot.interactableInSlot.shopItem);
        Assert.Equal(Upgrade.Rarity.rare, slot.interactableInSlot.interactableUpgrade.interactableStats.rarity);
        Assert.True(savedMod.CheckIfActive());
        Assert.Equal((1, 2.5f), (WorldController.I.currentWorldIndex, game.progressC.currentProgressLevel));
        Assert.Equal(300, game.walletC.GetPlayerBalance(0));
        Assert.Equal((3, 40), (game.experienceC.playerExperienceStats[0].playerLevel, game.experienceC.playerExperienceStats[0].xp));
        // Exactly one bot: the crew member spawned before the save, back with its character and
        // gun points.
        Bot bot = Assert.Single(ship.botController.bots);
        Assert.Equal((CharacterSelectController.CharacterName.kay, 2), (bot.model.characterName, bot.GetComponent<BotExperience>().gunPoints));
        LootBox box = Assert.Single(ship.packagesParent.GetComponentsInChildren<LootBox>());
        Assert.Equal(Upgrade.Type.armor, Assert.Single(box.upgradesToSpawn).type);
        Assert.Equal(savedMod.name, Assert.Single(box.shipModsToSpawn).name);
    }

    [Fact]
    public void ARoomJoinedAfterLeavingAnotherTakesItsOwnScenario()
    {
        Services();
        Scenario other = ScriptableObject.CreateInstance<Scenario>();
        other.abbreviationKey = "oth";
        // "oth" is only on the scenario list, so the first room's "sce" property selects it.
        ScenarioController.I.scenarios.Add(other);
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("first", new RoomOptions { CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "sce", "oth" } } });
        EngineLoop.Frame();
        Assert.Same(other, ScenarioController.I.currentScenario);

        // Leaving, then one frame, lets the room-left callbacks run before the next room is
        // created.
        PhotonNetwork.LeaveRoom();
        EngineLoop.Frame();
        // "std" is the default scenario's key from Services, so the second room must drop the
        // first room's scenario.
        PhotonNetwork.CreateRoom("second", new RoomOptions { CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "sce", "std" } } });
        EngineLoop.Frame();
        Assert.Same(ScenarioController.I.defaultScenario, ScenarioController.I.currentScenario);
    }

    [Fact]
    public void TheShipNameOnTheHudReplacesTheShipMarkInLookedUpTextsOnlyInTheGameScene()
    {
        Services();
        // The ship name is saved into the settings before any game scene exists.
        SettingsPersistentData settings = SaveController.I.LoadSettings();
        settings.shipName = "Kestrel";
        SaveController.I.SaveSettings(settings);
        // A row as the data would hold it, added through the generated factory.
        BG_LocalizedText row = BG_LocalizedText.NewEntity();
        // The key is new, so the lookup below returns exactly this row's English text.
        row.name = "test_ship_welcome";
        row.English = "Welcome aboard the {SHIP}!";
        // Without a game scene, the {SHIP} mark is left as it is.
        Assert.Equal("Welcome aboard the {SHIP}!", LocalizationController.I.GetLocalizedValue("test_ship_welcome"));

        new GameObject("GameController").AddComponent<GameController>();
        GameObject hud = new GameObject("HUD");
        hud.SetActive(false);
        // The game scene variables are disabled so their Start stays off; only the HUD reference
        // is given.
        GameSceneVariables scene = new GameObject("GameScene").AddComponent<GameSceneVariables>();
        scene.enabled = false;
        scene.hud = hud.AddComponent<HUDController>();
        Wire(hud.GetComponent<HUDController>());
        // Turning the HUD on and running one frame runs its start.
        hud.SetActive(true);
        EngineLoop.Frame();

        // "Kestrel" comes back upper-cased as "KESTREL" in place of {SHIP}.
        Assert.Equal("Welcome aboard the KESTREL!", LocalizationController.I.GetLocalizedValue("test_ship_welcome"));
    }
}
