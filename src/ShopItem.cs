/*
 * Defines a ScriptableObject asset for one purchasable item: its slot type, localization keys,
 * model, prefab and shop settings. Each ShopItemRarity entry pairs a rarity with a price and an
 * inclusive range of world indexes. The methods scan these entries in array order to decide
 * whether the item is offered at a world index, which rarity it takes there and what a rarity
 * costs.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using EPOOutline;

[System.Serializable]
[CreateAssetMenu]
public class ShopItem : ScriptableObject
{
    [Header("Remember to add to 'all items' array in inventory")]
    public InteractableSlot.Type type;
    public string itemNameKey;
    public string descriptionKey;
    public Category category;
    public Reward rewardRequiredToUnlock;
    public GameObject model;
    public Sprite sprite;
    [SerializeField] ShopItemRarity[] availabilityByRarity; // specifics hardcoded data - see class


    [Header("Shop")]
    public bool appearsInShop = true;
    [Tooltip("Probability that the item appears in the shop's all items list (0 = never, 1 = always)"), Range(0f, 1f)] public float probabilityOfInclusion = 1f;
    [Tooltip("If this item has appeared during a run (at any rarity), can it appear again (at any rarity)")] public bool canAppearMultipleTimes = true;

    [Header("Gun")]
    public bool isAOEGun;

    [Header("Interactable")]
    public GameObject interactablePrefab;

    public enum ShipUpgradeType{
        none,
        repair,
        maxHealth,
        door
    }

    public enum Category{
        offensive,
        defensive,
        none
    }

    public bool CheckIfAvailableAtWorldIndex(int worldIndex){
        for(int i = 0; i < availabilityByRarity.Length; i++){
            // The range is inclusive at both ends, so a range of (1, 3) covers world indexes 1, 2
            // and 3.
            if(worldIndex >= availabilityByRarity[i].worldIndexAvailability.x && worldIndex <= availabilityByRarity[i].worldIndexAvailability.y){
                return true;
            }
        }

        return false;
    }

    public Upgrade.Rarity GetRarityByWorldIndex(int worldIndex, bool alwaysPickHighestRarity = false){
        List<Upgrade.Rarity> availableRarities = new List<Upgrade.Rarity>();
        // Collects the rarity of every matching entry in array order.
        for(int i = 0; i < availabilityByRarity.Length; i++){ // some items will have overlapping indexes where multiple rarities are available
            if(worldIndex >= availabilityByRarity[i].worldIndexAvailability.x && worldIndex <= availabilityByRarity[i].worldIndexAvailability.y){
                availableRarities.Add(availabilityByRarity[i].rarity);
            }
        }

        if(availableRarities.Count > 0){
            // "Highest" means the last matching entry in the array, so this depends on the entries
            // being listed from low to high rarity.
            if(alwaysPickHighestRarity){
                // pick highest listed rarity to spawn
                return availableRarities[availableRarities.Count-1];
            }
            else{
                // Random.Range with int arguments excludes the upper bound. With common at (0, 2)
                // and rare at (2, 5), world index 2 yields [common, rare] and picks index 0 or 1.
                int randomRarityIndex = Random.Range(0, availableRarities.Count);
                return availableRarities[randomRarityIndex];
            }
        }
        
        Debug.LogError("Trying to get item's rarity for world index but item isn't available at this index: " + worldIndex);
        // After logging, falls back to common when no entry covers the index.
        return Upgrade.Rarity.common;
    }

    public int GetPriceByRarity(Upgrade.Rarity rarity){
        // Returns the price of the first entry with a matching rarity, so a duplicate rarity's
        // later price is never read.
        for(int i = 0; i < availabilityByRarity.Length; i++){
            if(availabilityByRarity[i].rarity == rarity){
                return availabilityByRarity[i].price;
            }
        }

        Debug.LogError("Couldn't find price for: " + this + " at rarity: " + rarity);
        return 0;
    }
}

[System.Serializable]
public class ShopItemRarity{
    public Upgrade.Rarity rarity;
    public int price = 100;
    /// <summary>
    /// x is the minimum and y the maximum, both inclusive, compared against an integer world index.
    /// </summary>
    [Tooltip("Which world indexes this item is available to spawn at"), MinMax(-1, 5, ShowEditRange = true)] public Vector2 worldIndexAvailability = new Vector2(0, 5);
}
