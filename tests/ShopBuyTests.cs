/*
 * Exercises the shop's counters and the ship's upgrade and mod installs by building scenes from
 * hand-made game objects and driving them with the same state changes and trigger calls the game
 * makes. Shop and Slot or Counter build a shop fixture with configured counters, Player funds a
 * sleeping player, and each test advances EngineLoop frames before checking wallets, carried
 * packages and counter state. UpgradeScene, Holders and Chair instead build the player ship with
 * stations, and Carried and Stay hand a package to a player and hold them in a station's trigger.
 * Each test builds its own scene, so no state passes between tests.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Shop counters (slots, reroller, exchange), installing upgrades and the hull upgrade, and a mod's
/// trigger, each run from the call the game makes, on the shop fixture's scene.
/// </summary>
public class ShopBuyTests : ShipSceneTest
{
    /// <summary>
    /// The scene Shop builds; the assertions read its wallet, shop and package state through it.
    /// </summary>
    ShopScene s;
    /// <summary>
    /// Parent of every counter Counter makes, so they share one root in the scene.
    /// </summary>
    Transform shop;

    /// <summary>
    /// Builds the shop scene, the fixture's gun always first in the shop's stock and any extra
    /// items after it, then sets the two spending achievements' thresholds.
    /// </summary>
    void Shop(params ShopItem[] extraItems)
    {
        s = ShopScene.Build(x =>
        {
            List<ShopItem> items = new List<ShopItem> { x.gun };
            items.AddRange(extraItems);
            // The true flag finds the ShopController even when its object is inactive.
            x.game.GetComponentInChildren<ShopController>(true).allItems = items.ToArray();
        });
        shop = new GameObject("Shop").transform;
        // The spending achievements' thresholds, from their names.
        Get<Achievement>(AchievementController.I.list, "spendOver1000InARun").valueRequiredForCompletion = 1000;
        Get<Achievement>(AchievementController.I.list, "spendOver10000").valueRequiredForCompletion = 10000;
    }

    /// <summary>A shop counter as its prefab holds it: a view, its UI wired, users left where they stand.</summary>
    T Counter<T>(Action<T> before = null) where T : Interactable
    {
        // Created inactive, so every component below is added and configured before Unity runs any
        // Awake or OnEnable on the counter.
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(shop);
        go.AddComponent<PhotonView>();
        T counter = go.AddComponent<T>();
        // The caller's setup runs before the wiring loop and activation, so fields it sets are in
        // place when the counter first starts.
        before?.Invoke(counter);
        foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>()) { Wire(c); }
        // Cleared after the wiring loop, so the counter has no entry or exit point when it becomes
        // active.
        counter.characterEntryPosition = counter.characterExitPosition = null;
        go.SetActive(true);
        return counter;
    }

    ShopSlot Slot(InteractableSlot.Type type)
    {
        // A purchasable slot of the given type, carrying the upgrade, boost, package prefab,
        // effects and price UI the slot needs when it starts.
        return Counter<ShopSlot>(slot =>
        {
            slot.type = type;
            // Keeps the upgrade component from reading its stats from the database.
            slot.gameObject.AddComponent<InteractableUpgrade>().pullStatsFromDatabase = false;
            slot.gameObject.AddComponent<InteractableBoost>();
            // The package prefab comes from the Photon default pool's resource cache, the cache
            // PhotonNetwork.Instantiate also draws from.
            Set(slot, "packagePrefab", ((DefaultPool)PhotonNetwork.PrefabPool).ResourceCache["ShopItemPackage"]);
            // Five effect objects, each a child of the slot, stored in the slot's rarityParticleFX
            // field.
            GameObject[] rarityFx = new GameObject[5];
            for (int i = 0; i < 5; i++) { rarityFx[i] = new GameObject("Rarity" + i); rarityFx[i].transform.SetParent(slot.transform); }
            Set(slot, "rarityParticleFX", rarityFx);
            slot.dispenserContentsIndicator = new GameObject("Contents");
            slot.dispenserContentsIndicator.transform.SetParent(slot.transform);
            slot.dispenserContentsIndicator.AddComponent<GrowObject>();
            // The price text gets an Animator, so the slot's price display has one to drive.
            Text price = Child<Text>(slot.gameObject, "Price");
            price.gameObject.AddComponent<Animator>();
            Set(slot, "itemPriceText", price);
        });
    }

    /// <summary>
    /// A sleeping player with the given wallet balance; the Shop call must come first, since the
    /// balance is set through its scene.
    /// </summary>
    PlayerController Player(int id, int balance)
    {
        PlayerController player = SleepingPlayer(id);
        s.game.walletC.SetPlayerBalance(id, balance);
        return player;
    }

    // ---- buying and returning ----

    [Fact]
    public void BuyingDebitsTheWalletAndHandsTheItemsPackageToTheBuyer()
    {
        Shop();
        ShopSlot slot = Slot(InteractableSlot.Type.gun);
        // One frame lets the slot stock itself; the assertion shows it took the gun.
        EngineLoop.Frame();
        Assert.Same(s.gun, slot.currentItem);
        PlayerController player = Player(0, 150);

        slot.ChangeInteractableState(player, Interactable.State.inUse);
        // Two frames let the purchase finish; with 150 in the wallet and a balance of 50
        // afterwards, the gun costs 100.
        EngineLoop.Frames(2);

        Assert.Equal(50, s.game.walletC.GetPlayerBalance(0));
        ShopItemPackage package = Assert.IsType<ShopItemPackage>(player.packageBeingCarried);
        Assert.Same(s.gun, package.shopItem);
        Assert.Null(slot.currentItem);
        // After the sale the slot is empty and back to idle, so the next user gets a fresh
        // interaction.
        Assert.Equal(Interactable.State.idle, slot.state);
        // The first purchase completes its achievement, and the start's pop-up shows it.
        Achievement firstPurchase = Get<Achievement>(AchievementController.I.list, "completeAPurchase");
        Assert.Equal(1, firstPurchase.currentValue);
        Assert.True(AchievementController.I.popUpPanel.gameObject.activeSelf);
        Assert.Same(firstPurchase, Get<Achievement>(Get<AchievementCard>(AchievementController.I.popUpPanel, "achievementCard"), "currentAchievement"));
    }

    [Fact]
    public void ABuyerShortOfThePriceIsRefusedAndAReturnRefundsThePriceAndRefillsTheSlot()
    {
        Shop();
        ShopSlot slot = Slot(InteractableSlot.Type.gun);
        EngineLoop.Frame();
        // Balances of 99 and 100 sit either side of the gun's price of 100, so the first is
        // refused and the second is just enough.
        PlayerController poor = Player(1, 99), buyer = Player(0, 100);

        slot.ChangeInteractableState(poor, Interactable.State.inUse);
        EngineLoop.Frames(2);
        Assert.Equal(99, s.game.walletC.GetPlayerBalance(1));
        Assert.Null(poor.packageBeingCarried);
        Assert.Same(s.gun, slot.currentItem);

        slot.ChangeInteractableState(buyer, Interactable.State.inUse);
        EngineLoop.Frames(2);
        // Paying exactly the price leaves 0, and the run counts one item and 100 spent.
        Assert.Equal((0, 1, 100), (s.game.walletC.GetPlayerBalance(0), s.game.shopC.itemsPurchasedThisRun, s.game.shopC.amountSpentThisRun));

        // Carried back into the empty slot: refunded, the item back on offer, the run's spend undone.
        slot.ChangeInteractableState(buyer, Interactable.State.inUse);
        EngineLoop.Frames(2);
        // The refund reverses each of the three numbers to its value before the purchase.
        Assert.Equal((100, 0, 0), (s.game.walletC.GetPlayerBalance(0), s.game.shopC.itemsPurchasedThisRun, s.game.shopC.amountSpentThisRun));
        Assert.Null(buyer.packageBeingCarried);
        Assert.Same(s.gun, slot.currentItem);
        // The returned package is gone from the scene, not just dropped by the player.
        Assert.Empty(s.Packages<ShopItemPackage>());
    }

    // ---- the reroller ----

    static ShopItem Item(string name) { return ShopScene.NewShopItem(name, InteractableSlot.Type.interactable, "Shield", ShopScene.Rarity(Upgrade.Rarity.common, 50, 0, 5)); }

    [Fact]
    public void HoldingTheRerollerChargesItsPriceOnceAndRestocksTheSlotsWithoutRepeats()
    {
        // Stock of two guns and three interactables, A, B and C, besides the fixture's gun.
        Shop(ShopScene.NewShopItem("OtherGun", InteractableSlot.Type.gun, "Gun", ShopScene.Rarity(Upgrade.Rarity.common, 100, 0, 5)), Item("A"), Item("B"), Item("C"));
        // Items that leave the stock once shown.
        foreach (ShopItem item in s.game.shopC.allItems) { item.canAppearMultipleTimes = false; }
        // One gun slot and two interactable slots, the three the reroller restocks.
        ShopSlot gunSlot = Slot(InteractableSlot.Type.gun), int1 = Slot(InteractableSlot.Type.interactable), int2 = Slot(InteractableSlot.Type.interactable);
        // The reroller's three slot fields are set in the setup callback, so they are in place
        // before it starts.
        ShopReroller reroller = Counter<ShopReroller>(r => { Set(r, "gunSlot", gunSlot); Set(r, "intSlot1", int1); Set(r, "intSlot2", int2); });
        EngineLoop.Frame();
        ShopItem[] before = { gunSlot.currentItem, int1.currentItem, int2.currentItem };
        PlayerController player = Player(0, 250);
        // The reroller reads the player's input, so the player needs an input controller pointing
        // back at them.
        PlayerInputController input = player.input = player.gameObject.AddComponent<PlayerInputController>();
        input.player = player;
        // Interact is held down for the whole run of frames, as a player keeping the button
        // pressed would.
        input.interactHold = true;

        reroller.ChangeInteractableState(player, Interactable.State.inUse);
        // A hundred frames give the hold time to complete.
        EngineLoop.Frames(100);

        // 250 down to 150: the reroll costs 100, taken once.
        Assert.Equal(150, s.game.walletC.GetPlayerBalance(0));
        Assert.Equal(Interactable.State.idle, reroller.state);
        // Only the unshown gun and interactable were left in stock: the gun slot takes the other
        // gun, one interactable slot the last interactable, and the other keeps what it had.
        Assert.NotSame(before[0], gunSlot.currentItem);
        Assert.NotSame(int1.currentItem, int2.currentItem);
        Assert.Contains("C", new[] { int1.currentItem.name, int2.currentItem.name });

        // Once per shop, whatever the wallet holds.
        Assert.False(reroller.PlayerCanInteract(player));
        reroller.ChangeInteractableState(player, Interactable.State.inUse);
        EngineLoop.Frames(100);
        // The second attempt leaves the balance at 150 even though the wallet still covers the
        // price.
        Assert.Equal(150, s.game.walletC.GetPlayerBalance(0));
    }

    [Fact]
    public void TheRerollerRefusesAPlayerWhoCannotPayOrCarriesSomething()
    {
        Shop();
        // A reroller with no slots set is enough to test who may use it.
        ShopReroller reroller = Counter<ShopReroller>();
        EngineLoop.Frame();
        PlayerController player = Player(0, 99);
        // 99 is refused and 100 accepted, so 100 is the least balance it takes.
        Assert.False(reroller.PlayerCanInteract(player));
        s.game.walletC.SetPlayerBalance(0, 100);
        Assert.True(reroller.PlayerCanInteract(player));
        player.packageBeingCarried = player.gameObject.AddComponent<Package>();
        // Carrying any package refuses the player even with enough money.
        Assert.False(reroller.PlayerCanInteract(player));
    }

    // ---- the exchange ----

    [Fact]
    public void DepositsMoveAtMostTheDefaultAmountIntoThePotAndAWithdrawalTakesItAll()
    {
        Shop();
        ShopExchangeWithdraw withdraw = Counter<ShopExchangeWithdraw>();
        // The deposit counter is linked to the withdraw counter, whose currentBalance holds the
        // shared pot.
        ShopExchangeDeposit deposit = Counter<ShopExchangeDeposit>(d => Set(d, "withdraw", withdraw));
        EngineLoop.Frame();
        PlayerController giver = Player(0, 80), taker = Player(1, 5);
        // The pot starts empty, so nobody can withdraw yet.
        Assert.False(withdraw.PlayerCanInteract(taker));

        // 50 a use, then only what is left.
        deposit.ChangeInteractableState(giver, Interactable.State.inUse);
        EngineLoop.Frame();
        // First deposit: 80 held, 50 moved, leaving 30 in the wallet and 50 in the pot.
        Assert.Equal((30, 50), (s.game.walletC.GetPlayerBalance(0), withdraw.currentBalance));
        deposit.ChangeInteractableState(giver, Interactable.State.inUse);
        EngineLoop.Frame();
        // Second deposit: only the remaining 30 moves, so the wallet is 0 and the pot 80.
        Assert.Equal((0, 80), (s.game.walletC.GetPlayerBalance(0), withdraw.currentBalance));
        // With an empty wallet the deposit counter refuses the player.
        Assert.False(deposit.PlayerCanInteract(giver));

        withdraw.ChangeInteractableState(taker, Interactable.State.inUse);
        EngineLoop.Frame();
        // The taker had 5 and receives the whole pot of 80, giving 85 and leaving the pot at 0.
        Assert.Equal((85, 0), (s.game.walletC.GetPlayerBalance(1), withdraw.currentBalance));
        Assert.Equal(Interactable.State.idle, withdraw.state);
        // The withdraw's contents indicator is hidden once the pot is empty.
        Assert.False(Get<GameObject>(withdraw, "contentsIndicator").activeSelf);
    }

    // ---- installing upgrades, the hull upgrade and mods ----

    /// <summary>Gives an array field n fresh children of its element type.</summary>
    static void Many<T>(Component c, string field, int n) where T : Component
    {
        // Each child is named after the field plus its index, e.g. buttonRadials0, buttonRadials1.
        T[] items = new T[n];
        for (int i = 0; i < n; i++) { items[i] = Child<T>(c.gameObject, field + i); }
        Set(c, field, items);
    }

    /// <summary>
    /// The ship scene with the upgrade and mod controllers, the upgrade and mod package prefabs,
    /// the player ship (left asleep until its stations are in) and a player who holds the first choice.
    /// </summary>
    PlayerController UpgradeScene(out Ship ship)
    {
        GameScene();
        game.upgradeC = Child<UpgradeController>(game.gameObject, "Upgrades");
        ModController modC = game.modC = Child<ModController>(game.gameObject, "Mods");
        // Reflection fills every public field of type Mod on the mod controller, each with an
        // instance named after its field.
        foreach (System.Reflection.FieldInfo f in typeof(ModController).GetFields())
        {
            if (f.FieldType != typeof(Mod)) { continue; }
            // Only cooldownMod gets the CooldownMod subtype, the one the mod tests use for its
            // effect on station charge.
            Mod mod = f.Name == "cooldownMod" ? ScriptableObject.CreateInstance<CooldownMod>() : ScriptableObject.CreateInstance<Mod>();
            mod.name = f.Name;
            f.SetValue(modC, mod);
        }
        modC.modPackagePrefab = ShopScene.Prefab("ModPackage", Package.Type.mod, typeof(ModPackage), typeof(FloorCheck));
        // The mod package prefab's ModPackage is wired once here, since packages are instantiated
        // from this prefab later.
        Wire(modC.modPackagePrefab.GetComponent<ModPackage>());
        // The upgrade package prefab also gets its icon and info panel UI pieces on the next line,
        // by name.
        GameObject upgrade = ShopScene.Prefab("UpgradePackage", Package.Type.upgrade, typeof(UpgradePackage), typeof(UpgradePackageInstantiation), typeof(FloorCheck));
        ShopScene.Ui(upgrade.GetComponent<UpgradePackage>(), "icon", "infoIcon", "infoPanelBackground", "infoText", "infoPanel", "infoPanelAnim");
        ship = PlayerShip();
        // Packages are parented under the ship itself.
        ship.packagesParent = ship.transform;
        PlayerController player = SleepingPlayer(0);
        player.gameObject.tag = "Player";
        // As the model's OnEnable would.
        player.model.ChangePackageCarryingPos(true);
        player.transform.SetParent(ship.transform);
        player.input = player.gameObject.AddComponent<PlayerInputController>();
        player.input.player = player;
        // Holding the first dialogue choice is how this player picks the first upgrade holder.
        player.input.dialogue1Hold = true;
        return player;
    }

    /// <summary>A station's upgrade holders and its panel, inactive, as the prefab holds them.</summary>
    static void Holders<TPanel>(Interactable station, int slots) where TPanel : InteractableUpgradePanel
    {
        // Each holder is a child named Holder plus its index, in the station's upgradeSlots order.
        InteractableUpgrade upgrade = station.GetComponent<InteractableUpgrade>();
        upgrade.upgradeSlots = new InteractableUpgradeSlot[slots];
        for (int i = 0; i < slots; i++) { upgrade.upgradeSlots[i] = Child<InteractableUpgradeSlot>(station.gameObject, "Holder" + i); }
        TPanel panel = Child<TPanel>(station.gameObject, "UpgradePanel");
        // The panel starts inactive; a test sees it open once the player stands at the station.
        panel.gameObject.SetActive(false);
        panel.gameObject.AddComponent<RectTransform>();
        foreach (string images in new[] { "buttonRadials", "existingUpgradeIcons", "existingUpgradeBallBackgrounds" }) { Many<Image>(panel, images, slots); }
        Many<TMPro.TextMeshProUGUI>(panel, "existingUpgradeTexts", slots);
        // The texts are created as TextMeshProUGUI children, then stored again as a TMP_Text array
        // built from them.
        Set(panel, "existingUpgradeTexts", Array.ConvertAll(Get<TMPro.TextMeshProUGUI[]>(panel, "existingUpgradeTexts"), x => (TMPro.TMP_Text)x));
        // The panel gets an empty button array.
        panel.buttons = new CustomButtonSprite[0];
        upgrade.upgradePanel = panel;
    }

    T Carried<T>(PlayerController player, string prefab, object[] data) where T : Package
    {
        // Instantiation data is read by the package; for upgrades it is rarity byte, type byte,
        // then value.
        T package = PhotonNetwork.Instantiate(prefab, Vector3.zero, Quaternion.identity, 0, data).GetComponent<T>();
        package.Pickup(player);
        // One frame lets the pickup settle before the test continues.
        EngineLoop.Frame();
        return package;
    }

    /// <summary>The player stands in the station's trigger for the given seconds, as physics reports it each step.</summary>
    static void Stay(Interactable station, PlayerController player, float seconds)
    {
        // Steps of half a second: 4 seconds gives 8 trigger calls, t = 0, 0.5, … 3.5, each
        // followed by a half-second frame.
        for (float t = 0; t < seconds; t += 0.5f)
        {
            station.OnTriggerStay(player.capsuleCollider);
            EngineLoop.Frame(0.5f);
        }
    }

    [Fact]
    public void HoldingAChoiceAtAStationInstallsTheCarriedUpgradeInThatHolder()
    {
        PlayerController player = UpgradeScene(out Ship ship);
        // An incinerator on the ship with three upgrade holders and a default panel.
        Incinerator station = Station<Incinerator>(0f, ship.transform, x => Holders<InteractableUpgradePanel>(x, 3));
        ship.gameObject.SetActive(true);
        EngineLoop.Frame();
        // Before any upgrade the station's max health is 3.
        Assert.Equal(3, station.interactableUpgrade.maxHealth);
        // A rare health upgrade with value 2.
        Carried<UpgradePackage>(player, "UpgradePackage", new object[] { (byte)Upgrade.Rarity.rare, (byte)Upgrade.Type.health, 2f });

        // Standing at it: the panel opens; holding the first choice for its 3 seconds installs it.
        station.OnTriggerStay(player.capsuleCollider);
        Assert.True(station.interactableUpgrade.upgradePanel.gameObject.activeSelf);
        // 4 seconds of standing outlasts the 3-second hold the install needs.
        Stay(station, player, 4f);

        Assert.Equal(Upgrade.Type.health, station.interactableUpgrade.upgradeSlots[0].currentUpgradeInSlot.type);
        // Max health goes from 3 to 5 by the upgrade's value of 2, and current health is 5 as
        // well.
        Assert.Equal(5, station.interactableUpgrade.maxHealth);
        Assert.Equal(5f, station.interactableHealth.currentHealth);
        Assert.Null(player.packageBeingCarried);
        Assert.False(station.interactableUpgrade.upgradePanel.gameObject.activeSelf);
    }

    CaptainsChair Chair(Ship ship)
    {
        // The chair carries a battery with one material, a confirm panel and a single upgrade
        // holder on a ship upgrade panel.
        CaptainsChair chair = Station<CaptainsChair>(0f, ship.transform, c =>
        {
            MeshRenderer mesh = Child<MeshRenderer>(c.gameObject, "Battery");
            mesh.sharedMaterials = new[] { new Material((Shader)null) };
            c.battery = mesh.gameObject.AddComponent<Battery>();
            Set(c, "confirmPanel", Child<RectTransform>(c.gameObject, "Confirm").gameObject.AddComponent<CaptainsChairConfirmPanel>());
            Holders<ShipUpgradePanel>(c, 1);
        });
        // The chair is registered in the scene's shared vars before the tests use it.
        vars.captainsChair = chair;
        return chair;
    }

    [Fact]
    public void AHullUpgradeInstalledAtTheCaptainsChairRaisesTheShipsMaxHull()
    {
        PlayerController player = UpgradeScene(out Ship ship);
        CaptainsChair chair = Chair(ship);
        ship.gameObject.SetActive(true);
        EngineLoop.Frame();
        // The hull is read after the first frame so the comparison starts from the ship's active
        // value.
        float hull = ship.health.maxHullHealth;
        // A legendary ship upgrade with value 25.
        Carried<UpgradePackage>(player, "UpgradePackage", new object[] { (byte)Upgrade.Rarity.legendary, (byte)Upgrade.Type.ship, 25f });

        Stay(chair, player, 4f);

        // The max hull rises by exactly the upgrade's value of 25.
        Assert.Equal(hull + 25f, ship.health.maxHullHealth);
        Assert.Null(player.packageBeingCarried);
    }

    static ModIconPanel ModIcon(ModsPanel mods, string name)
    {
        GameObject go = new GameObject(name);
        // Created inactive so the icon's fields are set before it starts.
        go.SetActive(false);
        go.transform.SetParent(mods.transform);
        go.AddComponent<RectTransform>();
        go.AddComponent<PhotonView>();
        ModIconPanel icon = go.AddComponent<ModIconPanel>();
        icon.image = Child<Image>(go, "Image");
        LocalizedText tip = Child<LocalizedText>(go, "Tip");
        // The tip starts hidden.
        tip.gameObject.SetActive(false);
        Set(icon, "modTip", tip);
        Wire(icon);
        go.SetActive(true);
        return icon;
    }

    [Fact]
    public void AModCarriedToTheChairIsActivatedAndItsIconFiresItsEffectAtOnce()
    {
        PlayerController player = UpgradeScene(out Ship ship);
        CaptainsChair chair = Chair(ship);
        Incinerator station = Station<Incinerator>(0f, ship.transform);
        // The station accepts cooldown upgrades, which lets the cooldown mod act on it.
        station.interactableUpgrade.canUpgradeCooldown = true;
        ModsPanel mods = vars.hud.modsPanel = Child<ModsPanel>(vars.hud.gameObject, "Mods");
        mods.translatorModIconPanel = ModIcon(mods, "Translator");
        mods.modIconPanels = new[] { ModIcon(mods, "Icon") };
        Wire(mods);
        ship.gameObject.SetActive(true);
        EngineLoop.Frame();
        // The station's charge starts at 0.2 so the mod's effect shows.
        station.currentChargePercent = 0.2f;
        // The mod package carries no instantiation data; its mod is set on the package after
        // pickup.
        Carried<ModPackage>(player, "ModPackage", null).mod = game.modC.cooldownMod;

        Stay(chair, player, 4f);

        // The mod is the only active mod, and the first icon shows it.
        Assert.Equal(new[] { game.modC.cooldownMod }, game.modC.activeMods);
        Assert.Null(player.packageBeingCarried);
        Assert.Same(game.modC.cooldownMod, mods.modIconPanels[0].activeMod);
        // Firing at once moves the station's charge from 0.2 to 0.95.
        Assert.Equal(0.95f, station.currentChargePercent);
    }

    [Fact]
    public void ARestoredModWaitsForItsChargeWhichFillsOnlyInAMissionThatAllowsIt()
    {
        // No player or chair is needed; the mod is set active directly, as if restored.
        UpgradeScene(out Ship ship);
        Incinerator station = Station<Incinerator>(0f, ship.transform);
        station.interactableUpgrade.canUpgradeCooldown = true;
        // A 10-second cooldown for the mod's charge.
        game.modC.cooldownMod.cooldown = 10f;
        // Added straight to the active list, not installed at the chair.
        game.modC.activeMods.Add(game.modC.cooldownMod);
        ModsPanel mods = vars.hud.modsPanel = Child<ModsPanel>(vars.hud.gameObject, "Mods");
        mods.translatorModIconPanel = ModIcon(mods, "Translator");
        ModIconPanel icon = ModIcon(mods, "Icon");
        mods.modIconPanels = new[] { icon };
        Wire(mods);
        ship.gameObject.SetActive(true);
        EngineLoop.Frame();
        station.currentChargePercent = 0.2f;

        // Restored without firing, and no charge outside a mission.
        EngineLoop.Frames(20, 1f);
        // After 20 one-second frames with no mission the icon's charge is 0 and the station's is
        // still 0.2, so the restored mod neither fired nor charged.
        Assert.Equal((0f, 0.2f), (icon.currentChargePercent, station.currentChargePercent));

        Mission mission = ScriptableObject.CreateInstance<Mission>();
        mission.modsChargeDuringMission = true;
        // A mission whose flag lets mods charge while it runs.
        game.missionC.currentMission = mission;
        EngineLoop.Frames(9, 1f);
        // After 9 seconds of a 10-second cooldown the mod has not fired.
        Assert.Equal(0.2f, station.currentChargePercent);
        EngineLoop.Frames(2, 1f);
        // Two more seconds, 11 in all, pass the cooldown, and the mod fires, raising the charge to
        // 0.95.
        Assert.Equal(0.95f, station.currentChargePercent);
    }
}
