/*
 * Installs purchased shop items into a ship slot and keeps every client in step. A player carrying
 * a matching shop-item package calls Activate, which packs the item's stats and sends an RPC to
 * all clients. Only the master client instantiates the prefab as a room object, then sends its
 * view ID back to all clients in a second RPC. There each client parents the object, applies
 * skins, upgrades, stats and locks, retires any previous occupant and registers the new one with
 * the ship. Trigger callbacks keep each player's list of nearby slots and the swap panel current,
 * and purchaseCompleteEvent fires once the new interactable is in place.
 */
using FMODUnity;
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class InteractableSlot : MonoBehaviourPun
{
    /// <summary>
    /// Compared against the carried shop item's type, so an item only fits a slot with the same
    /// value.
    /// </summary>
    public enum Type
    {
        gun,
        interactable,
        megaweapon,
        none
    }

    [Header("Slot")]
    [Tooltip("The type of purchase that can fit in this slot")]
    public Type type = Type.interactable;
    [Tooltip("If this slot should always generate the same shop item, which item is it?")]
    public GameObject specificInteractablePrefabToSpawnInSlot;
    [Tooltip("If the interactable scale needs to be adjusted (e.g. multiplied by -1 on x axis for left gun)")]
    public Vector3 interactableScaleMultiplier = Vector3.one;
    [Tooltip("The particles that are played when object is purchased")]
    [SerializeField] ParticleSystem purchaseParticles;

    [Tooltip("Sound played when an interactable is installed in the slot")]
    [EventRef]
    public string interactableInstalledSound;
    [Tooltip("Position the player will be transported to when they purchase an item")]
    [SerializeField] Transform playerExitPosition;
    [Tooltip("Radius in which players will be teleported to the exit position if another player purchases an item in this slot. Prevents getting stuck behind items")]
    [SerializeField] float purchaseSafetyRadius = 3f;
    public Transform interactableHighlightPosition;

    [SerializeField] InteractableSlotItemSwapPanel swapPanel;

    [Header("Debug")]
    [Tooltip("The interactable currently in this slot, if any")]
    [ReadOnly] public Interactable interactableInSlot;
    [Tooltip("The player currently interacting with the slot, if any")]
    [ReadOnly] public PlayerController playerUsingSlot;

    /// <summary>
    /// Invoked at the end of every synced install on every client; by then interactableInSlot
    /// already refers to the new occupant.
    /// </summary>
    [HideInInspector] public UnityEvent purchaseCompleteEvent;

    Ship ship;

    private void OnEnable()
    {
        this.ship = GetComponentInParent<Ship>();
        this.interactableInSlot = GetComponentInChildren<Interactable>(); //In case the game level itself has pre-existing installed items that need to be identified
    }

    /// <summary>
    /// Rejects a missing player, the frozen, in-medbed, using-interactable and repairing states,
    /// and an empty hand. The carried package must be a shop item whose type equals this slot's
    /// type. For example, a player carrying a gun package at an interactable slot gets false.
    /// </summary>
    bool PlayerCanInteract(PlayerController player)
    {
        if (!player || player.characterState == Character.State.frozen || player.characterState == Character.State.inMedbed || player.characterState == Character.State.usingInteractable || player.characterState == Character.State.repairing || player.packageBeingCarried == null) return false;

        if (player.packageBeingCarried)
        {
            if (player.packageBeingCarried.packageType != Package.Type.shopItem) return false; //Make sure it's a shop item
            if ((player.packageBeingCarried as ShopItemPackage).shopItem.type != this.type) return false; //And make sure it matches the slot type
        }

        // Blocks replacing an occupant while a character is operating it.
        if(this.interactableInSlot != null && this.interactableInSlot.characterUsingObject != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Starts the networked install for the local buyer with purchase visuals on, then destroys the
    /// carried package.
    /// </summary>
    public void Activate(PlayerController player)
    {
        if(!player.packageBeingCarried || player.packageBeingCarried.packageType != Package.Type.shopItem)
        {
            Debug.LogError("Trying to use interactable slot but no shop package detected");
        }
        ShopItemPackage sip = (player.packageBeingCarried as ShopItemPackage);
        if(sip.shopItem.type != this.type)
        {
            Debug.LogError("Trying to add interactable to slot of incorrect type");
        }

        // Kept so the synced step can move this buyer to the exit position on this client.
        playerUsingSlot = player;
        PutInteractableInSlot(sip.shopItem, sip.interactableStats, true);
        player.packageBeingCarried.DropAndDestroy();
    }

    /// <summary>
    /// Sends the prefab name, which the master instantiates by resource name, and a flattened stats
    /// array; when stats is null no stats are sent and the prefab's own are left alone.
    /// </summary>
    public void PutInteractableInSlot(ShopItem item, InteractableStats stats, bool playPurchaseVisuals = false)
    {
        string itemName = item.interactablePrefab.name;
        object[] interactableStatData = null;
        if(stats != null)
        {
            // Enums go as bytes and are cast back from bytes on arrival; the index order (0 type,
            // 1 rarity, 2 variation, 3 maxHealth, 4 capacity, 5 cooldown, 6 damage, 7 armor) must
            // match the unpacking in PutInteractableInSlotSynced.
            interactableStatData = new object[] { (byte)stats.type, (byte)stats.rarity, stats.variationName, stats.maxHealth, stats.capacity, stats.cooldown, stats.damage, stats.armor };
        }

        this.photonView.RPC("SpawnInteractable", RpcTarget.All, itemName, interactableStatData, playPurchaseVisuals);
    }

    [PunRPC]
    private void SpawnInteractable(string itemName, object[] stats, bool playPurchaseVisuals)
    {
        if (!PhotonNetwork.IsMasterClient) return; //Only spawn interactables in from master client

        // The object is created at the slot's own position and rotation, and the synced step
        // reparents it under this slot.
        PhotonView interactableView = PhotonNetwork.InstantiateRoomObject(itemName, this.transform.position, this.transform.transform.rotation).GetPhotonView();

        // -1 tells the synced step that no view was produced; that step logs an error and ignores
        // it.
        int interactablePhotonID = -1;

        if (interactableView != null)
        {
            interactablePhotonID = interactableView.ViewID;
        }
        // A second round trip makes every client, the master included, run the same placement code
        // against the same view ID.
        this.photonView.RPC("PutInteractableInSlotSynced", RpcTarget.All, interactablePhotonID, stats, playPurchaseVisuals);
    }

    /// <summary>
    /// Runs on every client: retires any current occupant, adopts the object with the given view
    /// ID, configures it and notifies listeners. stats is either null or the eight-entry array
    /// built in PutInteractableInSlot.
    /// </summary>
    [PunRPC]
    public void PutInteractableInSlotSynced(int interactablePhotonID, object[] stats, bool playPurchaseVisuals)
    {
        if (interactablePhotonID == -1)
        {
            Debug.LogError("Trying to put null item into slot");
            return;
        }

        if(!ship) ship = this.GetComponentInParent<Ship>();

        //If there's already an interactable in the slot, destroy it
        if(interactableInSlot)
        {
            // The old occupant leaves the ship's list before its destruction begins.
            if (ship.interactables.Contains(interactableInSlot))
            {
                ship.interactables.Remove(interactableInSlot);
            }

            // Only the slot's owner runs these one-off side effects, so they are not repeated once
            // per client.
            if (this.photonView.IsMine)
            {
                if (interactableInSlot.interactableUpgrade)
                {
                    interactableInSlot.interactableUpgrade.EmptyUpgradeSlots(false);
                }

                if(interactableInSlot.interactableHealth && interactableInSlot.interactableHealth.currentRepairableHullDamage > 0)
                {
                    // Any repairable hull damage still held by the old occupant is repaired on the
                    // ship's health as the occupant leaves.
                    ship.health.RepairDamage(interactableInSlot.interactableHealth.currentRepairableHullDamage, true, true);
                }
                //End a character's interaction with the b4ox
                int characterUsingObjectID = -1;
                if (interactableInSlot.characterUsingObject != null)
                {
                    characterUsingObjectID = interactableInSlot.characterUsingObject.photonView.ViewID;
                }
                interactableInSlot.ChangeInteractableStateSynced(characterUsingObjectID, 0);
            }
            // Started on every client, but only the master actually destroys the networked object.
            StartCoroutine(DestroyOldInteractable(this.interactableInSlot));
        }

        // Resolves the master's view ID locally; every client finds the same object under that ID.
        Interactable newInteractable = PhotonView.Find(interactablePhotonID).GetComponent<Interactable>();

        //Try to move interactable into place
        newInteractable.transform.parent = this.transform;

        //Check for standard guns (since left guns have been flipped in x axis)
        if(ship && ship.shipType == Ship.Type.playerShip)
        {
            InteractableUpgrade newInteractableUpgrade = newInteractable.GetComponent<InteractableUpgrade>();

            newInteractableUpgrade.scaleHealthWithHullUnlessInstalledByPlayer = false;

            //Apply ship skin to interactable
            PlayerShipSkinController sController = ship.GetComponent<PlayerShipSkinController>();
            // Each material swapper on the new item takes the ship's current skin.
            ShipMaterialSwapper[] materialSwappers = newInteractable.GetComponentsInChildren<ShipMaterialSwapper>();
            if(materialSwappers != null && materialSwappers.Length != 0)
            {
                for (int i = 0; i < materialSwappers.Length; i++)
                {
                    //Note: ideally this would instead figure out which materials to swap based on the skins on the ship,
                    //but there was not enough time to do this for ship launch
                    materialSwappers[i].SwapMaterials(sController.currentSkin);
                }
            }

            //Apply upgrades to the new interactable if needed
            //Note: this effectively makes incremental ship upgrades much more expensive in MP,
            //but upgrades sync correctly
            if(PhotonNetwork.IsMasterClient && ScenarioController.I.currentScenario.upgradesAppliedToEveryInt != null && ScenarioController.I.currentScenario.upgradesAppliedToEveryInt.Length > 0)
            {
                // Only the master builds and loads the scenario's blanket upgrades.
                // upgradesAppliedToEveryInt[i] is paired with upgradeAppliedRarities[i], so two
                // type entries yield two upgrades, each with the rarity at the same index; the
                // rarities array needs at least as many entries as the types array.
                System.Collections.Generic.List<Upgrade> upgradesToEquip = new System.Collections.Generic.List<Upgrade>();
                for (int i = 0; i < ScenarioController.I.currentScenario.upgradesAppliedToEveryInt.Length; i++)
                {
                    Upgrade.Type type = (Upgrade.Type)ScenarioController.I.currentScenario.upgradesAppliedToEveryInt[i];
                    Upgrade newUpgrade = Upgrade.CreateUpgradeInstance((Upgrade.Rarity)ScenarioController.I.currentScenario.upgradeAppliedRarities[i], type, 0);

                    upgradesToEquip.Add(newUpgrade);
                }

                newInteractableUpgrade.LoadUpgradesIntoHolders(upgradesToEquip);
            }
        }

        if(newInteractable.gameObjectsToScale.Length > 0)
        {
            for (int i = 0; i < newInteractable.gameObjectsToScale.Length; i++)
            {
                newInteractable.gameObjectsToScale[i].localScale = this.interactableScaleMultiplier;
            }
        }

        //Set stats (e.g. if the player traded it in to the store)
        if(stats != null && newInteractable.interactableUpgrade)
        {
            // Unpacks in the order PutInteractableInSlot packed the array, reversing its byte
            // casts for the two enums.
            InteractableSlot.Type type = (InteractableSlot.Type)((byte)stats[0]);
            Upgrade.Rarity rarity = (Upgrade.Rarity)((byte)stats[1]);
            string variation = (string)stats[2];
            int maxHealth = (int)stats[3];
            int capacity = (int)stats[4];
            float cooldown = (float)stats[5];
            float damage = (float)stats[6];
            float armor = (float)stats[7];

            // A fresh stats instance for the sent variation and rarity then has the five sent
            // numbers written over it.
            InteractableStats newStats = InteractableStats.CreateInteractableStatsInstance(variation, rarity, true);
            newStats.maxHealth = maxHealth;
            newStats.capacity = capacity;
            newStats.cooldown = cooldown;
            newStats.damage = damage;
            newStats.armor = armor;

            newInteractable.interactableUpgrade.interactableStats = newStats;
        }

        //Lock it if needed
        //Do this usually as a safety if the store's mission doesn't set it properly
        if (GameController.I.missionC.currentMission && GameController.I.missionC.currentMission == GameController.I.missionC.shop)
        {
            newInteractable.isLockedForPlayers = true;
        }

        //Make it big, drop the current slot item, and make sure all relevant interactable references are set
        if (playPurchaseVisuals)
        {
            GrowObject grow = newInteractable.GetComponent<GrowObject>();
            if (grow)
            {
                grow.GrowGameObject();
            }
            if (this.purchaseParticles)
            {
                this.purchaseParticles.Play();
            }

            // The buyer is moved to the exit, and this slot is taken out of their nearby list so
            // it is no longer offered to them.
            if(playerUsingSlot)
            {
                playerUsingSlot.transform.position = playerExitPosition.position;
                playerUsingSlot.transform.rotation = playerExitPosition.rotation;
                if (playerUsingSlot.nearbyInteractableSlots.Contains(this))
                {
                    playerUsingSlot.nearbyInteractableSlots.Remove(this);
                }
            }

            TeleportNearbyPlayersToSafety();

            AudioController.I.PlayOneShot(interactableInstalledSound, this.transform, Ship.Type.playerShip);
            AnalyticsController.I.PurchaseShopItem(newInteractable.shopItem);

            // Items that may only appear once are taken out of the shop's stock list on each
            // client.
            if(GameController.I.shopC.allItemsInStock.Contains(newInteractable.shopItem) && !newInteractable.shopItem.canAppearMultipleTimes)
            {
                GameController.I.shopC.allItemsInStock.Remove(newInteractable.shopItem);
            }
        }

        // This runs after the player-ship skin step, so where both apply, the faction skin is the
        // one left on the materials.
        if (this.ship.faction != null && this.ship.faction.updateShipFaction)
        {
            ShipMaterialSwapper[] materialSwappers = newInteractable.GetComponentsInChildren<ShipMaterialSwapper>();
            if (materialSwappers != null && materialSwappers.Length != 0)
            {
                for (int i = 0; i < materialSwappers.Length; i++)
                {
                    //Note: ideally this would instead figure out which materials to swap based on the skins on the ship,
                    //but there was not enough time to do this for ship launch
                    materialSwappers[i].SwapMaterials(ship.faction.currentFaction.skin);
                }
            }
        }

        ship.interactables.Add(newInteractable);
        ship.RefreshInteractableSubLists();

        newInteractable.OnPurchase();

        this.interactableInSlot = newInteractable;
        // Cleared so a later install, including one started from another client, does not move
        // this player again.
        playerUsingSlot = null;

        // Listeners such as InteractableSlotCustomGunPosition run now, with interactableInSlot
        // already set.
        purchaseCompleteEvent.Invoke();
    }

    /// <summary>
    /// Acts on the master only. It sets the old item's state to unusable on every client, passing
    /// the ID of any character using it, and destroys it over the network. Every half second it
    /// then checks whether the object still exists (a destroyed Unity object compares equal to
    /// null). If it does, the master takes ownership and repeats the state change and destroy until
    /// the object is gone.
    /// </summary>
    IEnumerator DestroyOldInteractable(Interactable oldInteractable)
    {
        if (PhotonNetwork.IsMasterClient)
        { 
            int characterUsingObjectID = -1;
            if (oldInteractable.characterUsingObject != null)
            {
                characterUsingObjectID = oldInteractable.characterUsingObject.photonView.ViewID;
            }
            oldInteractable.photonView.RPC("ChangeInteractableStateSynced", RpcTarget.All, characterUsingObjectID, (byte)Interactable.State.unusable);
            PhotonNetwork.Destroy(oldInteractable.gameObject);

            yield return new WaitForSeconds(0.5f);

            while (oldInteractable != null)
            {
                //Try to transfer old interactable ownership in case the ship was seized
                if (oldInteractable != null)
                {
                    oldInteractable.photonView.TransferOwnership(PhotonNetwork.MasterClient);
                }
                yield return new WaitForSeconds(0.5f);
                //Safety: try again
                Debug.LogError("Interactable not destroyed first time, trying again: " + oldInteractable);

                int charID = -1;
                if (oldInteractable.characterUsingObject != null)
                {
                    charID = oldInteractable.characterUsingObject.photonView.ViewID;
                }
                oldInteractable.photonView.RPC("ChangeInteractableStateSynced", RpcTarget.All, charID, (byte)Interactable.State.unusable);
                PhotonNetwork.Destroy(oldInteractable.gameObject);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Each client moves only the players it owns, other than the buyer, that stand within
    /// purchaseSafetyRadius of the slot's origin. With the default radius of 3, a player 2.5 units
    /// away is moved to the exit and one 3.5 units away is not.
    /// </summary>
    private void TeleportNearbyPlayersToSafety()
    {
        if (GameController.I.variables.players.Length != 0)
        {
            for (int i = 0; i < GameController.I.variables.players.Length; i++)
            {
                PlayerController player = GameController.I.variables.players[i];

                if(player != null && player.gameObject.activeInHierarchy && player != this.playerUsingSlot && player.photonView.Owner == PhotonNetwork.LocalPlayer && Vector3.Distance(this.transform.position, player.transform.position) <= this.purchaseSafetyRadius)
                {
                    player.transform.position = playerExitPosition.position;
                    player.transform.rotation = playerExitPosition.rotation;
                }
            }
        }
    }

    /// <summary>
    /// Re-evaluated every physics step while a player stays inside. This keeps the nearby list
    /// current when the player picks up or drops a package without leaving the trigger.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            PlayerController player = other.GetComponent<PlayerController>();

            if (player)
            {
                if(PlayerCanInteract(player))
                {
                    if(!player.nearbyInteractableSlots.Contains(this))
                    {
                        player.nearbyInteractableSlots.Add(this);
                    }
                }
                else
                {
                    if(player.nearbyInteractableSlots.Contains(this))
                    {
                        player.nearbyInteractableSlots.Remove(this);
                    }
                }
                //If player has a new upgrade and a slot with an upgrade already in it
                if(this.interactableInSlot && !this.swapPanel.gameObject.activeInHierarchy && player.packageBeingCarried && player.packageBeingCarried.packageType == Package.Type.shopItem && PlayerCanInteract(player))
                {
                    // Shown only while hidden, so UpdatePanel runs once per showing rather than
                    // every step; it compares the carried package with the occupant's upgrade
                    // data.
                    swapPanel.UpdatePanel(player.packageBeingCarried as ShopItemPackage, this.interactableInSlot.interactableUpgrade);
                    swapPanel.gameObject.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Leaving removes the slot from the player's list and hides the swap panel; OnTriggerStay can
    /// show the panel again on re-entry.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            PlayerController player = other.GetComponent<PlayerController>();

            if (player)
            {
                if (player.nearbyInteractableSlots.Contains(this))
                {
                    player.nearbyInteractableSlots.Remove(this);
                }

                if(this.swapPanel.gameObject.activeInHierarchy)
                {
                    this.swapPanel.gameObject.SetActive(false);
                }
            }
        }
    }
}
