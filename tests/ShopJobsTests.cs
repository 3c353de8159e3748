/*
 * Builds a small offline game scene for tests and checks the shop, upgrade, mod and loot jobs
 * against it. ShopScene.Build starts the services and joins an offline Photon room with a fixed
 * seed. It then assembles an inactive GameController with its child controllers, prefabs and
 * reflection-filled fields, and activates the root and the ship before running one frame so their
 * startup code sees the prepared state. A test can pass a callback that changes settings before
 * that activation. Package prefabs are registered by name in the DefaultPool resource cache, and
 * tests inspect the packages that end up under the ship's packagesParent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static GameTest;

/// <summary>
/// The fewest game-scene objects the shop, upgrade, mod and loot jobs use: the game controller
/// with its sub-controllers, the scene variables, the player ship with its loot box controller,
/// and the package prefabs registered in the prefab pool as NetworkingPrefabPool would.
/// </summary>
internal class ShopScene
{
    public GameController game;
    public GameSceneVariables vars;
    public Ship ship;
    public LootBoxController lootC;
    public ShopItem gun;
    public Mod mod;

    /// <summary>Gives the named UI fields the objects the prefab holds (child objects of the field's type).</summary>
    internal static void Ui(Component c, params string[] fields)
    {
        foreach (string name in fields)
        {
            FieldInfo f = null;
            // DeclaredOnly restricts each lookup to one type, so the loop climbs the base types
            // until one declares the field; this also finds private fields declared on a base
            // class.
            for (Type t = c.GetType(); f == null; t = t.BaseType) { f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly); }
            // TMP_Text is abstract and cannot be added as a component, so its concrete UI subclass
            // TextMeshProUGUI is added instead.
            Type type = f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType;
            GameObject child = new GameObject(name);
            child.transform.SetParent(c.transform);
            // A GameObject field receives the child itself; any other field type receives a new
            // component of that type added to the child.
            f.SetValue(c, type == typeof(GameObject) ? (object)child : child.AddComponent(type));
        }
    }

    /// <summary>Fills the UnityEvent fields a scene would hold, empty.</summary>
    internal static void Events(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Only null UnityEvent fields are replaced, so an event that already exists keeps its
            // listeners.
            if (f.FieldType == typeof(UnityEvent) && f.GetValue(c) == null) { f.SetValue(c, new UnityEvent()); }
        }
    }

    /// <summary>An inactive prefab with a view, the given components, registered by name in the pool.</summary>
    /// <summary>The crate prefab with its explosion, given to the ship's loot box controller.</summary>
    internal static void LootBoxPrefab(LootBoxController lootC)
    {
        // The crate prefab is registered under "LootBox" with the lootBox package type, like the
        // other packages.
        GameObject lootBox = Prefab("LootBox", Package.Type.lootBox, typeof(LootBox), typeof(LootBoxInstantiation), typeof(FloorCheck));
        lootCrateExplosion explosion = Child<lootCrateExplosion>(lootBox, "Explosion");
        // The explosion child starts inactive and has no pieces, so it has nothing to scatter
        // unless a test activates it.
        explosion.gameObject.SetActive(false);
        explosion.lootBox = lootBox.GetComponent<LootBox>();
        explosion.boxCollider = lootBox.AddComponent<BoxCollider>();
        explosion.pieces = new GameObject[0];
        // The LootBox finds its explosion through this field, and the controller gets the prefab
        // through lootBoxPrefab.
        Set(lootBox.GetComponent<LootBox>(), "explosion", explosion);
        Set(lootC, "lootBoxPrefab", lootBox);
    }

    /// <summary>
    /// Created inactive, so the components' Awake waits until the pool instantiates a copy. The
    /// PhotonView is added before the listed components.
    /// </summary>
    internal static GameObject Prefab(string name, Package.Type packageType, params Type[] components)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        prefab.AddComponent<PhotonView>();
        foreach (Type type in components) { prefab.AddComponent(type); }
        Package package = prefab.GetComponent<Package>();
        // Only a component deriving from Package gets its package type; prefabs without one are
        // registered unchanged.
        if (package) { Set(package, "_packageType", packageType); }
        ((DefaultPool)PhotonNetwork.PrefabPool).ResourceCache[name] = prefab;
        // The prefab is returned after it is stored under its name, so network instantiation by
        // that name resolves to it.
        return prefab;
    }

    internal static ShopItem NewShopItem(string name, InteractableSlot.Type type, string prefabName, params ShopItemRarity[] rarities)
    {
        // Both the model and the interactable prefab are inactive GameObjects. The interactable
        // carries an InteractableUpgrade with canUpgradeDamage set, and the rarity table is
        // written into the private field.
        ShopItem item = ScriptableObject.CreateInstance<ShopItem>();
        item.name = name;
        item.type = type;
        item.model = new GameObject(name + "Model");
        item.model.SetActive(false);
        item.interactablePrefab = new GameObject(prefabName);
        item.interactablePrefab.SetActive(false);
        item.interactablePrefab.AddComponent<InteractableUpgrade>().canUpgradeDamage = true;
        Set(item, "availabilityByRarity", rarities);
        return item;
    }

    internal static ShopItemRarity Rarity(Upgrade.Rarity rarity, int price, float fromWorld, float toWorld)
    {
        // worldIndexAvailability holds the first world in x and the last in y; for example
        // Rarity(common, 100, 0, 5) offers the item at price 100 in worlds 0 to 5.
        return new ShopItemRarity { rarity = rarity, price = price, worldIndexAvailability = new Vector2(fromWorld, toWorld) };
    }

    /// <summary>Boots the services, joins an offline room and builds the game scene's objects.</summary>
    internal static ShopScene Build(Action<ShopScene> beforeStart = null)
    {
        ShopScene s = new ShopScene();
        Services.Create();
        // One frame lets the services finish starting before offline mode and the room are set up.
        EngineLoop.Frame();
        PhotonNetwork.OfflineMode = true;
        // A fixed seed, as CreateGamePanel writes it, so the seeded draws are the same every run.
        PhotonNetwork.CreateRoom("x", new RoomOptions { CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "seed", "12345678" } } });
        // A second frame lets the offline room join take effect before controllers that read the
        // room's seed are built.
        EngineLoop.Frame();
        new GameObject("WorldController").AddComponent<WorldController>();
        new GameObject("PlaytestController").AddComponent<PlaytestController>();

        GameObject root = new GameObject("GameController");
        // The root stays inactive until its children and fields are filled, so no controller's
        // Awake sees a half-built scene.
        root.SetActive(false);
        s.game = root.AddComponent<GameController>();
        Events(s.game);
        MissionController missionC = Child<MissionController>(root);
        Events(missionC);
        // An empty boss mission list avoids a null array for code that reads it.
        missionC.bossMissions = new Mission[0];
        Child<SeedController>(root);
        Child<DifficultyController>(root);
        Child<WalletController>(root);
        Child<PlayerShipController>(root);

        // The default shop stock is a single common gun at price 100 for worlds 0 to 5; its
        // interactable prefab is named "Gun".
        s.gun = NewShopItem("TestGun", InteractableSlot.Type.gun, "Gun", Rarity(Upgrade.Rarity.common, 100, 0, 5));
        ShopController shopC = Child<ShopController>(root);
        shopC.allItems = new[] { s.gun };
        shopC.skillItems = new ShopItem[0];
        GameObject shopPackage = Prefab("ShopItemPackage", Package.Type.shopItem, typeof(ShopItemPackage), typeof(ShopItemPackageInstantiation), typeof(FloorCheck), typeof(PackageFlyToDestination));
        Ui(shopPackage.GetComponent<ShopItemPackage>(), "titleBackground", "titleText", "healthText", "capacityText", "cooldownText", "damageText", "armorPanel", "armorText", "infoPanelBackground", "damagePanel", "cooldownPanel", "infoPanel", "modelParent", "previewModelsParent");
        // One package prefab serves all five rarities, so a package of any rarity lands under the
        // same registered name.
        shopC.shopItemPackageCommon = shopC.shopItemPackageUncommon = shopC.shopItemPackageRare = shopC.shopItemPackageEpic = shopC.shopItemPackageLegendary = shopPackage;

        UpgradeController upgradeC = Child<UpgradeController>(root);
        GameObject upgradePackage = Prefab("UpgradePackage", Package.Type.upgrade, typeof(UpgradePackage), typeof(UpgradePackageInstantiation), typeof(FloorCheck), typeof(PackageFlyToDestination));
        Ui(upgradePackage.GetComponent<UpgradePackage>(), "icon", "infoIcon", "infoPanelBackground", "infoText", "infoPanel", "infoPanelAnim");
        // As with the shop, one upgrade package prefab stands in for every rarity.
        upgradeC.commonUpgradePrefab = upgradeC.uncommonUpgradePrefab = upgradeC.rareUpgradePrefab = upgradeC.epicUpgradePrefab = upgradeC.legendaryUpgradePrefab = upgradePackage;

        ModController modC = Child<ModController>(root);
        Events(modC);
        s.mod = ScriptableObject.CreateInstance<Mod>();
        s.mod.name = "TestMod";
        Mod translator = ScriptableObject.CreateInstance<Mod>();
        translator.name = "TranslatorMod";
        translator.canHaveMultiple = translator.removeFromRandomModList = true;
        foreach (FieldInfo f in typeof(ModController).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Every public Mod field is filled. translatorMod gets the stackable translator,
            // cooldownMod gets s.mod, and every other field gets a mod marked
            // removeFromRandomModList. Among these, s.mod is the only one not given that mark
            // here.
            if (f.FieldType == typeof(Mod)) { f.SetValue(modC, f.Name == "translatorMod" ? translator : f.Name == "cooldownMod" ? s.mod : UnlistedMod(f.Name)); }
        }
        modC.modPackagePrefab = Prefab("ModPackage", Package.Type.mod, typeof(ModPackage), typeof(ModPackageInstantiation), typeof(FloorCheck), typeof(PackageFlyToDestination));

        GameObject scene = new GameObject("GameScene");
        s.vars = scene.AddComponent<GameSceneVariables>();
        // Disabled, so Unity runs neither its Start nor its Update while the tests call the
        // controllers directly.
        s.vars.enabled = false;
        s.vars.upgradeLandingPointParent = new GameObject("LandingPoints").transform;
        // Three empty landing points give upgrade packages places to land.
        for (int i = 0; i < 3; i++) { new GameObject("LandingPoint" + i).transform.SetParent(s.vars.upgradeLandingPointParent); }
        s.vars.interactableSlots = new InteractableSlot[0];
        GameObject hud = new GameObject("HUD");
        // The HUD stays inactive and has no player panels, so only its ship-name text field is
        // supplied.
        hud.SetActive(false);
        s.vars.hud = hud.AddComponent<HUDController>();
        Ui(s.vars.hud, "playerShipNameText");
        s.vars.hud.playerPanels = new PlayerPanel[0];

        GameObject shipObject = new GameObject("PlayerShip");
        // The ship stays inactive until after the root, so its loot box controller starts once the
        // game controllers exist.
        shipObject.SetActive(false);
        s.ship = shipObject.AddComponent<Ship>();
        s.ship.packagesParent = new GameObject("Packages").transform;
        s.ship.packagesParent.SetParent(shipObject.transform);
        s.lootC = shipObject.AddComponent<LootBoxController>();
        LootBoxPrefab(s.lootC);
        s.vars.playerShip = s.ship;

        // The callback runs while everything is still inactive, so its changes are in place before
        // any controller starts.
        if (beforeStart != null) { beforeStart(s); }
        root.SetActive(true);
        shipObject.SetActive(true);
        // This frame lets the newly active components run Start before Build returns the scene.
        EngineLoop.Frame();
        return s;
    }

    static Mod UnlistedMod(string name)
    {
        Mod m = ScriptableObject.CreateInstance<Mod>();
        m.name = name;
        // Marked removeFromRandomModList so it never competes with s.mod in random draws.
        m.removeFromRandomModList = true;
        return m;
    }

    internal T[] Packages<T>() where T : Component
    {
        // Without includeInactive, only packages that are active in the hierarchy are returned.
        return ship.packagesParent.GetComponentsInChildren<T>();
    }
}

public class ShopJobsTests : GameTest
{
    static MissionUpgradeRewards Rolls(Mission.Type type, int commonRolls, float commonProbability)
    {
        // Only common upgrades are rolled; every other rarity gets zero rolls.
        return new MissionUpgradeRewards { missionType = type, commonUpgNumberOfRolls = commonRolls, commonUpgProbabilityPerRoll = commonProbability,
            uncommonUpgNumberOfRolls = 0, rareUpgNumberOfRolls = 0, epicUpgNumberOfRolls = 0, legendaryUpgNumberOfRolls = 0 };
    }

    static void RewardTables(ShopScene s)
    {
        UpgradeController upgradeC = s.game.GetComponentInChildren<UpgradeController>(true);
        // World 0 gives one certain common roll for combat. World 1 gives three certain rolls for
        // combat and two rolls at probability zero for a boss.
        upgradeC.worldUpgradeRewards = new[] {
            new WorldIndexUpgradeRewards { worldIndex = 0, missionRewards = new[] { Rolls(Mission.Type.combat, 1, 1f) } },
            new WorldIndexUpgradeRewards { worldIndex = 1, missionRewards = new[] { Rolls(Mission.Type.combat, 3, 1f), Rolls(Mission.Type.boss, 2, 0f) } } };
        // The single common row weights only damage, so every rolled common upgrade is a damage
        // upgrade.
        upgradeC.upgradeTypeSpawnProbabilities = new[] { new UpgradeTypeProbabilityByRarity { rarity = Upgrade.Rarity.common, health = 0, damage = 1, capacity = 0, cooldown = 0, armor = 0, ship = 0 } };
        Scenario scenario = ScriptableObject.CreateInstance<Scenario>();
        // The default scenario grants a hull upgrade after each boss, which the reward test
        // expects as its last upgrade.
        scenario.hullUpgradeRewardsAfterBoss = true;
        ScenarioController.I.defaultScenario = scenario;
    }

    [Fact]
    public void MissionRewardsFillTheLootBoxByWorldAndMissionTypeWithAHullUpgradeAfterABoss()
    {
        ShopScene s = ShopScene.Build(RewardTables);
        // The table has rows only for worlds 0 and 1. The assertions below expect three damage
        // upgrades, which matches world 1's combat entry being used for index 7.
        WorldController.I.currentWorldIndex = 7;
        s.game.seedC.currentRewardsRandom = new System.Random(5); // as the map's mission trigger hands on

        s.game.upgradeC.CalculateUpgradeRewards(Mission.Type.combat);
        s.game.upgradeC.CalculateUpgradeRewards(Mission.Type.boss);

        LootBox box = Assert.Single(s.Packages<LootBox>());
        // Combat gives three damage upgrades. The boss entry rolls nothing at probability 0 but
        // adds one ship upgrade, and both calls fill the same single box.
        Assert.Equal(new[] { Upgrade.Type.damage, Upgrade.Type.damage, Upgrade.Type.damage, Upgrade.Type.ship }, box.upgradesToSpawn.ConvertAll(u => u.type));
        // The hull upgrade is expected to be legendary with an effect multiplier of 25.
        Assert.Equal((Upgrade.Rarity.legendary, 25f), (box.upgradesToSpawn[3].rarity, box.upgradesToSpawn[3].effectMultiplier));
        Assert.Equal(1.1f, box.upgradesToSpawn[0].effectMultiplier);
    }

    [Fact]
    public void UpgradeStatsAddTheSeededVarianceAndRoundByType()
    {
        ShopScene s = ShopScene.Build();
        BG_Upgrades damage = BG_Upgrades.GetEntity("damage"), health = BG_Upgrades.GetEntity("health");
        // Variance is set on the shared data entities, so the finally block resets it to keep
        // other tests unaffected.
        damage.rareVariance = 0.2f;
        health.rareVariance = 0.4f;
        try
        {
            s.game.seedC.currentRewardsRandom = new System.Random(7);
            // A second generator with the same seed yields the same draws in the same order as the
            // controller's generator.
            System.Random same = new System.Random(7);

            // Damage adds a variance draw in [-0.20, 0.20) to the rare base of 1.3 and keeps two
            // decimals. For example, a draw of 7 gives 1.37.
            Assert.Equal(Mathf.Round((1.3f + same.Next(-20, 20) / 100f) * 100f) / 100f, s.game.upgradeC.CalculateUpgradeStat(Upgrade.Type.damage, Upgrade.Rarity.rare));
            // Health draws from [-0.40, 0.40) around 3 and is rounded to a whole number, so 3.3
            // becomes 3.
            Assert.Equal(Mathf.Round(3f + same.Next(-40, 40) / 100f), s.game.upgradeC.CalculateUpgradeStat(Upgrade.Type.health, Upgrade.Rarity.rare));
        }
        finally
        {
            damage.rareVariance = 0;
            health.rareVariance = 0;
        }
    }

    [Fact]
    public void ABossModRewardGoesInTheBoxAndActivatedModsAreRestoredFromTheSave()
    {
        ShopScene s = ShopScene.Build();

        s.game.modC.CalculateModReward();
        // The boss mod reward is expected to place the one drawable mod and the translator into a
        // single loot box.
        Assert.Equal(new[] { "TestMod", "TranslatorMod" }, Assert.Single(s.Packages<LootBox>()).shipModsToSpawn.ConvertAll(m => m.name));

        s.game.modC.ActivateMod(s.mod);
        // Activating s.mod twice still counts once, while the translator has canHaveMultiple set
        // and counts twice.
        s.game.modC.ActivateMod(s.mod);
        s.game.modC.ActivateMod(s.game.modC.translatorMod);
        s.game.modC.ActivateMod(s.game.modC.translatorMod);
        Assert.Equal(1, s.game.modC.GetCountOfMod(s.mod));
        Assert.Equal(2, s.game.modC.GetCountOfMod(s.game.modC.translatorMod));

        s.game.modC.activeMods.Clear();
        // The mods are restored by name from the saved list into the emptied active list.
        s.game.modC.LoadSavedMods(new List<string> { "TestMod", "TranslatorMod" });
        Assert.True(s.mod.CheckIfActive());
        // With s.mod active and every other mod marked removeFromRandomModList, no mod is left to
        // draw.
        Assert.Null(s.game.modC.GetRandomMod());
    }

    [Fact]
    public void WithEveryModActiveTheBossRewardIsTheTranslatorAndAnUnknownSavedModIsSkipped()
    {
        ShopScene s = ShopScene.Build();
        s.game.modC.ActivateMod(s.mod);
        // With s.mod already active, the reward is expected to hold only the translator.
        s.game.modC.CalculateModReward();
        Assert.Equal(new[] { "TranslatorMod" }, Assert.Single(s.Packages<LootBox>()).shipModsToSpawn.ConvertAll(m => m.name));

        s.game.modC.activeMods.Clear();
        // The unknown name "RenamedMod" is expected to be skipped while TestMod is still restored
        // after it.
        s.game.modC.LoadSavedMods(new List<string> { "RenamedMod", "TestMod" });
        Assert.True(s.mod.CheckIfActive());
    }

    [Fact]
    public void AnEmptyShopItemEntryLeavesTheOthersInTheNetworkPool()
    {
        // A null entry placed before the gun must not stop the gun's "Gun" prefab from being
        // registered in the network pool.
        ShopScene s = ShopScene.Build(x => x.game.GetComponentInChildren<ShopController>(true).allItems = new ShopItem[] { null, x.gun });
        Assert.True(((DefaultPool)PhotonNetwork.PrefabPool).ResourceCache.ContainsKey("Gun"));
    }

    [Fact]
    public void ShopStockIsDrawnFromTheSeedAndASlotTakesAnItemOfItsTypeForTheWorld()
    {
        // LateGun is epic at price 400 and is offered only in worlds 3 to 5.
        ShopItem late = ShopScene.NewShopItem("LateGun", InteractableSlot.Type.gun, "Gun", ShopScene.Rarity(Upgrade.Rarity.epic, 400, 3, 5));
        ShopItem never = ShopScene.NewShopItem("NeverGun", InteractableSlot.Type.gun, "Gun", ShopScene.Rarity(Upgrade.Rarity.common, 100, 0, 5));
        // A probability of inclusion of zero keeps NeverGun out of the seeded stock, which leaves
        // the gun and LateGun.
        never.probabilityOfInclusion = 0;
        ShopScene s = ShopScene.Build(x => x.game.GetComponentInChildren<ShopController>(true).allItems = new[] { x.gun, late, never });

        Assert.Equal(2, s.game.shopC.allItemsInStock.Count);
        Assert.DoesNotContain(never, s.game.shopC.allItemsInStock);

        GameObject slotObject = new GameObject("ShopSlot");
        // The slot stays inactive so its own startup code does not choose an item before the test
        // calls GetStartingItem.
        slotObject.SetActive(false);
        slotObject.transform.SetParent(new GameObject("Shop").transform);
        ShopSlot slot = slotObject.AddComponent<ShopSlot>();
        slot.type = InteractableSlot.Type.gun;
        WorldController.I.currentWorldIndex = 4;
        // In world 4 both guns are available. The seeded draw is expected to pick LateGun at its
        // epic price of 400; any other pick yields 0 and fails.
        Assert.Equal(400, slot.GetStartingItem() == late ? late.GetPriceByRarity(late.GetRarityByWorldIndex(4)) : 0);
        slot.type = InteractableSlot.Type.interactable;
        // No item in stock has the interactable type, so the slot gets no starting item.
        Assert.Null(slot.GetStartingItem());
    }
}
