/*
 * Runs continuous fire, encounter loot, encounter save, the temple and the scenario start from the
 * call that starts each one, on a hand-built ship, shop or mission scene, stepping frames and
 * checking the state that results. The gun tests share LoadedGun, which builds the game scene and
 * a ship carrying a continuous-fire gun, then reloads it so each test starts with a full clip.
 * Frame counts assume 60 per second, and Frames with 1f steps whole seconds. The loot and rune
 * tests seed the rewards random and Unity's Random, so their rolls repeat.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Continuous fire, the encounter loot and save, the temple, and the scenario start, each run from
/// the call that starts it on the fewest objects the path touches.
/// </summary>
public class ContinuousFireEncountersAndScenariosTests : ShipSceneTest
{
    // ---- continuous fire ----

    /// <summary>A reloaded gun with continuous fire of the given type, overheating, and one projectile.</summary>
    Gun ContinuousGun(Ship ship, GunContinuousFire.ContinuousFireType type, int capacity, float overheatPerClip, bool burst = false)
    {
        // ReloadedGun gets a setup callback and a projectile type. The callback adds
        // GunContinuousFire with the given type and burst flag and sets a 1.5 second firing
        // duration. A beam uses BeamProjectile and the other types use Projectile.
        return ReloadedGun(ship, capacity, overheatPerClip, gun =>
        {
            GunContinuousFire fire = gun.gameObject.AddComponent<GunContinuousFire>();
            fire.firingType = type;
            fire.burstFire = burst;
            gun.interactableUpgrade.firingDuration = 1.5f;
        }, type == GunContinuousFire.ContinuousFireType.beam ? typeof(BeamProjectile) : typeof(Projectile));
    }

    Gun LoadedGun(GunContinuousFire.ContinuousFireType type, int capacity, float overheatPerClip, bool burst = false)
    {
        // The gun is added while the ship is inactive. Activation and one frame run its setup, and
        // a manual reload then fills the clip.
        GameScene();
        Ship ship = PlayerShip();
        Gun gun = ContinuousGun(ship, type, capacity, overheatPerClip, burst);
        ship.gameObject.SetActive(true);
        EngineLoop.Frame();
        gun.manualReload.Reload(null, null, false);
        return gun;
    }

    [Fact]
    public void ABeamDrainsItsChargeOverCapacitySecondsHeatingEachSecond()
    {
        // Capacity 2 gives two seconds of beam. 0.5 heat per clip is 0.25 per bullet, the figure
        // used below.
        Gun gun = LoadedGun(GunContinuousFire.ContinuousFireType.beam, 2, 0.5f);
        GunContinuousFire fire = gun.continuousFire;
        Assert.Equal(1f, fire.currentChargePercent);

        gun.Fire();
        // 61 frames is just past one second.
        EngineLoop.Frames(61);
        // A second in: half the charge and a bullet gone, the beam out, the gun busy.
        Assert.Equal(0.5f, fire.currentChargePercent, 1);
        Assert.Equal(1, gun.manualReload.currentBulletCount);
        Assert.True(gun.projectiles[0].activeSelf);
        Assert.False(gun.CheckIfCanFireOrCharge());
        // 0.25 for the shot and 0.25 for its first second, less cooling.
        float heat = Get<float>(gun.overheat, "_currentOverheatPercentage");
        Assert.InRange(heat, 0.4f, 0.5f);

        // 70 more frames pass the two-second mark: charge and clip are empty, the coroutine is
        // cleared, the beam is hidden and the gun is not overheated.
        EngineLoop.Frames(70);
        Assert.Equal(0f, fire.currentChargePercent);
        Assert.Equal(0, gun.manualReload.currentBulletCount);
        Assert.Null(fire.continuousFireCoroutine);
        Assert.False(gun.projectiles[0].activeSelf);
        Assert.False(gun.overheat.isOverheated);
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public void MultiProjectileFireSpreadsABurstOrTheWholeClipOverTheFiringDuration(bool burst, int bulletsLeft)
    {
        // Capacity 4 and no heat, so only the firing pattern decides how many bullets are used.
        Gun gun = LoadedGun(GunContinuousFire.ContinuousFireType.multiProjectile, 4, 0f, burst);

        gun.Fire();
        // The first shot leaves at once.
        EngineLoop.Frames(3);
        Assert.Equal(3, gun.manualReload.currentBulletCount);
        // A burst of 3 over 1.5 seconds, or the clip of 4 at 0.375 seconds apart.
        EngineLoop.Frames(150);
        // A burst leaves 1 bullet and a quarter of the charge, and the gun can fire again. The
        // whole clip leaves 0 and it cannot.
        Assert.Equal(bulletsLeft, gun.manualReload.currentBulletCount);
        Assert.Equal(bulletsLeft / 4f, gun.continuousFire.currentChargePercent);
        Assert.Null(gun.continuousFire.continuousFireCoroutine);
        Assert.Equal(burst, gun.CheckIfCanFireOrCharge());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LettingGoOfFireStopsTheBeamUnlessItAlwaysFiresForItsFullDuration(bool fullDuration)
    {
        Gun gun = LoadedGun(GunContinuousFire.ContinuousFireType.beam, 4, 0f);
        gun.continuousFire.alwaysFireForFullDuration = fullDuration;
        // A player on the ship takes the gun into use with interact held. Letting go after one
        // second is the release under test.
        PlayerController player = SleepingPlayer(0);
        player.transform.SetParent(gun.ship.transform);
        PlayerInputController input = player.input = player.gameObject.AddComponent<PlayerInputController>();
        input.rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
        gun.ChangeInteractableState(player, Interactable.State.inUse);
        input.interactHold = true;

        gun.Fire();
        EngineLoop.Frames(60);
        input.interactHold = false;
        EngineLoop.Frames(2);

        // Stopped with 3 seconds' charge left, or still firing it off.
        Assert.Equal(fullDuration, gun.continuousFire.continuousFireCoroutine != null);
        Assert.Equal(fullDuration, gun.projectiles[0].activeSelf);
        // One of four seconds spent leaves 0.75 charge. The range allows for the two extra frames.
        Assert.InRange(gun.continuousFire.currentChargePercent, 0.7f, 0.75f);
        Assert.Equal(3, gun.manualReload.currentBulletCount);
    }

    [Fact]
    public void OverheatingCutsTheBeamShortAndLeavesItsChargeForLater()
    {
        Gun gun = LoadedGun(GunContinuousFire.ContinuousFireType.beam, 4, 2.4f);

        // 0.6 heat for the shot and 0.6 after a second of beam: overheated, the beam stops.
        gun.Fire();
        // 62 frames, just over a second.
        EngineLoop.Frames(62);
        Assert.True(gun.overheat.isOverheated);
        Assert.Null(gun.continuousFire.continuousFireCoroutine);
        Assert.False(gun.projectiles[0].activeSelf);
        Assert.Equal(3, gun.manualReload.currentBulletCount);

        // Cooled down, it fires again on what is left.
        EngineLoop.Frames(16, 1f);
        Assert.True(gun.CheckIfCanFireOrCharge());
    }

    // ---- encounter loot ----

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void EncounterLootIsSpawnedAsRoomObjectsOrQueuedInTheGivenLootBox(bool intoBox)
    {
        // A single mission entry for combat_challenging that rolls one uncommon upgrade for
        // certain, with the listed type weights all zero.
        ShopScene s = ShopScene.Build(x =>
        {
            UpgradeController upgradeC = x.game.GetComponentInChildren<UpgradeController>(true);
            upgradeC.worldUpgradeRewards = new[] { new WorldIndexUpgradeRewards { missionRewards = new[] { new MissionUpgradeRewards {
                missionType = Mission.Type.combat_challenging, commonUpgNumberOfRolls = 0, uncommonUpgNumberOfRolls = 1, uncommonUpgProbabilityPerRoll = 1f } } } };
            upgradeC.upgradeTypeSpawnProbabilities = new[] { new UpgradeTypeProbabilityByRarity { rarity = Upgrade.Rarity.uncommon, health = 0, capacity = 0, cooldown = 0, armor = 0, ship = 0 } };
            // Its own prefab, as the rarity is told by the prefab.
            upgradeC.uncommonUpgradePrefab = ShopScene.Prefab("UncommonUpgrade", Package.Type.upgrade, typeof(UpgradePackage), typeof(UpgradePackageInstantiation), typeof(FloorCheck), typeof(PackageFlyToDestination));
            ShopScene.Ui(upgradeC.uncommonUpgradePrefab.GetComponent<UpgradePackage>(), "icon", "infoIcon", "infoPanelBackground", "infoText", "infoPanel", "infoPanelAnim");
        });
        // Both random sources are seeded so the gun, the upgrade types and the spawn spots repeat.
        s.game.seedC.currentRewardsRandom = new System.Random(5);
        UnityEngine.Random.InitState(3);
        GameObject go = new GameObject("EncounterLoot");
        go.SetActive(false);
        // A fixed ViewID so the spawner has a Photon identity before it wakes.
        go.AddComponent<PhotonView>().ViewID = 900;
        EncounterLootSpawner spawner = go.AddComponent<EncounterLootSpawner>();
        // Sure rolls: one gun, no interactable, two upgrades.
        Set(spawner, "gunShopItemRollProbability", 1f);
        Set(spawner, "intShopItemRolls", 0);
        Set(spawner, "upgradeRolls", 2);
        Set(spawner, "upgradeRollProbability", 1f);
        Transform spot = new GameObject("Spot").transform;
        spot.position = new Vector3(5f, 0f, 0f);
        spawner.rewardSpawnLocations = new[] { spot };
        // With a box, the rewards go into its queues instead of spawning in the world.
        LootBox box = intoBox ? ShopScene.Prefab("Box", Package.Type.lootBox, typeof(LootBox)).GetComponent<LootBox>() : null;
        spawner.rewardSpawnLootbox = box;
        go.SetActive(true);
        // Two frames let the spawner roll and place its rewards.
        EngineLoop.Frames(2);

        if (intoBox)
        {
            // Into the box: nothing is spawned, the gun is queued as a shop item and both upgrades
            // are queued as uncommon.
            Assert.Empty(spawner.rewards);
            Assert.Equal(new[] { s.gun }, box.shopItemsToSpawn);
            Assert.Equal(new[] { Upgrade.Rarity.uncommon, Upgrade.Rarity.uncommon }, box.upgradesToSpawn.ConvertAll(u => u.rarity));
            return;
        }
        // In the world: three packages, first the gun and then two uncommon upgrades, the second
        // of type damage.
        Assert.Equal(3, spawner.rewards.Count);
        Assert.Same(s.gun, spawner.rewards[0].GetComponent<ShopItemPackage>().shopItem);
        Assert.Equal(Upgrade.Rarity.uncommon, spawner.rewards[1].GetComponent<UpgradePackage>().upgrade.rarity);
        Assert.Equal(Upgrade.Type.damage, spawner.rewards[2].GetComponent<UpgradePackage>().upgrade.type);
        Assert.Equal(3, s.Packages<Package>().Length);
    }

    // ---- encounter save ----

    [Fact]
    public void AnEncounterMarksItsMapTriggerCompletedAndAutosavesEvenWithoutOne()
    {
        MissionScene();
        // One completed trigger already exists, and another is marked as in progress.
        vars.inProgressMissionTriggerPosition = new Vector3Int(3, 0, 4);
        vars.completedMissionTriggerPositions.Add(new Vector3Int(1, 0, 1));

        // A frame runs the new controller.
        new GameObject("EncounterSave").AddComponent<EncounterSaveController>();
        EngineLoop.Frame();

        // The in-progress position is added after the existing one and reset to zero. The autosave
        // keeps the X and Z coordinates as separate lists in the same order.
        Assert.Equal(new[] { new Vector3Int(1, 0, 1), new Vector3Int(3, 0, 4) }, vars.completedMissionTriggerPositions);
        Assert.Equal(Vector3Int.zero, vars.inProgressMissionTriggerPosition);
        Assert.Equal(new[] { 1, 3 }, SaveController.I.autosaveController.currentData.completedMissionTriggerXPositions);
        Assert.Equal(new[] { 1, 4 }, SaveController.I.autosaveController.currentData.completedMissionTriggerZPositions);

        // No trigger in progress: nothing is added, the run is still saved.
        SaveController.I.autosaveController.ClearAutosaveFile();
        // The position is already zero now, so the count stays at 2, and the cleared autosave
        // gains data again.
        new GameObject("EncounterSave").AddComponent<EncounterSaveController>();
        EngineLoop.Frame();
        Assert.Equal(2, vars.completedMissionTriggerPositions.Count);
        Assert.True(SaveController.I.CheckIfHasAutosaveData());
    }

    // ---- the temple ----

    [Fact]
    public void TheTempleFollowsTheShipAndLeavesWhenTheMapOpens()
    {
        MissionScene();
        // The temple stays inactive until its model and animator are set.
        GameObject go = new GameObject("Temple");
        go.SetActive(false);
        TempleEncounterController temple = go.AddComponent<TempleEncounterController>();
        Transform model = Child<Transform>(go, "Model");
        Animator anim = go.AddComponent<Animator>();
        Set(temple, "model", model);
        Set(temple, "anim", anim);
        go.SetActive(true);
        EngineLoop.Frame();

        // The model's local position follows the ship's position on the next frame.
        vars.playerShip.transform.position = new Vector3(2f, 0f, 7f);
        EngineLoop.Frame();
        Assert.Equal(new Vector3(2f, 0f, 7f), model.localPosition);
        Assert.False(anim.GetBool("templeExit"));

        // Opening the map sets the animator's templeExit flag.
        game.missionC.OpenMap(false);
        Assert.True(anim.GetBool("templeExit"));
    }

    [Fact]
    public void TheTempleRuneMissionMovesItsActiveWaypointWhenItRunsOutAndEndsWithNoneActive()
    {
        GameScene();
        // The seed fixes which waypoint activates first.
        UnityEngine.Random.InitState(3);
        GameObject go = new GameObject("RuneMission");
        go.SetActive(false);
        go.AddComponent<PhotonView>().ViewID = 901;
        RuneMissionController mission = go.AddComponent<RuneMissionController>();
        RuneWaypoint[] waypoints = { Child<RuneWaypoint>(go, "A"), Child<RuneWaypoint>(go, "B") };
        foreach (RuneWaypoint w in waypoints) { Wire(w); }
        Set(mission, "runeWaypoints", waypoints);
        go.SetActive(true);
        EngineLoop.Frame();
        // Exactly one of the two waypoints is active after the first frame.
        RuneWaypoint first = Assert.Single(waypoints, w => w.isActivated);

        // Its 15 seconds run out: the other one takes over.
        EngineLoop.Frames(16, 1f);
        Assert.False(first.isActivated);
        Assert.Single(waypoints, w => w.isActivated);

        // Completing the mission deactivates every waypoint.
        game.missionC.completeMissionEvent.Invoke();
        Assert.DoesNotContain(waypoints, w => w.isActivated);
    }

    // ---- the scenario start ----

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AScenarioStartsWithItsLootThenItsIntroOrACustomOneOnTheMap(bool custom)
    {
        MissionScene();
        Ship ship = vars.playerShip;
        // The ship gets a LootBoxController with a box prefab, so the scenario's loot can arrive
        // as a box.
        ShopScene.LootBoxPrefab(ship.gameObject.AddComponent<LootBoxController>());
        Scenario scenario = ScriptableObject.CreateInstance<Scenario>();
        scenario.isCustomScenario = custom;
        scenario.startingUpgrades = new[] { (byte)Upgrade.Type.damage };
        scenario.startingUpgradeRarities = new[] { (byte)Upgrade.Rarity.rare };
        // The assignment names the cooldown mod and uses it as the scenario's starting mod name.
        scenario.startingMods = new[] { game.modC.cooldownMod.name = "CooldownMod" };
        // Only a non-custom scenario is added to the controller's list.
        if (!custom) { ScenarioController.I.scenarios.Add(scenario); }
        ScenarioController.I.SetScenario(scenario);

        // One frame after StartGame, the scenario's loot is in the ship's packages.
        game.missionC.StartGame();
        EngineLoop.Frame();

        // A single box carries the rare damage upgrade and the cooldown mod.
        LootBox box = Assert.Single(ship.packagesParent.GetComponentsInChildren<LootBox>());
        Assert.Equal((Upgrade.Type.damage, Upgrade.Rarity.rare), (box.upgradesToSpawn[0].type, box.upgradesToSpawn[0].rarity));
        Assert.Equal(new[] { game.modC.cooldownMod }, box.shipModsToSpawn);
        // A custom scenario opens the map with no current mission, while a listed one runs the
        // scenario intro instead.
        Assert.Equal(custom, game.missionC.mapIsOpen);
        Assert.Same(custom ? null : game.missionC.scenarioIntro, game.missionC.currentMission);
    }
}
