using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Networked crate holding upgrades, ship mods and shop items. A player interacting with it opens
/// it instead of picking it up: the closed model is hidden and the explosion child is enabled,
/// which spawns the contents. Only the master client spawns, as network room objects that fly to
/// the upgrade landing points.
/// </summary>
public class LootBox : Package
{
    [Header("Loot Box")]
    [Tooltip("The closed crate, hidden when the crate bursts open")]
    [SerializeField] GameObject closedModel;
    [Tooltip("Child that throws the crate pieces and spawns the contents when enabled")]
    [SerializeField] lootCrateExplosion explosion;

    [Header("Contents")]
    [ReadOnly] public List<Upgrade> upgradesToSpawn = new List<Upgrade>();
    [ReadOnly] public List<ShopItem> shopItemsToSpawn = new List<ShopItem>();
    [Tooltip("Rarity of each shop item, in the same order as shopItemsToSpawn")]
    [ReadOnly] public List<Upgrade.Rarity> shopItemSavedRarities = new List<Upgrade.Rarity>();
    [ReadOnly] public List<Mod> shipModsToSpawn = new List<Mod>();

    [Header("Loot Box Debug")]
    [ReadOnly] public bool isOpen;

    // Spreads the contents over the landing points
    private int nextLandingPointIndex;

    /// <summary>
    /// Adds loot sent as arrays (the layout of the crate's instantiation data). Upgrade types and
    /// effects pair with the rarities by index, as do shop item rarities with the names; a missing
    /// effect is 0, which makes the upgrade compute its own stat.
    /// </summary>
    public void AddLoot(byte[] upgradeRarities, byte[] upgradeTypes, float[] upgradeEffects, string[] modNames, string[] shopItemNames, byte[] shopItemRarities)
    {
        if (upgradeRarities != null && upgradeTypes != null)
        {
            int upgradeCount = Mathf.Min(upgradeRarities.Length, upgradeTypes.Length);
            for (int i = 0; i < upgradeCount; i++)
            {
                float effect = (upgradeEffects != null && i < upgradeEffects.Length) ? upgradeEffects[i] : 0f;
                upgradesToSpawn.Add(Upgrade.CreateUpgradeInstance((Upgrade.Rarity)upgradeRarities[i], (Upgrade.Type)upgradeTypes[i], effect));
            }
        }

        if (modNames != null)
        {
            for (int i = 0; i < modNames.Length; i++)
            {
                Mod mod = GameController.I.modC.GetModFromName(modNames[i]);
                if (mod == null)
                {
                    Debug.LogError("Loot box couldn't find mod with name: " + modNames[i]);
                    continue;
                }
                shipModsToSpawn.Add(mod);
            }
        }

        if (shopItemNames != null)
        {
            for (int i = 0; i < shopItemNames.Length; i++)
            {
                ShopItem shopItem = GameController.I.shopC.GetShopItemFromName(shopItemNames[i]);
                if (shopItem == null)
                {
                    Debug.LogError("Loot box couldn't find shop item with name: " + shopItemNames[i]);
                    continue;
                }
                shopItemsToSpawn.Add(shopItem);
                // Without a sent rarity, the item takes one for the current world index.
                if (shopItemRarities != null && i < shopItemRarities.Length)
                {
                    shopItemSavedRarities.Add((Upgrade.Rarity)shopItemRarities[i]);
                }
                else
                {
                    shopItemSavedRarities.Add(shopItem.GetRarityByWorldIndex(WorldController.I.currentWorldIndex, false));
                }
            }
        }
    }

    /// <summary>
    /// Sent by the master to every client so all copies of the crate hold the same contents.
    /// </summary>
    [PunRPC]
    void AddLootSynced(byte[] upgradeRarities, byte[] upgradeTypes, float[] upgradeEffects, string[] modNames, string[] shopItemNames, byte[] shopItemRarities)
    {
        AddLoot(upgradeRarities, upgradeTypes, upgradeEffects, modNames, shopItemNames, shopItemRarities);
    }

    /// <summary>
    /// Interacting opens the crate on every client; nobody carries it.
    /// </summary>
    [PunRPC]
    protected override void PickupSynced(int characterPhotonViewID, int dispenserPhotonViewID)
    {
        // Exit if an earlier rpc already opened the crate
        if (isOpen || !canBePickedUp) return;

        isOpen = true;
        canBePickedUp = false;

        AudioController.I.PlayOneShot(pickUpSound, transform, Ship.Type.playerShip);

        if (closedModel)
        {
            closedModel.SetActive(false);
        }

        // Its OnEnable spawns the contents, and it destroys the crate once the pieces are gone.
        explosion.gameObject.SetActive(true);
    }

    public void SpawnUpgrades()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            for (int i = 0; i < upgradesToSpawn.Count; i++)
            {
                Upgrade upgrade = upgradesToSpawn[i];
                GameObject upgradePrefab = GameController.I.upgradeC.GetUpgradePrefab(upgrade.rarity);
                if (upgradePrefab == null) { continue; }

                // The payload order must match what UpgradePackageInstantiation reads.
                object[] data = AppendLandingPointIndex(new object[] { (byte)upgrade.rarity, (byte)upgrade.type, upgrade.effectMultiplier });
                PhotonNetwork.InstantiateRoomObject(upgradePrefab.name, transform.position, Quaternion.identity, 0, data);
            }
        }

        // Cleared on every client, so an opened crate saves nothing.
        upgradesToSpawn.Clear();
    }

    public void SpawnShipMods()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            GameObject modPackagePrefab = GameController.I.modC.modPackagePrefab;
            for (int i = 0; i < shipModsToSpawn.Count; i++)
            {
                // ModPackageInstantiation always reads a mod name followed by a landing-point byte.
                object[] data = new object[] { shipModsToSpawn[i].name, (byte)Mathf.Max(0, GetNextLandingPointIndex()) };
                PhotonNetwork.InstantiateRoomObject(modPackagePrefab.name, transform.position, Quaternion.identity, 0, data);
            }
        }

        shipModsToSpawn.Clear();
    }

    public void SpawnShopItems()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            for (int i = 0; i < shopItemsToSpawn.Count; i++)
            {
                ShopItem shopItem = shopItemsToSpawn[i];
                Upgrade.Rarity rarity = shopItemSavedRarities[i];

                GameObject shopItemPackage = GameController.I.shopC.GetShopItemPackageByRarity(rarity);
                InteractableStats interactableStats = InteractableStats.CreateInteractableStatsInstance(shopItem.interactablePrefab.name, rarity, true);
                // The order and byte casts must match what ShopItemPackageInstantiation reads.
                object[] data = AppendLandingPointIndex(new object[] {
                    shopItem.name,
                    (byte)rarity,
                    interactableStats.maxHealth,
                    (byte)interactableStats.capacity,
                    interactableStats.cooldown,
                    interactableStats.damage,
                    (byte)interactableStats.armor
                });
                PhotonNetwork.InstantiateRoomObject(shopItemPackage.name, transform.position, Quaternion.identity, 0, data);
            }
        }

        shopItemsToSpawn.Clear();
        shopItemSavedRarities.Clear();
    }

    /// <summary>
    /// Takes the landing points in turn, so several spawns land in different places.
    /// </summary>
    int GetNextLandingPointIndex()
    {
        Transform landingPoints = GameController.I.variables.upgradeLandingPointParent;
        if (landingPoints == null || landingPoints.childCount == 0)
        {
            return -1;
        }

        int index = nextLandingPointIndex % landingPoints.childCount;
        nextLandingPointIndex++;
        return index;
    }

    object[] AppendLandingPointIndex(object[] data)
    {
        int landingPointIndex = GetNextLandingPointIndex();
        if (landingPointIndex < 0)
        {
            return data;
        }

        object[] withLandingPoint = new object[data.Length + 1];
        data.CopyTo(withLandingPoint, 0);
        withLandingPoint[data.Length] = (byte)landingPointIndex;
        return withLandingPoint;
    }
}
