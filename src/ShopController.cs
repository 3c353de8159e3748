/*
 * Holds the shop's item catalogue and builds the stock a run draws from. On Start the stock is
 * rolled from the catalogue, and every catalogue prefab is registered with the networking prefab
 * pool. Rolling and shuffling use the seeded shop generator, swap picks use the current-mission
 * generator, and the other random pickers use UnityEngine.Random. Pickers filter the stock by
 * world index and slot type, while name lookup searches the catalogue and then the skill items.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopController : MonoBehaviour
{
    [Header("Inventory management")]
    [Tooltip("Whether displayed items are removed from available inventory once players leave the shop")]
    public bool itemsOnlyAppearOnce = true;
    [Tooltip("Whether items will appear in a random order, or the order in which they're in allItems array")]
    [SerializeField] private bool randomizeItemOrder = true;

    [Header("Shop Items")]
    public ShopItem[] allItems = null;

    [Header("Skill Items")]
    public ShopItem[] skillItems = null;

    [Header("Packages")]
    public GameObject shopItemPackageCommon = null;
    public GameObject shopItemPackageUncommon = null;
    public GameObject shopItemPackageRare = null;
    public GameObject shopItemPackageEpic = null;
    public GameObject shopItemPackageLegendary = null;

    [Header("Debug")]
    [ReadOnly] public List<ShopItem> allItemsInStock = new List<ShopItem>();
    [ReadOnly] public int amountSpentThisRun = 0;
    [ReadOnly] public int itemsPurchasedThisRun = 0;

    private void Start()
    {
        PopulateStartingInventory();
        AddInteractablesToNetworkingPrefabPool();
    }

    public void PopulateStartingInventory()
    {
        // The stock is cleared first, so calling this again rebuilds it instead of appending to
        // it.
        allItemsInStock.Clear();

        foreach (ShopItem item in allItems)
        {
            if (item && item.appearsInShop) {
                // && binds tighter than ||, so an item passes when it needs no reward, or when its
                // reward is both unlocked and active.
                if (!item.rewardRequiredToUnlock || AchievementController.I.CheckIfRewardUnlocked(item.rewardRequiredToUnlock) && AchievementController.I.CheckIfRewardIsActive(item.rewardRequiredToUnlock))
                {
                    // The inclusion roll runs only for items that passed the earlier checks, so
                    // changing which rewards are active changes how many shop draws happen and
                    // shifts every later draw, including the shuffle.
                    if (RarityCheck(item))
                    {
                        allItemsInStock.Add(item);
                    }
                }
            }
        }

        if (randomizeItemOrder)
        {
            allItemsInStock = RandomizeItems(allItemsInStock);
        }
    }

    private bool RarityCheck(ShopItem itemToCheck)
    {
        bool itemIsInStock = false;

        // An item with probabilityOfInclusion 0.25 is stocked when the draw is at most 0.25.
        if(SeedRandom.Value(SeedRandom.Generator.shop) <= itemToCheck.probabilityOfInclusion)
        {
            itemIsInStock = true;
        }

        return itemIsInStock;
    }

    private List<ShopItem> RandomizeItems(List<ShopItem> oldList)
    {
        // No copy is made: the list passed in is shuffled in place and the same instance is
        // returned.
        List<ShopItem> newList = oldList;

        // Walks from the last index down to 1, swapping each slot with one drawn between 0 and i +
        // 1 from the shop generator; four items take three draws.
        for (int i = newList.Count - 1; i > 0; i--)
        {
            int swapIndex = SeedRandom.Range(SeedRandom.Generator.shop, 0, i + 1);
            ShopItem tempItem = newList[i];
            newList[i] = newList[swapIndex];
            newList[swapIndex] = tempItem;
        }

        return newList;
    }

    public GameObject GetShopItemPackageByRarity(Upgrade.Rarity rarity)
    {
        switch (rarity)
        {
            case Upgrade.Rarity.common:
                return shopItemPackageCommon;
            case Upgrade.Rarity.uncommon:
                return shopItemPackageUncommon;
            case Upgrade.Rarity.rare:
                return shopItemPackageRare;
            case Upgrade.Rarity.epic:
                return shopItemPackageEpic;
            case Upgrade.Rarity.legendary:
                return shopItemPackageLegendary;
            default:
                Debug.LogError("Upgrade type not recognized: " + rarity);
                return null;
        }
    }

    private void AddInteractablesToNetworkingPrefabPool()
    {
        List<GameObject> interactablesPrefabs = new List<GameObject> { };
        
        // Every catalogue item's prefab is registered, including items not rolled into stock; null
        // catalogue entries are skipped.
        for(int i = 0; i < allItems.Length; i++)
        {
            if (allItems[i]) { interactablesPrefabs.Add(allItems[i].interactablePrefab); }
        }

        NetworkingController.I.prefabPool.AddInteractablesToPrefabPool(interactablesPrefabs);
    }

    public ShopItem GetShopItemFromName(string itemName)
    {
        // A null or empty name returns null without logging.
        if(itemName == "" || itemName == null) { return null; }

        // The first match by asset name wins, and the catalogue is searched before the skill
        // items, so a name found in both returns the catalogue entry.
        for (int i = 0; i < allItems.Length; i++)
        {
            if (allItems[i] && allItems[i].name == itemName)
            {
                return allItems[i];
            }
        }

        for(int i = 0; i < skillItems.Length; i++)
        {
            if (skillItems[i].name == itemName)
            {
                return skillItems[i];
            }
        }

        Debug.LogError("Couldn't find shop item in all items list: " + itemName);
        return null;
    }

    public ShopItem GetRandomItemByWorldIndex(int worldIndex)
    {
        // An empty stock, or no stocked item available at this world, returns null.
        if (allItemsInStock.Count > 0)
        {
            List<ShopItem> itemsAvailableAtWorld = new List<ShopItem> { };
            for (int s = 0; s < GameController.I.shopC.allItemsInStock.Count; s++)
            {
                if (GameController.I.shopC.allItemsInStock[s].CheckIfAvailableAtWorldIndex(worldIndex))
                {
                    itemsAvailableAtWorld.Add(GameController.I.shopC.allItemsInStock[s]);
                }
            }

            if(itemsAvailableAtWorld.Count > 0)
            {
                // Draws from UnityEngine.Random rather than SeedRandom.
                int randomIndex = Random.Range(0, itemsAvailableAtWorld.Count);
                return itemsAvailableAtWorld[randomIndex];
            }
        }

        return null;
    }

    public ShopItem GetRandomSkillItem(ShopItem skillToExclude = null)
    {
        // Works on a copy, so excluding a skill leaves skillItems intact; Remove drops only the
        // first matching entry, and at least one item must remain to pick from.
        List<ShopItem> availableSkillItems = new List<ShopItem>(skillItems);

        if (skillToExclude)
        {
            availableSkillItems.Remove(skillToExclude);
        }

        int randomIndex = Random.Range(0, availableSkillItems.Count);
        return availableSkillItems[randomIndex];
    }

    /// <summary>
    /// Get a random interactable on the player's ship that can be swapped with new upgrades
    /// </summary>
    public Interactable GetRandomSwappableFromID()
    {
        if (GameController.I.variables.playerShip != null)
        {
            // Get an array of each of the ship's interactable slots 
            InteractableSlot[] interactableSlots = GameController.I.variables.playerShip.GetComponentsInChildren<InteractableSlot>();

            // Create a list of swappable interactables from the interactableSlots array
            List<Interactable> allSwappableInteractables = new List<Interactable>();
            for (int s = 0; s < interactableSlots.Length; s++)
            {
                // Only slots holding an interactable are candidates; with no player ship or no
                // filled slot the method returns null.
                if (interactableSlots[s].interactableInSlot != null)
                {
                    allSwappableInteractables.Add(interactableSlots[s].interactableInSlot);
                }
            }

            // Get a random index from the list above
            if (allSwappableInteractables.Count > 0)
            {
                int randomIndex = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, allSwappableInteractables.Count);
                return allSwappableInteractables[randomIndex];
            }
        }

        return null;
    }

    /// <summary>
    /// Gets a random swappable interactable that COULD be swapped TO (i.e. is allowed to be in that slot and exists in the stock of random ShopItems generated for this shop)
    /// </summary>
    /// <param name="worldIndex">Index of current world</param>
    /// <param name="type">Type of swappable interactable</param>
    public ShopItem GetRandomSwappableToItem(int worldIndex, InteractableSlot.Type type)
    {
        if(allItemsInStock.Count > 0) {

            List<ShopItem> availableSwappableItems = new List<ShopItem> { };
            for (int s = 0; s < GameController.I.shopC.allItemsInStock.Count; s++)
            {
                // Candidates must match the requested slot type and be available at the given
                // world index.
                if (GameController.I.shopC.allItemsInStock[s].type == type && GameController.I.shopC.allItemsInStock[s].CheckIfAvailableAtWorldIndex(worldIndex))
                {
                    availableSwappableItems.Add(GameController.I.shopC.allItemsInStock[s]);
                }
            }

            if(availableSwappableItems.Count > 0)
            {
                // Draws from the current-mission generator, unlike the stock rolls, which use the
                // shop generator.
                int randomIndex = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, availableSwappableItems.Count);
                return availableSwappableItems[randomIndex];
            }
        }

        return null;
    }

}
