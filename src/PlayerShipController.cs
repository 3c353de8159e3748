/*
 * Snapshots the player ship's state and restores it, either from its own saved fields or from
 * autosave data. SaveShipState copies interactable slots, upgrades, hull, loose packages and
 * lootbox contents, and crew into fields, and sets hasVariablesSaved. LoadShipState runs only on
 * the master client: it applies the hull locally, raises a Photon event so the other clients apply
 * the same hull values in NetworkingClient_EventReceived, then restores slots, upgrades, loot and
 * crew and flips the two flags back. LoadAutosaveData follows the same hull path but rebuilds
 * interactables, upgrades, crew and loot from the autosave lists. Slot and upgrade states are
 * matched to the ship by their index in GetComponentsInChildren order.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;

public class PlayerShipController : MonoBehaviour
{
    /// <summary>
    /// One entry per InteractableSlot, null for an empty slot, so index i maps back to the same
    /// slot on load.
    /// </summary>
    [ReadOnly][SerializeField] List<InteractableInSlotState> interactablesInSlots = new List<InteractableInSlotState>();
    [ReadOnly][SerializeField] List<InteractableUpgradeState> interactableUpgradeStates = new List<InteractableUpgradeState>();

    [Tooltip("Interactables currently selected for bot delegation. X = crewIndex, Y = interactable index")]
    [ReadOnly][SerializeField] List<CrewMember> crewAssignments = new List<CrewMember>();
    [HeaderAttribute("Saved Variables")]
    [Tooltip("Whether or not script is currently storing some saved variables that haven't been loaded")] 
    [ReadOnly] public bool hasVariablesSaved;
    [Tooltip("Whether or not the player's ship is currently using variables from the PlayerShipController")] 
    [ReadOnly] public bool variablesLoaded;

    [ReadOnly][SerializeField] float hullCurrentHealth;
    [ReadOnly][SerializeField] float hullRedDamage;
    [ReadOnly][SerializeField] float hullGreyDamage;
    [ReadOnly][SerializeField] int hullMaxHealth;
    [ReadOnly][SerializeField] LootboxAutosaveFile lootBoxContents;

    //some items can be bundled together
    [HideInInspector] public Ship _playership; //bootstrap set
    /// <summary>
    /// Fetches the ship from GameController the first time it is read, or again whenever the cached
    /// reference is null or destroyed.
    /// </summary>
    Ship playerShip
    {
        get
        {
            if (_playership == null)
            {
                _playership = GameController.I.variables.playerShip;
            }
            return _playership;
        }
    }

    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable so that only an enabled controller answers hull
        // events.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    public void SaveShipState()
    {
        interactablesInSlots = SaveInteractableSlotStates();
        interactableUpgradeStates = SaveInteractableUpgradeStates();
        SaveHullState();
        lootBoxContents = SaveLootBoxState();
        SaveCrewState();

        // The two flags are kept opposite: saving marks data pending, and LoadShipState marks it
        // consumed.
        hasVariablesSaved = true;
        variablesLoaded = false;
    }

    public void LoadShipState()
    {
        //only the host should set this. Can't use isMine because 2 clients will have this variable
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        if (hasVariablesSaved)
        {
            // host does it
            LoadHullStateFromEvent(hullCurrentHealth, hullRedDamage, hullGreyDamage, hullMaxHealth);

            object[] content = new object[] { hullCurrentHealth, hullRedDamage, hullGreyDamage, hullMaxHealth };

            // 2 clients does it
            PhotonNetwork.RaiseEvent(NetworkingController.I.loadHullState, content, RaiseEventOptions.Default, SendOptions.SendReliable);


            LoadInteractableSlotStates();
            LoadInteractableUpgradeStates();
            LoadLootBoxState(lootBoxContents);
            LoadCrewState();

            variablesLoaded = true;
            hasVariablesSaved = false;
        }
    }

    /// <summary>
    /// Hull is restored with no red damage and current health equal to max minus grey; for
    /// shipMaxHealth 100.4 and shipGreyDamage 20, current is 80.4 and max is rounded to 100.
    /// </summary>
    public void LoadAutosaveData(AutosavePersistentData data)
    {
        // host does this
        LoadHullStateFromEvent(data.shipMaxHealth - data.shipGreyDamage, 0, data.shipGreyDamage, (int)Mathf.Round(data.shipMaxHealth));

        // two clients do this
        float calcHealth = data.shipMaxHealth - data.shipGreyDamage;
        int roundedMaxHealth = (int)Mathf.Round(data.shipMaxHealth);
        // 0f rather than 0 keeps the boxed value a float, as the receiver's (float) cast requires.
        object[] content = new object[] { calcHealth, 0f, data.shipGreyDamage, roundedMaxHealth };

        PhotonNetwork.RaiseEvent(NetworkingController.I.loadHullState, content, RaiseEventOptions.Default, SendOptions.SendReliable);


        //all 3 should do this
        InteractableSlot[] slots = GameController.I.variables.playerShip.GetComponentsInChildren<InteractableSlot>();
        // Autosave entries pair with slots by index; entries past the list end, or with no item
        // name, leave that slot untouched.
        for (int i = 0; i < slots.Length; i++)
        {
            if (data.interactables.Count > i && data.interactables[i] != null && data.interactables[i].itemName != null && data.interactables[i].itemName != "")
            {
                InteractableAutosaveFile thisInteractable = data.interactables[i];

                ShopItem shopItem = GameController.I.shopC.GetShopItemFromName(thisInteractable.itemName);
                if (shopItem != null && shopItem.interactablePrefab != null)
                {
                    //the interactable in slots is local, so this will instantiate a local interactable (can't instantiate photon objects from event response
                    InteractableStats thisInteractablesStats = InteractableStats.CreateInteractableStatsInstance(shopItem.interactablePrefab.name, thisInteractable.rarity);
                    thisInteractablesStats.maxHealth = thisInteractable.maxHealth;
                    thisInteractablesStats.capacity = thisInteractable.capacity;
                    thisInteractablesStats.cooldown = thisInteractable.cooldown;
                    thisInteractablesStats.damage = thisInteractable.damage;
                    thisInteractablesStats.armor = thisInteractable.armor;

                    // Upgrades are loaded after this call because they go through the interactable
                    // the call has just placed in the slot.
                    slots[i].PutInteractableInSlot(shopItem, thisInteractablesStats);

                    if (thisInteractable.upgradeTypes.Count > 0)
                    {
                        List<Upgrade> upgrades = new List<Upgrade>();
                        // Types, rarities and effects are parallel lists read at the same index j,
                        // so they must be equally long.
                        for (int j = 0; j < thisInteractable.upgradeTypes.Count; j++)
                        {
                            Upgrade upgradeInstance = Upgrade.CreateUpgradeInstance(thisInteractable.upgradeRarities[j], thisInteractable.upgradeTypes[j], thisInteractable.upgradeEffects[j]);
                            upgrades.Add(upgradeInstance);
                        }
                        slots[i].interactableInSlot.interactableUpgrade.LoadUpgradesIntoHolders(upgrades);
                    }
                }
                else
                {
                    Debug.LogError("Trying to load savedInteractable, no shopItem: " + data.interactables[i]);

                }
            }
        }//each weapon slot

        if (data.ammoDispenser != null && data.ammoDispenser.upgradeTypes.Count > 0)
        {
            List<Upgrade> upgrades = new List<Upgrade>();
            for (int i = 0; i < data.ammoDispenser.upgradeTypes.Count; i++)
            {
                Upgrade upgradeInstance = Upgrade.CreateUpgradeInstance(data.ammoDispenser.upgradeRarities[i], data.ammoDispenser.upgradeTypes[i], data.ammoDispenser.upgradeEffects[i]);
                upgrades.Add(upgradeInstance);
            }
            // Dispenser upgrades are applied only to the first ammo dispenser.
            GameController.I.variables.playerShip.ammoDispensers[0].interactableUpgrade.LoadUpgradesIntoHolders(upgrades);
        }

        if (data.crewNames.Count > 0)
        {
            // don't allow more crew on ship than there are seats
            int spotsOpen = data.crewNames.Count;
            int players = 0;
            if (data.players != null && data.players.Length > 0)
            {
                for (int i = 0; i < data.players.Length; i++)
                {
                    if (data.players[i] != CharacterSelectController.CharacterName.shipAI)
                    {
                        players++;
                    }
                }
            }
            // Crew and non-shipAI players together are capped at four. For example, three saved
            // crew and two players make 5, so only the first two crew names are spawned; with four
            // players, no crew spawn.
            if (players + spotsOpen > 4)
            {
                spotsOpen = 4 - players;
            }

            if (spotsOpen > 0)
            {
                ShipCrewController shipCrewC = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
                for (int i = 0; i < spotsOpen; i++)
                {
                    // Saved stats are used when they exist for this index; otherwise the crew
                    // member is spawned with null stats.
                    if (data.crewStats.Count > i)
                    {
                        shipCrewC.SpawnCrewMember(shipCrewC.GetCrewMemberPrefabFromName(data.crewNames[i]), false, data.crewStats[i]);
                    }
                    else
                    {
                        shipCrewC.SpawnCrewMember(shipCrewC.GetCrewMemberPrefabFromName(data.crewNames[i]), false, null);
                    }
                }
            }
        }

        if (data.lootbox != null)
        {
            LoadLootBoxState(data.lootbox);
        }
    }

    //	============================== ROOM
    public List<InteractableInSlotState> SaveInteractableSlotStates()
    {
        List<InteractableInSlotState> interactableStates = new List<InteractableInSlotState>();
        InteractableSlot[] interactableSlots = playerShip.GetComponentsInChildren<InteractableSlot>();
        // A ship with no slots yields an empty list.
        if (interactableSlots != null && interactableSlots.Length > 0)
        {
            for (int i = 0; i < interactableSlots.Length; i++)
            {
                if (interactableSlots[i].interactableInSlot)
                {
                    InteractableInSlotState thisIntsState = new InteractableInSlotState();
                    thisIntsState.shopItem = interactableSlots[i].interactableInSlot.shopItem;
                    thisIntsState.stats = interactableSlots[i].interactableInSlot.interactableUpgrade.interactableStats;
                    interactableStates.Add(thisIntsState);
                }
                else
                {
                    interactableStates.Add(null);
                }
            }
        }

        return interactableStates;
    }

    private void LoadInteractableSlotStates()
    {
        InteractableSlot[] slots = playerShip.GetComponentsInChildren<InteractableSlot>();

        for (int i = 0; i < slots.Length; i++)
        {
            // Null entries stand for slots that were empty when saved and are skipped; so are
            // indexes beyond the saved list.
            if (i >= interactablesInSlots.Count || interactablesInSlots[i] == null)
            {
                continue;
            }

            ShopItem shopItem = interactablesInSlots[i].shopItem;
            InteractableStats interactableStat = interactablesInSlots[i].stats;
            InteractableSlot slot = slots[i];

            // skip loading unmodded interactables, they are predefined in scene
            if (shopItem)
            {
                // The item is placed only when the slot is empty or holds a different shop item,
                // so an already matching slot keeps its current interactable.
                if (slot.interactableInSlot == null || slot.interactableInSlot.shopItem != shopItem)
                {
                    slot.PutInteractableInSlot(shopItem, interactableStat);
                }
            }
        }//each weapon slot
    }

    public List<InteractableUpgradeState> SaveInteractableUpgradeStates()
    {
        List<InteractableUpgradeState> interactableUpgradeStates = new List<InteractableUpgradeState>();
        Interactable[] allInteractables = playerShip.GetComponentsInChildren<Interactable>();
        if (allInteractables.Length == 0)
        {
            Debug.LogError("No interactables found on ship");
            return interactableUpgradeStates;
        }

        for (int i = 0; i < allInteractables.Length; i++)
        {
            InteractableUpgrade interactableUpgrade = allInteractables[i].interactableUpgrade;
            // Interactables that can't be upgraded still get a null entry, keeping indexes aligned
            // with GetComponentsInChildren<Interactable> on load.
            if (interactableUpgrade != null && interactableUpgrade.canBeUpgraded && interactableUpgrade.upgradeSlots.Length > 0)
            {
                List<Upgrade> interactableUpgrades = new List<Upgrade>();
                for (int j = 0; j < interactableUpgrade.upgradeSlots.Length; j++)
                {
                    // Empty upgrade slots add null, so the list keeps one entry per slot;
                    // InteractableUpgradeState keeps the list only if at least one entry is
                    // non-null.
                    interactableUpgrades.Add(interactableUpgrade.upgradeSlots[j].currentUpgradeInSlot);
                }
                interactableUpgradeStates.Add(new InteractableUpgradeState(interactableUpgrades));

            }
            else
            {
                interactableUpgradeStates.Add(null);
            }
        }
        return interactableUpgradeStates;
    }

    void LoadInteractableUpgradeStates()
    {
        //only the host should call this
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Assumes the ship has the same interactables, in the same order, as when
        // SaveInteractableUpgradeStates ran, since state i is applied to interactable i.
        Interactable[] allInteractables = playerShip.GetComponentsInChildren<Interactable>();
        for (int i = 0; i < allInteractables.Length; i++)
        {
            if (interactableUpgradeStates[i] != null && allInteractables[i] != null && allInteractables[i].interactableUpgrade != null && allInteractables[i].interactableUpgrade.upgradeSlots != null)
            {
                allInteractables[i].interactableUpgrade.LoadUpgradesIntoHolders(interactableUpgradeStates[i].savedUpgrades);
            }
        }
    }

    void LoadInteractableHealthStates()
    {
        InteractableHealth[] allHealths = playerShip.GetComponentsInChildren<InteractableHealth>();
        for (int i = 0; i < allHealths.Length; i++)
        {
            // Each hull load also calls SetHealthPercent(1) on every interactable health
            // component, whatever state was saved.
            allHealths[i].SetHealthPercent(1);
        }
    }

    void SaveHullState()
    {
        hullCurrentHealth = playerShip.health.currentHullHealth;
        hullRedDamage = playerShip.health.currentRedDamage;
        hullGreyDamage = playerShip.health.currentGreyDamage;
        // Max health is stored as a rounded int; for example, 150.6 becomes 151.
        hullMaxHealth = (int)Mathf.Round(playerShip.health.maxHullHealth);
    }

    /// <summary>
    /// Shared by the master's direct call and the event handler on other clients, so every machine
    /// writes the same four values.
    /// </summary>
    void LoadHullStateFromEvent(float currentHealth, float redDamage, float greyDamage, int shipMaxHealth)
    {
        playerShip.health.currentHullHealth = currentHealth;
        playerShip.health.currentRedDamage = redDamage;
        playerShip.health.currentGreyDamage = greyDamage;

        playerShip.health.maxHullHealth = shipMaxHealth;

        LoadInteractableHealthStates();
    }

    public LootboxAutosaveFile SaveLootBoxState()
    {
        // Stays null when there are no loose packages and no lootbox; LoadLootBoxState treats null
        // as nothing to restore.
        LootboxAutosaveFile lootboxFile = null;

        // seperate packages parented to ship
        if (playerShip.packagesParent.childCount > 0)
        {
            foreach (Transform packageTransform in playerShip.packagesParent)
            {
                UpgradePackage p = packageTransform.GetComponent<UpgradePackage>();
                ShopItemPackage sip = packageTransform.GetComponent<ShopItemPackage>();
                ModPackage mp = packageTransform.GetComponent<ModPackage>();
                // Each package is counted once, under the first of the upgrade, shop item and mod
                // checks that it matches. Packages whose floor check reports inSpace are left out.
                if (p && p.floorCheck.state != FloorCheck.State.inSpace) //dont count things deployed in the tether. also dont save launched things
                {
                    if (lootboxFile == null)
                    {
                        lootboxFile = new LootboxAutosaveFile();
                    }
                    Upgrade u = p.upgrade;
                    lootboxFile.upgradeTypes.Add(u.type);
                    lootboxFile.upgradeRarities.Add(u.rarity);
                    lootboxFile.upgradeEffects.Add(u.effectMultiplier);
                }
                else if (sip && sip.floorCheck.state != FloorCheck.State.inSpace)
                {
                    if (lootboxFile == null)
                    {
                        lootboxFile = new LootboxAutosaveFile();
                    }
                    ShopItem shopItem = sip.shopItem;
                    Upgrade.Rarity rarity = sip.shopItemRarity;
                    lootboxFile.shopItemNames.Add(shopItem.name);
                    lootboxFile.shopItemRarities.Add(rarity);
                }
                else if (mp && mp.floorCheck.state != FloorCheck.State.inSpace)
                {
                    if (lootboxFile == null)
                    {
                        lootboxFile = new LootboxAutosaveFile();
                    }
                    Mod mod = mp.mod;
                    lootboxFile.mods.Add(mod.name);
                }
            }
        }

        // any stuff inside lootbox
        LootBox lootbox = playerShip.packagesParent.GetComponentInChildren<LootBox>();
        if (lootbox)
        {
            if (lootboxFile == null)
            {
                lootboxFile = new LootboxAutosaveFile();
            }
            if (lootbox.upgradesToSpawn.Count > 0)
            {
                for (int i = 0; i < lootbox.upgradesToSpawn.Count; i++)
                {
                    lootboxFile.upgradeTypes.Add(lootbox.upgradesToSpawn[i].type);
                    lootboxFile.upgradeRarities.Add(lootbox.upgradesToSpawn[i].rarity);
                    lootboxFile.upgradeEffects.Add(lootbox.upgradesToSpawn[i].effectMultiplier);
                }
            }
            if (lootbox.shopItemsToSpawn.Count > 0)
            {
                for (int i = 0; i < lootbox.shopItemsToSpawn.Count; i++)
                {
                    lootboxFile.shopItemNames.Add(lootbox.shopItemsToSpawn[i].name);
                    // shopItemSavedRarities is read at the same index as shopItemsToSpawn, so both
                    // must be equally long.
                    lootboxFile.shopItemRarities.Add(lootbox.shopItemSavedRarities[i]);
                }
            }
            if (lootbox.shipModsToSpawn.Count > 0)
            {
                for (int i = 0; i < lootbox.shipModsToSpawn.Count; i++)
                {
                    lootboxFile.mods.Add(lootbox.shipModsToSpawn[i].name);
                }
            }
        }

        return lootboxFile;
    }

    void LoadLootBoxState(LootboxAutosaveFile lootbox)
    {
        if (lootbox != null)
        {
            //upgrades
            bool spawnNewLoot = false;
            byte[] upgradeRarityIndexes = null;
            byte[] upgradeTypeIndexes = null;
            float[] upgradeEffects = null;
            if (lootbox.upgradeTypes.Count > 0)
            {
                spawnNewLoot = true;

                // Each array is sized from its own list while the loop runs over upgradeTypes, so
                // the three upgrade lists must be the same length.
                upgradeRarityIndexes = new byte[lootbox.upgradeRarities.Count];
                upgradeTypeIndexes = new byte[lootbox.upgradeTypes.Count];
                upgradeEffects = new float[lootbox.upgradeEffects.Count];
                //get the index of the upgrade's type and rarity to save to the event
                for (int i = 0; i < lootbox.upgradeTypes.Count; i++)
                {
                    //only 0-255 allowed
                    upgradeRarityIndexes[i] = (byte)lootbox.upgradeRarities[i];
                    upgradeTypeIndexes[i] = (byte)lootbox.upgradeTypes[i];
                    upgradeEffects[i] = lootbox.upgradeEffects[i];
                }
            }

            // Categories with no entries stay null and are passed to SpawnOrFillLootBox as null.
            string[] shopItemNames = null;
            byte[] shopItemRarities = null;
            if (lootbox.shopItemNames.Count > 0)
            {
                spawnNewLoot = true;

                shopItemNames = new string[lootbox.shopItemNames.Count];
                shopItemRarities = new byte[lootbox.shopItemRarities.Count];
                for (int i = 0; i < lootbox.shopItemNames.Count; i++)
                {
                    shopItemNames[i] = lootbox.shopItemNames[i];
                    shopItemRarities[i] = (byte)lootbox.shopItemRarities[i];
                }
            }

            // ship mods
            string[] shipMods = null;
            if (lootbox.mods.Count > 0)
            {
                spawnNewLoot = true;

                shipMods = new string[lootbox.mods.Count];
                for (int i = 0; i < lootbox.mods.Count; i++)
                {
                    shipMods[i] = lootbox.mods[i];
                }
            }

            // Nothing is spawned unless at least one category has entries.
            if (spawnNewLoot)
            {
                // spawn them in a lootbox
                LootBoxController lootboxCon = playerShip.GetComponent<LootBoxController>();
                if (lootboxCon == null)
                {
                    Debug.LogError("Couldn't find lootbox controller for ship: " + playerShip);
                    // Returning here skips the clearing of lootBoxContents below.
                    return;
                }

                lootboxCon.SpawnOrFillLootBox(upgradeRarityIndexes, upgradeTypeIndexes, upgradeEffects, shipMods, shopItemNames, shopItemRarities, false);
            }

            // destroy lootbox in file
            lootBoxContents = null;

        }
    }

    void SaveCrewState()
    {
        // Cleared first so repeated saves don't add duplicate crew entries.
        crewAssignments.Clear();

        //save crew members
        ShipCrewController scc = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
        if (scc != null && scc.crewMembers.Count > 0)
        {
            for (int i = 0; i < scc.crewMembers.Count; i++)
            {
                CrewMember crewMemberSavedInfo = new CrewMember();
                crewMemberSavedInfo.characterName = scc.crewMembers[i].model.characterName;

                BotExperience be = scc.crewMembers[i].GetComponent<BotExperience>();
                if (be)
                {
                    // Stats are gun, repair and move points in that order; the byte cast keeps
                    // only the low 8 bits, so each value must stay within 0-255.
                    crewMemberSavedInfo.characterStats = new byte[3];
                    crewMemberSavedInfo.characterStats[0] = (byte)be.gunPoints;
                    crewMemberSavedInfo.characterStats[1] = (byte)be.repairPoints;
                    crewMemberSavedInfo.characterStats[2] = (byte)be.movePoints;
                }

                if (scc.crewMembers[i].favoriteTarget && scc.crewMembers[i].favoriteTarget.interactable != null)
                {
                    // relative position
                    crewMemberSavedInfo.assignedInteractablePosRelativeToShip = GameController.I.variables.playerShip.transform.InverseTransformPoint(scc.crewMembers[i].favoriteTarget.interactable.transform.position); ;
                }

                crewAssignments.Add(crewMemberSavedInfo);
            }
        }
    }

    void LoadCrewState()
    {
        ShipCrewController scc = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
        if (crewAssignments.Count > 0)
        {
            PlayerController firstPlayer = GameController.I.variables.players[0];
            for (int i = 0; i < crewAssignments.Count; i++)
            {
                // Each crew member is spawned in saved order.
                scc.SpawnCrewMember(scc.GetCrewMemberPrefabFromName(crewAssignments[i].characterName), false, crewAssignments[i].characterStats);

                if (crewAssignments[i].assignedInteractablePosRelativeToShip != Vector3.zero && firstPlayer != null)
                {
                    Interactable interactable = GameController.I.variables.playerShip.GetInteractableAtPosition(crewAssignments[i].assignedInteractablePosRelativeToShip);
                    if (interactable)
                    {
                        // Relies on crewMembers[i] being the member spawned above, which holds
                        // only if the crew list was empty before loading. Delegation is applied
                        // through the first player.
                        firstPlayer.botDelegation.ToggleDelegationTarget(true, interactable.botTarget, scc.crewMembers[i]);
                    }
                }
            }
        }
    }

    private void NetworkingClient_EventReceived(EventData obj)
    {
        // load interactable states - all players do this locally
        if (obj.Code == NetworkingController.I.loadHullState)
        {
            // Unboxing casts must match the boxed types exactly: three floats followed by an int,
            // as both senders build them.
            object[] data = (object[])obj.CustomData;
            float currentHealth = (float)data[0];
            float redDamage = (float)data[1];
            float greyDamage = (float)data[2];
            int shipMaxHealth = (int)data[3];

            LoadHullStateFromEvent(currentHealth, redDamage, greyDamage, shipMaxHealth);
        }
    }

    private void OnDisable()
    {
        // Unsubscribes the handler added in OnEnable, so a disabled or destroyed controller stops
        // receiving hull events.
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
