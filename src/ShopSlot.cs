/*
 * A dispenser that offers one shop item, showing its model, price, rarity effects and a stats
 * panel, and that handles purchase and return. The master client picks a starting item in Start
 * and passes it to UpdateCurrentItem. UpdateCurrentItem acts only on the slot view's owner and
 * broadcasts UpdateCurrentItemSynced, which rebuilds the visuals on every client and sets
 * currentItem last. When ChangeInteractableStateSynced switches to inUse, an empty slot takes back
 * a carried shop package of its type; otherwise the item is bought if the balance covers the
 * rarity price. Balances change only on the master, and the shop controller's shared stock list is
 * shuffled and pruned here.
 */
using FMODUnity;
using Photon.Pun;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopSlot : Dispenser
{
    [Header("Shop")]
    public InteractableSlot.Type type;
    [SerializeField] Transform itemPosition;
    [SerializeField] GameObject[] rarityParticleFX;
    public ParticleSystem rerollParticleFX;
    [SerializeField] Animator shopKeeperAnim;

    [Header("Shop Price Panel")]
    [SerializeField] Text itemPriceText;
    [SerializeField] Image panelColorImage;

    [Header("SFX")]
    [EventRef][Tooltip("Sound played when an item is purchased")] public string purchaseSound;
    [EventRef][Tooltip("Sound played when an item is returned")] public string returnedSound;
    [EventRef][Tooltip("Sound played when a player doesn't have enough money to buy an item")] public string cantPurchaseSound;

    [Header("Shop Item Panel")]
    [SerializeField] Transform namePanelPosition;
    [SerializeField] GameObject shopItemPanel;
    [SerializeField] Image nameBackground;
    [SerializeField] TMP_Text nameText;
    [SerializeField] TMP_Text descriptionText;
    [SerializeField] TMP_Text healthText;
    [SerializeField] TMP_Text capacityText;
    [SerializeField] GameObject cooldownPanel;
    [SerializeField] TMP_Text cooldownText;
    [SerializeField] GameObject damagePanel;
    [SerializeField] TMP_Text damageText;
    [SerializeField] GameObject AOEIcon;
    [SerializeField] GameObject ricochetIcon;
    [SerializeField] GameObject weakenIcon;
    [SerializeField] GameObject fireIcon;
    [SerializeField] GameObject slowIcon;
    [SerializeField] GameObject armorPanel;
    [SerializeField] TMP_Text armorText;

    [Header("Shop Debug")]
    [ReadOnly][Tooltip("The item currently available to purchase from this interactable")] public ShopItem currentItem;
    [SerializeField] Upgrade.Rarity currentItemRarity;
    [ReadOnly][Tooltip("The model of the item currently available in this interactable")]
    [SerializeField] GameObject itemModel;
    /// <summary>
    /// Built from the item prefab and rarity, then overwritten with the values sent by the slot
    /// owner; these stats are displayed and packed into purchased packages.
    /// </summary>
    [SerializeField] InteractableStats interactableStats;

    //Components
    Camera cam;

    public override void Start()
    {
        base.Start();

        cam = Camera.main;

        // Only the master picks, because the result reaches other clients through the synced
        // update.
        if (PhotonNetwork.IsMasterClient)
        {
            ShopItem newItem = GetStartingItem();
            UpdateCurrentItem(newItem);
        }

        // Items that may appear only once leave the stock as soon as a slot shows them, so later
        // slots and rerolls cannot draw them again. This acts only if currentItem is already set
        // on this client at this point.
        if (GameController.I.shopC.itemsOnlyAppearOnce && currentItem && GameController.I.shopC.allItemsInStock.Contains(currentItem) && !currentItem.canAppearMultipleTimes)
        {
            GameController.I.shopC.allItemsInStock.Remove(currentItem);
        }

        if (currentItem)
        {
            Color panelColor = Color.white;

            //Assign panel color
            if (currentItemRarity == Upgrade.Rarity.common)
            {
                panelColor = GameController.I.upgradeC.commonColor;
            }
            else if (currentItemRarity == Upgrade.Rarity.uncommon)
            {
                panelColor = GameController.I.upgradeC.uncommonColor;
            }
            else if (currentItemRarity == Upgrade.Rarity.rare)
            {
                panelColor = GameController.I.upgradeC.rareColor;
            }
            else if (currentItemRarity == Upgrade.Rarity.epic)
            {
                panelColor = GameController.I.upgradeC.epicColor;
            }
            else if (currentItemRarity == Upgrade.Rarity.legendary)
            {
                panelColor = GameController.I.upgradeC.legendaryColor;
            }
            else
            {
                Debug.LogError("Shop item rarity not recognized");
            }

            // Keeps the image's own alpha and takes only the rarity hue.
            panelColor.a = panelColorImage.color.a;
            panelColorImage.color = panelColor;
        }
        else
        {
            // An empty slot keeps whatever panel color it had.
            Debug.Log("Shop slot type not recognized");
        }
    }

    public override bool PlayerCanInteract(PlayerController player)
    {
        bool canInteract = base.PlayerCanInteract(player);

        // An empty slot is normally not usable, but the carried-package check below can switch
        // this back on.
        if(currentItem == null)
        {
            canInteract = false;
        }

        //Send an item back to the shop only if it's of the correct type
        if (player.packageBeingCarried)
        {
            // With a shop package in hand, the result is decided here alone: it is true only for
            // an empty slot whose type matches the item's. A gun package can go back to an empty
            // gun slot but not to an interactable slot, and a filled slot refuses it. Other
            // package types keep the earlier result.
            if (player.packageBeingCarried.packageType == Package.Type.shopItem)
            {
                if (currentItem == null)
                {
                    if (((ShopItemPackage)player.packageBeingCarried).shopItem.type == type)
                    {
                        canInteract = true;
                    }
                    else
                    {
                        canInteract = false;
                    }
                }
                else
                {
                    canInteract = false;
                }
            }   
        }

        return canInteract;
    }

    public override bool ShouldDropPackage(Character character)
    {
        bool drop = base.ShouldDropPackage(character);

        //Don't let players drop a package in an empty slot
        if (character.packageBeingCarried && character.packageBeingCarried.packageType == Package.Type.shopItem && currentItem == null)
        {
            // Keeping the package carried means the return check in ChangeInteractableStateSynced
            // can still find it on the player.
            drop = false;
        }

        return drop;
    }

    /// <summary>
    /// Runs on every client. A switch into inUse either returns a carried package or attempts a
    /// purchase, and the slot is then deactivated. The balance check reads each client's own wallet
    /// view, while PurchaseItem changes balances only on the master.
    /// </summary>
    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        base.ChangeInteractableStateSynced(characterPhotonViewId,  toStateIndex);

        if (toStateIndex == (int)State.inUse)
        {
            PlayerController player = null;
            if (characterPhotonViewId >= 0)
            {
                player = PhotonView.Find(characterPhotonViewId).GetComponent<PlayerController>();
            }

            // Return is chosen only when the slot is empty and the player holds a shop package;
            // every other case goes to the purchase path.
            if(currentItem == null && player.packageBeingCarried && player.packageBeingCarried.packageType == Package.Type.shopItem)
            {
                ReturnItem(player);
            }
            else
            {
                if(currentItem == null)
                {
                    Debug.LogError("Trying to buy an item from an empty interactable");
                    // This early exit skips the Deactivate call below.
                    return;
                }

                if (GameController.I.walletC.GetPlayerBalance(player.playerId) >= currentItem.GetPriceByRarity(currentItemRarity))
                {
                    PurchaseItem(player);
                }
                else
                {
                    ShowInsufficientFundsWarning();
                }
            }

            Deactivate();
        }
    }

    public override Ship ship
    {
        // Shop slots report the player's ship as their ship.
        get { return GameController.I.variables.playerShip; }
    }

    public ShopItem GetStartingItem()
    {
        //Pick a random item if there isn't a corresponding demo gun
        if(GameController.I.shopC.allItemsInStock.Count <= 0)
        {
            // With an empty stock every caller gets null, so the slot stays empty and the reroller
            // sends a null name.
            Debug.Log("Couldn't fill shop slot - no items in stock");
            return null;
        }

        // Demo mode ignores stock, type filter and world index. Gun slots get the fixed challenge
        // gun. Other slots get the first challenge interactable unless a sibling already shows it,
        // in which case they get the second.
        if (DemoController.I.demoModeEnabled)
        {
            if (type == InteractableSlot.Type.gun)
            {
                return DemoController.I.challengeShopGun;
            }
            else
            {
                if(!CheckIfItemIsInAnotherSlot(DemoController.I.challengeShopInt1))
                {
                    return DemoController.I.challengeShopInt1;
                }
                else
                {
                    return DemoController.I.challengeShopInt2;
                }       
            }
            
        }

        // RandomizeItems reorders the shop controller's own stock list and returns it, so the
        // stock order changes with each pick. The first shuffled item that matches this slot's
        // type, is available at the current world index and is not shown by a sibling wins; the
        // result is null if none does.
        List<ShopItem> randomizedItemList = RandomizeItems(GameController.I.shopC.allItemsInStock);

        ShopItem nextItem = null;

        for (int i = 0; i < randomizedItemList.Count; i++)
        {
            if (randomizedItemList[i].type == type && randomizedItemList[i].CheckIfAvailableAtWorldIndex(WorldController.I.currentWorldIndex))
            {
                if(!CheckIfItemIsInAnotherSlot(randomizedItemList[i]))
                {
                    nextItem = randomizedItemList[i];
                    break;
                }
            }
        }

        if (nextItem == null)
        {
            Debug.Log("Couldn't find suitable item for shop slot");
        }

        return nextItem;
    }

    List<ShopItem> RandomizeItems(List<ShopItem> oldList)
    {
        // This is the same list object, not a copy, so the shuffle happens in place on the
        // caller's list.
        List<ShopItem> randomizedList = oldList;

        // Walks from the end, swapping each position with one at or before it. With 3 items, i = 2
        // draws from 0..2, i = 1 draws from 0..1, and index 0 keeps what remains. A list of 0 or 1
        // items comes back unchanged.
        for (int i = randomizedList.Count - 1; i > 0; i--)
        {
            // Generate a random index less than or equal to 'i'
            int randomIndex = SeedRandom.Range(SeedRandom.Generator.shop, 0, i + 1);

            // Swap the item at i with the element at randomIndex
            ShopItem temp = randomizedList[i];
            randomizedList[i] = randomizedList[randomIndex];
            randomizedList[randomIndex] = temp;
        }

        return randomizedList;
    }

    /// <summary>
    /// Filled on first use with every ShopSlot under this slot's parent, this one included, and
    /// refilled only while it is empty.
    /// </summary>
    List<ShopSlot> otherShopSlots = new List<ShopSlot>();
    bool CheckIfItemIsInAnotherSlot(ShopItem item)
    {
        if(otherShopSlots.Count <= 0)
        {
            otherShopSlots = new List<ShopSlot>(transform.parent.GetComponentsInChildren<ShopSlot>());
        }
        
        if(otherShopSlots.Count > 0)
        {
            for (int i = 0; i < otherShopSlots.Count; i++)
            {
                // Compares items by reference and skips this slot itself.
                if (otherShopSlots[i] != this && otherShopSlots[i].currentItem == item)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void UpdateCurrentItem(ShopItem newItem)
    {
        // Only the owner of this slot's view builds and broadcasts the item; on other callers this
        // does nothing, which is why every client can call it from the reroller RPC.
        if (photonView.IsMine)
        {
            Upgrade.Rarity newRarity = Upgrade.Rarity.common; //default to common rarity
            InteractableStats newStats = null;
            object[] stats = null;
            
            if (newItem != null)
            {
                // Rarity comes from the item's setting for the current world index, and demo mode
                // overrides it with a fixed rarity per slot kind.
                newRarity = newItem.GetRarityByWorldIndex(WorldController.I.currentWorldIndex);

                if (DemoController.I.demoModeEnabled)
                {
                    if (type == InteractableSlot.Type.gun)
                    {
                        newRarity = DemoController.I.shopGunRarity;
                    }
                    else
                    {
                        newRarity = DemoController.I.shopIntRarity;
                    }
                }

                newStats = InteractableStats.CreateInteractableStatsInstance(newItem.interactablePrefab.name, newRarity, true);
                // The order here (type, maxHealth, capacity, cooldown, damage, armor) and the
                // boxed types must match the casts in UpdateCurrentItemSynced, since unboxing an
                // object to a different type throws.
                stats = new object[]
                {
                    (byte)newStats.type, newStats.maxHealth, (byte)newStats.capacity, newStats.cooldown, newStats.damage, (byte)newStats.armor
                };
            }
            // A null item is sent with common rarity and no stats.
            photonView.RPC("UpdateCurrentItemSynced", RpcTarget.All, newItem != null ? newItem.name : "", (byte)newRarity, stats);   
        }
    }

    [PunRPC]
    void UpdateCurrentItemSynced(string newItemName, byte rarityByte, object[] stats)
    {
        // Runs on every client, and PurchaseItem and ReturnItem also call it directly. A name with
        // no matching item empties the slot in the else branch.
        ShopItem newItem = GameController.I.shopC.GetShopItemFromName(newItemName);

        if (newItem)
        {
            if (itemModel != null)
            {
                // Destroys the previous model before the new one is spawned under the contents
                // indicator.
                RemoveItemModel();
            }

            Upgrade.Rarity itemRarity = (Upgrade.Rarity)rarityByte;
            currentItemRarity = itemRarity;
            // Each client builds stats from the prefab and rarity, then replaces the values with
            // the owner's when stats are given, so every client displays the owner's numbers.
            // Without stats the locally built values stay.
            interactableStats = InteractableStats.CreateInteractableStatsInstance(newItem.interactablePrefab.name, itemRarity, false);

            //Sync interactable stats based on host
            if (stats != null)
            {
                byte newType = (byte)stats[0];
                interactableStats.type = (InteractableSlot.Type)newType;
                interactableStats.maxHealth = (int)stats[1];
                interactableStats.capacity = (byte)stats[2];
                interactableStats.cooldown = (float)stats[3];
                interactableStats.damage = (float)stats[4];
                interactableStats.armor = (byte)stats[5];
            }

            itemPriceText.text = "$" + newItem.GetPriceByRarity(itemRarity).ToString();
            nameText.text = LocalizationController.I.GetLocalizedValue(newItem.itemNameKey).ToUpper();
            descriptionText.text = LocalizationController.I.GetLocalizedValue(newItem.descriptionKey);

            ToggleRarityParticles(true, itemRarity);
            // Parented under dispenserContentsIndicator so that GrowObject animates the model
            // together with it.
            GameObject newItemModel = Instantiate(newItem.model, itemPosition.position, itemPosition.rotation, dispenserContentsIndicator.transform);
            itemModel = newItemModel;
            dispenserContentsIndicator.GetComponent<GrowObject>().GrowGameObject();

            //Give it name panel color
            nameBackground.color = GameController.I.upgradeC.GetUpgradeColor(interactableStats.rarity);

            //Show info panel stats
            healthText.text = interactableStats.maxHealth.ToString();
            
            //Show armor only if it's nonzero
            if(interactableStats.armor > 0)
            {
                armorText.text = interactableStats.armor.ToString();
                armorPanel.SetActive(true);
            }
            else
            {
                armorPanel.SetActive(false);
            }
            
            capacityText.text = interactableStats.capacity.ToString();
            cooldownText.text = interactableStats.cooldown.ToString();
            damageText.text = interactableStats.damage.ToString();

            //Gun Stats
            AOEIcon.SetActive(false);
            fireIcon.SetActive(false);
            ricochetIcon.SetActive(false);
            weakenIcon.SetActive(false);
            slowIcon.SetActive(false);

            // All icons were reset just above, so icons from a previous item don't remain. Only
            // the first projectile of a gun prefab decides which icons show, and items without a
            // Gun show none.
            Gun gun = newItem.interactablePrefab.GetComponent<Gun>();
            if(gun != null)
            {
                if(gun.projectiles.Length > 0 && gun.projectiles[0] != null)
                {
                    Projectile projectile = gun.projectiles[0].GetComponent<Projectile>();
                    if (projectile)
                    {
                        if (projectile.aoedamage)
                        {
                            AOEIcon.SetActive(true);
                        }
                        if (projectile.alwaysCausesFire)
                        {
                            fireIcon.SetActive(true);
                        }
                        if (projectile is RicochetProjectile)
                        {
                            ricochetIcon.SetActive(true);
                        }
                        if (projectile.causesVulnerability)
                        {
                            weakenIcon.SetActive(true);
                        }
                        if (projectile.causesSlow)
                        {
                            slowIcon.SetActive(true);
                        }
                    }
                }   
            }

            // Exactly one upgrade flag must be set: cooldown only shows the cooldown panel, and
            // damage only shows the damage panel. Any other combination logs an error and leaves
            // both panels as they were.
            InteractableUpgrade interactableUpgrade = newItem.interactablePrefab.GetComponent<InteractableUpgrade>();

            //Only display one type of stat (cooldown or damage) to prevent confusion
            if (interactableUpgrade.canUpgradeCooldown && !interactableUpgrade.canUpgradeDamage)
            {
                cooldownPanel.SetActive(true);
                damagePanel.SetActive(false);
            }
            else if (!interactableUpgrade.canUpgradeCooldown && interactableUpgrade.canUpgradeDamage)
            {
                cooldownPanel.SetActive(false);
                damagePanel.SetActive(true);
            }
            else
            {
                Debug.LogError("Interactable can upgrade both cooldown and damage, can't display both: " + newItem);
            }

            dispenserContentsIndicator.SetActive(true);
        }
        else
        {
            // For an empty slot the price shows a dash, rarity falls back to common and no rarity
            // particles play. The description and stats texts keep their last values, but the item
            // panel stays hidden while currentItem is null.
            itemPriceText.text = "-";
            nameText.text = "";
            currentItemRarity = Upgrade.Rarity.common;

            ToggleRarityParticles(false, Upgrade.Rarity.common);

            if (itemModel)
            {
                RemoveItemModel();
            }
        }

        // Set last, so code that reads currentItem sees the new item only after its visuals exist.
        currentItem = newItem;
    }

    void RemoveItemModel()
    {
        if (!itemModel) return;

        Destroy(itemModel);
        itemModel = null;
    }

    void ShowInsufficientFundsWarning()
    {
        AudioController.I.PlayOneShot(cantPurchaseSound, transform, Ship.Type.none);
        // The price text needs an Animator with a Warning trigger.
        itemPriceText.GetComponent<Animator>().SetTrigger("Warning");
    }

    void PurchaseItem(PlayerController player)
    {
        if (currentItem && GameController.I.walletC.GetPlayerBalance(player.playerId) >= currentItem.GetPriceByRarity(currentItemRarity))
        {
            //Achievements
            if (player.photonView.IsMine)
            {
                AchievementController.I.list.PurchaseSomethingInShop(currentItem.GetPriceByRarity(currentItemRarity));
            }

            //Consume money
            if (PhotonNetwork.IsMasterClient)
            {
                GameController.I.walletC.SetPlayerBalance(player.playerId, GameController.I.walletC.GetPlayerBalance(player.playerId) - currentItem.GetPriceByRarity(currentItemRarity));
            }

            //Progress tracker
            GameController.I.shopC.itemsPurchasedThisRun++;
            // The price is read before the slot is cleared at the end. SpawnPackage next relies on
            // currentItem, currentItemRarity and interactableStats still holding the bought item.
            GameController.I.shopC.amountSpentThisRun += currentItem.GetPriceByRarity(currentItemRarity);

            //Spawn Package
            SpawnPackage();

            AudioController.I.PlayOneShot(purchaseSound, transform, Ship.Type.none);

            //VFX
            if (player.moneyParticles)
            {
                player.moneyParticles.Play();
            }

            //Shopkeeper reaction
            if (shopKeeperAnim != null)
            {
                shopKeeperAnim.SetBool("isVictoryDancing", true);
            }

            // Resets the dance flag after half a second, whether or not an animator is set.
            Invoke("DisableVictoryDance", 0.5f);

            //Remove from pool if it can't appear multiple times
            if (currentItem && GameController.I.shopC.allItemsInStock.Contains(currentItem) && !currentItem.canAppearMultipleTimes)
            {
                // Covers single-appearance items that were not removed in Start, such as ones
                // placed by a reroll or a return.
                GameController.I.shopC.allItemsInStock.Remove(currentItem);
            }

            // Each client clears its own slot by calling this directly rather than through an RPC,
            // because every client runs PurchaseItem from the synced state change.
            UpdateCurrentItemSynced("", 0, null);
        }
    }

    void DisableVictoryDance()
    {
        if (shopKeeperAnim != null)
        {
            shopKeeperAnim.SetBool("isVictoryDancing", false);
        }
    }

    public override void SpawnPackage()
    {
        // Only the slot's view owner spawns, so a purchase that every client processes yields one
        // networked package.
        if (!photonView.IsMine) return;

        //Spawn the package object controlled by the master client
        GameObject packagePrefab = GameController.I.shopC.GetShopItemPackageByRarity(currentItemRarity);

        object[] interactableData = null;
        if(currentItem != null && interactableStats != null)
        {
            // Unlike the slot's stats array, this data starts with the item name and carries
            // rarity instead of type.
            interactableData = new object[]
            {
                currentItem.name,
                (byte)interactableStats.rarity,
                interactableStats.maxHealth,
                (byte)interactableStats.capacity,
                interactableStats.cooldown,
                interactableStats.damage,
                (byte)interactableStats.armor
            };
        }

        //Spawn the package and grab it
        ShopItemPackage package = PhotonNetwork.Instantiate(packagePrefab.name, transform.position, Quaternion.identity, group: 0, data: interactableData).GetComponent<ShopItemPackage>();

        // The spawned package is handed straight to the character using the slot.
        if (characterUsingObject != null)
        {
            package.Pickup(characterUsingObject, this);
        }
        else
        {
            Debug.LogError("Spawning shop item with no character using shop slot");
        }
    }

    /// <summary>
    /// Called on every client from the synced state change, when the slot is empty and a shop
    /// package is expected in hand.
    /// </summary>
    void ReturnItem(PlayerController player)
    {
        //Check whether the slot is empty 
        if(currentItem != null)
        {
            return;
        }

        if (!player.packageBeingCarried || player.packageBeingCarried.packageType != Package.Type.shopItem)
        {
            Debug.LogError("Trying to return item but no shop item being carried");
        }
 
        ShopItemPackage package = player.packageBeingCarried as ShopItemPackage;
        if(!package)
        {
            Debug.LogError("No shop item package detected");
        }

        // The item is read before the package is dropped and destroyed.
        ShopItem returnedItem = package.shopItem;

        //Delete the held package
        player.packageBeingCarried.DropAndDestroy();

        AudioController.I.PlayOneShot(returnedSound, transform, Ship.Type.none);

        if (returnedItem)
        {
            //Copy the interactable stats
            interactableStats = package.interactableStats;
            // The slot now shows the package's own stats rather than freshly built ones, and
            // passes them in the same order and types as UpdateCurrentItem's stats array.
            object[] interactableData = null;

            if (interactableStats != null)
            {
                interactableData = new object[]
                {
                (byte)interactableStats.type,
                interactableStats.maxHealth,
                (byte)interactableStats.capacity,
                interactableStats.cooldown,
                interactableStats.damage,
                (byte)interactableStats.armor
                };
            }

            //Return item to shop
            UpdateCurrentItemSynced(returnedItem.name, (byte)interactableStats.rarity, interactableData);

            //Player Returning tracker
            GameController.I.shopC.itemsPurchasedThisRun--;
            // The price uses currentItemRarity, which the synced call just above set to the
            // returned package's rarity, so an epic return subtracts and refunds the epic price.
            // Moving these steps above that call would price the item at the slot's previous
            // rarity.
            GameController.I.shopC.amountSpentThisRun -= returnedItem.GetPriceByRarity(currentItemRarity);

            //Achievements
            if (player != null && player.photonView.IsMine)
            {
                AchievementController.I.list.ReturnSomethingToShop(returnedItem.GetPriceByRarity(currentItemRarity));
            }

            //Reimburse the player
            if (PhotonNetwork.IsMasterClient)
            {
                GameController.I.walletC.SetPlayerBalance(player.playerId, GameController.I.walletC.GetPlayerBalance(player.playerId) + returnedItem.GetPriceByRarity(currentItemRarity));
            }

            if (player.moneyParticles)
            {
                player.moneyParticles.Play();
            } 
        }
        else
        {
            Debug.LogError("Trying to return a shop item but no shop item detected");
        }
    }

    /// <summary>
    /// Indices 0 to 4 map common through legendary, so rarityParticleFX needs at least five entries
    /// when one is turned on. Every entry is switched off first, so passing false just clears them
    /// all.
    /// </summary>
    void ToggleRarityParticles(bool on, Upgrade.Rarity itemRarity)
    {
        //Clear all rarity particles
        for (int i = 0; i < rarityParticleFX.Length; i++)
        {
            rarityParticleFX[i].SetActive(false);
        }

        //Enable relevant particle
        if (on)
        {
            if(itemRarity == Upgrade.Rarity.common)
            {
                rarityParticleFX[0].SetActive(true);
            }
            else if(itemRarity == Upgrade.Rarity.uncommon)
            {
                rarityParticleFX[1].SetActive(true);
            }
            else if(itemRarity == Upgrade.Rarity.rare)
            {
                rarityParticleFX[2].SetActive(true);
            }
            else if(itemRarity == Upgrade.Rarity.epic)
            {
                rarityParticleFX[3].SetActive(true);
            }
            else if(itemRarity == Upgrade.Rarity.legendary)
            {
                rarityParticleFX[4].SetActive(true);
            }
            else
            {
                Debug.LogError("Item rarity not found: " + itemRarity);
            }
        }
    }

    public override void OnTriggerStay(Collider collision)
    {
        base.OnTriggerStay(collision);

        if (collision.gameObject.CompareTag("Player"))
        {
            // The item panel shows only while the slot holds an item, and it is re-anchored on
            // each physics step to namePanelPosition projected through the main camera.
            if (currentItem)
            {
                shopItemPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, namePanelPosition.position);
                shopItemPanel.SetActive(true);
            }
            else
            {
                shopItemPanel.SetActive(false);
            }
        }
    }

    public override void OnTriggerExit(Collider collision)
    {
        base.OnTriggerExit(collision);

        if (collision.gameObject.CompareTag("Player"))
        {
            shopItemPanel.SetActive(false);
        }
    }
}
