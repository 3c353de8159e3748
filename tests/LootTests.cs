using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>
/// The ship's loot box: rewards fill it, opening it spawns its contents, and its contents are
/// saved and restored with the ship.
/// </summary>
public class LootTests : GameTest
{
    /// <summary>
    /// With a closed box already present, the second fill adds its loads to that box instead of
    /// spawning another; with no multiplier passed, the rare upgrade is expected at 1.3.
    /// </summary>
    [Fact]
    public void ALootBoxFilledTwiceHoldsBothLoadsAndSpawnsThemWhenOpened()
    {
        ShopScene s = ShopScene.Build();

        s.lootC.SpawnOrFillLootBox(new byte[] { (byte)Upgrade.Rarity.rare }, new byte[] { (byte)Upgrade.Type.damage }, null, null, null);
        s.lootC.SpawnOrFillLootBox(null, null, null, new[] { "TestMod" }, new[] { "TestGun" }, new byte[] { (byte)Upgrade.Rarity.common });

        LootBox box = Assert.Single(s.Packages<LootBox>());
        Assert.Equal(1.3f, Assert.Single(box.upgradesToSpawn).effectMultiplier);
        Assert.Same(s.mod, Assert.Single(box.shipModsToSpawn));
        Assert.Same(s.gun, Assert.Single(box.shopItemsToSpawn));

        // Picking the box up opens it; its packages appear only after the next frame.
        box.Pickup(null);
        EngineLoop.Frame();

        Assert.True(box.isOpen);
        UpgradePackage upgrade = Assert.Single(s.Packages<UpgradePackage>());
        Assert.Equal(Upgrade.Type.damage, upgrade.upgrade.type);
        Assert.Equal(Upgrade.Rarity.rare, upgrade.upgrade.rarity);
        Assert.Same(s.mod, Assert.Single(s.Packages<ModPackage>()).mod);
        Assert.Same(s.gun, Assert.Single(s.Packages<ShopItemPackage>()).shopItem);
    }

    [Fact]
    public void TheBoxContentsAreSavedAndRestoredWithTheirRarities()
    {
        ShopScene s = ShopScene.Build();
        s.lootC.SpawnOrFillLootBox(new byte[] { (byte)Upgrade.Rarity.epic }, new byte[] { (byte)Upgrade.Type.armor }, new[] { 2.2f }, new[] { "TestMod" }, new[] { "TestGun" }, new byte[] { (byte)Upgrade.Rarity.rare });

        ES3.Save("aut_lootBoxState", s.game.playerShipC.SaveLootBoxState());
        Object.Destroy(Assert.Single(s.Packages<LootBox>()).gameObject);
        // Object.Destroy takes effect at the end of the frame, so without this frame the load
        // would find the old box beside the new one.
        EngineLoop.Frame();
        // LoadLootBoxState is non-public, so it is reached through reflection.
        typeof(PlayerShipController).GetMethod("LoadLootBoxState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(s.game.playerShipC, new object[] { ES3.Load<LootboxAutosaveFile>("aut_lootBoxState") });

        LootBox box = Assert.Single(s.Packages<LootBox>());
        Upgrade upgrade = Assert.Single(box.upgradesToSpawn);
        Assert.Equal((Upgrade.Type.armor, Upgrade.Rarity.epic, 2.2f), (upgrade.type, upgrade.rarity, upgrade.effectMultiplier));
        Assert.Same(s.mod, Assert.Single(box.shipModsToSpawn));
        // Shop items keep their rarities in a separate list, which is read back from the save.
        Assert.Equal(Upgrade.Rarity.rare, Assert.Single(box.shopItemSavedRarities));
    }

    [Fact]
    public void ANewBoxIsSpawnedOnlyWhenNoneIsClosedAndEmptyLootSpawnsNone()
    {
        ShopScene s = ShopScene.Build();
        // All-null loot spawns no box at all.
        s.lootC.SpawnOrFillLootBox(null, null, null, null, null);
        Assert.Empty(s.Packages<LootBox>());

        s.lootC.SpawnOrFillLootBox(null, null, null, new[] { "TestMod" }, null);
        // Once the only box is open, the next fill has to spawn a second box.
        s.Packages<LootBox>()[0].isOpen = true;
        s.lootC.SpawnOrFillLootBox(null, null, null, new[] { "TestMod" }, null);

        Assert.Equal(2, s.Packages<LootBox>().Length);
    }
}
