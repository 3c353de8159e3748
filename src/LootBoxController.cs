using Photon.Pun;
using UnityEngine;

/// <summary>
/// On the player ship: puts loot into the ship's unopened loot box, or spawns a new one holding
/// it. The master client does this; the crate's contents reach the other clients through its
/// instantiation data or an RPC.
/// </summary>
public class LootBoxController : MonoBehaviour
{
    [Tooltip("Networked loot box prefab (must be in the networking prefab pool)")]
    [SerializeField] GameObject lootBoxPrefab;
    [Tooltip("Loot box used for rewards from pirates (the normal one if empty)")]
    [SerializeField] GameObject pirateLootBoxPrefab;

    /// <summary>
    /// Upgrade rarities, types and effects pair by index, as do shop item names and rarities. Any
    /// group may be null. A missing upgrade effect is rolled here, and a missing shop item rarity
    /// is taken for the current world index, so every client receives the same loot.
    /// </summary>
    public void SpawnOrFillLootBox(byte[] upgradeRarities, byte[] upgradeTypes, float[] upgradeEffects, string[] mods, string[] shopItems, byte[] shopItemRarities = null, bool pirate = false)
    {
        if (!PhotonNetwork.IsMasterClient) { return; }

        int upgradeCount = (upgradeRarities != null && upgradeTypes != null) ? Mathf.Min(upgradeRarities.Length, upgradeTypes.Length) : 0;
        byte[] rarities = new byte[upgradeCount];
        byte[] types = new byte[upgradeCount];
        float[] effects = new float[upgradeCount];
        for (int i = 0; i < upgradeCount; i++)
        {
            rarities[i] = upgradeRarities[i];
            types[i] = upgradeTypes[i];
            effects[i] = (upgradeEffects != null && i < upgradeEffects.Length) ? upgradeEffects[i] : 0f;
            if (effects[i] == 0f)
            {
                effects[i] = GameController.I.upgradeC.CalculateUpgradeStat((Upgrade.Type)types[i], (Upgrade.Rarity)rarities[i]);
            }
        }

        string[] modNames = mods != null ? mods : new string[0];

        string[] itemNames = shopItems != null ? shopItems : new string[0];
        byte[] itemRarities = new byte[itemNames.Length];
        for (int i = 0; i < itemNames.Length; i++)
        {
            if (shopItemRarities != null && i < shopItemRarities.Length)
            {
                itemRarities[i] = shopItemRarities[i];
            }
            else
            {
                ShopItem shopItem = GameController.I.shopC.GetShopItemFromName(itemNames[i]);
                itemRarities[i] = shopItem ? (byte)shopItem.GetRarityByWorldIndex(WorldController.I.currentWorldIndex, false) : (byte)Upgrade.Rarity.common;
            }
        }

        if (upgradeCount == 0 && modNames.Length == 0 && itemNames.Length == 0) { return; }

        Ship ship = GetComponent<Ship>();

        // Fill the crate already on board, if one is still closed
        LootBox[] lootBoxes = ship.packagesParent.GetComponentsInChildren<LootBox>();
        for (int i = 0; i < lootBoxes.Length; i++)
        {
            if (!lootBoxes[i].isOpen)
            {
                lootBoxes[i].photonView.RPC("AddLootSynced", RpcTarget.All, rarities, types, effects, modNames, itemNames, itemRarities);
                return;
            }
        }

        // Otherwise spawn a new crate carrying the loot; LootBoxInstantiation unpacks it on every client
        GameObject prefab = (pirate && pirateLootBoxPrefab) ? pirateLootBoxPrefab : lootBoxPrefab;
        object[] data = new object[] { rarities, types, effects, modNames, itemNames, itemRarities };
        PhotonNetwork.InstantiateRoomObject(prefab.name, ship.packagesParent.position, Quaternion.identity, 0, data);
    }
}
