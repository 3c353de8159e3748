/*
 * Computes an interactable's live stats (health, damage, capacity, cooldown, armor and gun
 * timings) from its base values, its installed upgrade slots, its boost and slow components and
 * scenario or difficulty settings, and it installs, loads and drops upgrades over Photon. Base
 * values come from the Inspector or, when pulled from the database, from the interactableStats
 * setter, which copies a stats asset into the base fields. Installs go through
 * PutUpgradePackageInHolder and saved loadouts through LoadUpgradesIntoHolders. Each of these
 * sends an RPC to all clients, so every client fills upgradeSlots the same way.
 * UpdateUpgradeModifiers folds the slot contents into the current modifier fields that the stat
 * getters read. ToggleUpgradePanel opens the upgrade panel, and Update closes it again after a
 * second of qualifying time.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using CodeStage.AntiCheat.ObscuredTypes;

public class InteractableUpgrade : MonoBehaviourPun
{
    #region Interactable
    [Header("Interactable")]
    [Tooltip("Whether or not the interactable can be upgraded")] public bool canBeUpgraded = true;
    [SerializeField] private float _baseDamage;
    [Tooltip("Whether the interactable's stats are pulled from the database (or just use what's in the prefab/instance)")] public bool pullStatsFromDatabase = true;
    public bool scaleHealthWithHullUnlessInstalledByPlayer = true;
    [SerializeField] private int baseMaxHealthIfNotScalingWithHull = 3;
    /// <summary>
    /// ObscuredInt and ObscuredFloat convert implicitly to and from int and float, so the
    /// properties below expose them as plain values.
    /// </summary>
    [SerializeField] private ObscuredInt _baseCapacity = 1;
    [SerializeField] private ObscuredFloat _baseCooldown = 30f;
    [SerializeField] private float _baseArmor;

    [Header("Gun Stats")]
    [SerializeField] private ObscuredFloat _overheatPerClip = 0f;
    [SerializeField] private ObscuredFloat _chargeDuration = 0f;
    [SerializeField] private ObscuredFloat _firingDuration = 0f;
    #endregion

    #region Upgrades
    [Header("Upgrade Types")]
    public bool canUpgradeHealth = true;
    public bool canUpgradeDamage;
    public bool canUpgradeCapacity;
    public bool canUpgradeCooldown;
    /// <summary>
    /// Seconds the outline stays lit in the upgrade's rarity color after an install.
    /// </summary>
    private float upgradeHighlightDuration = 1.5f;
    

    [Header("Installing upgrades")]
    [Tooltip("3D model to indicate current upgrade level of the interactable")] public InteractableUpgradeSlot[] upgradeSlots;
    public InteractableUpgradePanel upgradePanel;
    [SerializeField] private ParticleSystem healthUpgradeParticles;
    [SerializeField] private ParticleSystem damageUpgradeParticles;
    [SerializeField] private ParticleSystem capacityUpgradeParticles;
    [SerializeField] private ParticleSystem cooldownUpgradeParticles;
    [SerializeField] private ParticleSystem armorUpgradeParticles;

    [Header("Interactable Rarity")]
    [SerializeField] private MeshRenderer[] interactableRarityIndicators;

    [Header("Debug")]
    [SerializeField] private int _currentHealthModifier;
    [SerializeField] private float _currentDamageModifier = 1f;
    [SerializeField] private int _currentCapacityModifier = 1;
    [Range(0f, 1f)] [SerializeField] private float _currentCooldownModifier = 1f;
    [SerializeField] private float _currentArmorModifier = 0f;
    /// <summary>
    /// Set and cleared by ToggleUpgradePanel. While it is non-null, Update counts toward closing
    /// the panel, and PutUpgradePackageInHolder reads this player's carried package.
    /// </summary>
    [ReadOnly] public PlayerController playerUpgradingInteractable;
    [ReadOnly] public PlayerController playerInspectingInteractable;
    #endregion
    
    [SerializeField] private InteractableStats _interactableStats;
    [FMODUnity.EventRef] public string upgradeInstalledSound = "";
    private Interactable _interactable;
    private InteractableBoost _interactableBoost;
    /// <summary>
    /// Seconds counted by Update toward closing the panel; it is reset to zero on every
    /// ToggleUpgradePanel(true), so repeated opens keep the panel up.
    /// </summary>
    private float timeSincePanelEnabled;

    public float baseDamage
    {
        get
        {
            return _baseDamage;
        }
        set
        {
            _baseDamage = value;
        }
    }

    public int baseCapacity
    {
        get
        {
            return (int)_baseCapacity;
        }
        set
        {
            _baseCapacity = value;
        }
    }

    public float baseCooldown
    {
        get
        {
            return (float)_baseCooldown;
        }
        set
        {
            _baseCooldown = value;
        }
    }

    public float baseArmor
    {
        get
        {
            return _baseArmor;
        }
        set
        {
            _baseArmor = value;
        }
    }

    public float overheatPerClip
    {
        get
        {
            return (float)_overheatPerClip;
        }
        set
        {
            _overheatPerClip = value;
        }
    }
    public float chargeDuration
    {
        get
        {
            // Only the charge time is multiplied by the slow component's factor. The field stays
            // raw, so while the interactable is slowed the value read back differs from the value
            // set.
            return (float)_chargeDuration * currentSlowGunChargeModifier;
        }
        set
        {
            _chargeDuration = value;
        }
    }
    public float firingDuration
    {
        get
        {
            return (float)_firingDuration;
        }
        set
        {
            _firingDuration = value;
        }
    }

    public int baseMaxHealth
    {
        get
        {
            // Uses the fixed value unless scaling is on and the interactable sits on a ship with a
            // health component; in that case health is the component's relative share of the
            // hull's max health.
            int health = baseMaxHealthIfNotScalingWithHull;
            // Scale with hull (only while on a ship)
            if (scaleHealthWithHullUnlessInstalledByPlayer && interactable.ship && interactable.interactableHealth != null)
            {
                // Special case for players ship (start at lower health)
                if (interactable.ship.shipType == Ship.Type.playerShip && ScenarioController.I.currentScenario.shipHealth != 1f)
                {
                    // Example for the player ship: with a starting health of 100 and a scenario
                    // shipHealth of 2, this is 100 - 50 = 50, so a max hull of 200 becomes 150,
                    // and a relative health of 0.1 gives 15.
                    float shipHealthToSubtract = interactable.ship.health.playerShipStartingHealth - (interactable.ship.health.playerShipStartingHealth / ScenarioController.I.currentScenario.shipHealth);
                    float newMaxHullHealth = interactable.ship.health.maxHullHealth - shipHealthToSubtract;
                    health = Mathf.RoundToInt(interactable.interactableHealth.baseMaxRelativeHealth * newMaxHullHealth);
                }
                else
                {
                    health = Mathf.RoundToInt(interactable.interactableHealth.baseMaxRelativeHealth * interactable.ship.health.maxHullHealth);
                }
                // Hull breaches are scaled again by the scenario factor and kept at 1 or more.
                if (interactable is HullBreach) health = Mathf.Clamp(Mathf.RoundToInt(health * ScenarioController.I.currentScenario.hullBreachHealth), 1, int.MaxValue);
            }

            // The result is never below 1, even when the fixed value or the ship-based value is 0
            // or negative.
            return Mathf.Clamp(health, 1, int.MaxValue);
        }
    }

    public int maxHealth
    {
        get
        {
            // Upgrade and boost health are added to the base, not multiplied.
            return Mathf.RoundToInt(baseMaxHealth + _currentHealthModifier + interactableBoost.healthBoostModifier);
        }
    }

    public float damage
    {
        get
        {
            // The upgrade and boost factors are combined by adding their excess over 1. Example:
            // base 10, upgrade 1.5 and boost 1 give 10 * (1.5 + 1 - 1) = 15.
            return (baseDamage * (_currentDamageModifier + interactableBoost.damageBoostModifier - 1f));
        }
    }

    public int capacity
    {
        get
        {
            // Example: a base of 2, an upgrade factor of 2 and a boost of 1 give round(2 * 2) = 4.
            return Mathf.RoundToInt((float)baseCapacity * (_currentCapacityModifier + interactableBoost.capacityBoostModifier - 1f));
        }
    }

    public float cooldown
    {
        get
        {
            // Upgrade, boost and slow factors each add their excess over 1, and the difficulty
            // factor then multiplies the result. Example: base 30, upgrade 0.8, boost and slow at
            // 1 and difficulty 1 give 24. The clamp keeps the cooldown at 0.1 or more.
            return Mathf.Clamp((float)baseCooldown * (_currentCooldownModifier + interactableBoost.cooldownBoostModifier - 1f + currentSlowCooldownModifier - 1f) * GameController.I.difficultyC.GetCooldownModifier(interactable), 0.1f, float.PositiveInfinity);
        }
    }

    public float armor
    {
        get
        {
            return baseArmor + _currentArmorModifier + interactableBoost.armorBoostModifier;
        }
    }

    public int currentHealthModifier
    {
        get { return _currentHealthModifier; }
    }

    public float currentDamageModifier
    {
        get { return _currentDamageModifier; }
    }

    public int currentCapacityModifier
    {
        get { return _currentCapacityModifier; }
    }

    public float currentCooldownModifier
    {
        get { return _currentCooldownModifier; }
    }

    public float currentArmorModifier
    {
        get { return _currentArmorModifier; }
    }

    private float currentSlowCooldownModifier
    {
        get
        {
            // Returns the neutral factor 1 when there is no interactable, health component or slow
            // component.
            if (interactable && interactable.interactableHealth && interactable.interactableHealth.interactableSlow)
            {
                return interactable.interactableHealth.interactableSlow.currentCooldownModifier;
            }
            return 1f;
        }
    }
    private float currentSlowGunChargeModifier
    {
        get
        {
            if (interactable && interactable.interactableHealth && interactable.interactableHealth.interactableSlow)
            {
                return interactable.interactableHealth.interactableSlow.currentGunChargeModifier;
            }
            return 1f;
        }
    }

    public Interactable interactable
    {
        get 
        {
            // Unity's overloaded null check also catches a destroyed component, so the component
            // is fetched again in that case.
            if (_interactable == null)
            {
                _interactable = GetComponent<Interactable>();
            }
            return _interactable;
        }
    }

    public InteractableBoost interactableBoost
    {
        get
        {
            if (_interactableBoost == null)
            {
                _interactableBoost = GetComponent<InteractableBoost>();
            }
            return _interactableBoost;
        }
    }

    public InteractableStats interactableStats
    {
        get
        {
            // Lazy load: this runs only for shop items that pull from the database. The stats are
            // built at common rarity from the prefab name and go through the setter so the base
            // fields are filled too.
            if (_interactableStats == null && interactable.shopItem && pullStatsFromDatabase)
            {
                interactableStats = InteractableStats.CreateInteractableStatsInstance(interactable.shopItem.interactablePrefab.name, Upgrade.Rarity.common, false);
            }
            return _interactableStats;
        }
        set
        {
            if (value != null)
            {
                // Copies the asset into the base fields that the stat getters read. chargeDuration
                // goes through its setter, so the raw value is stored without the slow factor.
                baseMaxHealthIfNotScalingWithHull = value.maxHealth;
                baseCapacity = value.capacity;
                baseCooldown = value.cooldown;
                baseDamage = value.damage;
                baseArmor = value.armor;
                overheatPerClip = value.overheatPerClip;
                chargeDuration = value.chargeDuration;
                firingDuration = value.firingDuration;
            }
            // A null value is still stored; the base fields keep their previous values, and the
            // rarity update returns early.
            _interactableStats = value;
            UpdateInteractableRarityIndicators(_interactableStats);
        }
    }

    #region Upgrades
    private void Start()
    {
        // Reading the property triggers the lazy database load, so base stats are in place before
        // they are first used.
        InteractableStats stats = interactableStats;
        if (upgradeSlots != null && upgradeSlots.Length > 0)
        {
            // Slots are hidden on ships other than the player's; they stay visible when the
            // interactable has no ship.
            if (interactable && interactable.ship && interactable.ship.shipType != Ship.Type.playerShip)
            {
                for (int i = 0; i < upgradeSlots.Length; i++)
                {
                    upgradeSlots[i].gameObject.SetActive(false);
                }
            }
        }
    }

    private void Update()
    {
        // The panel closes a second after it was opened if a player is upgrading, or if an
        // inspecting player is no longer holding inspect; time spent still holding inspect does
        // not count.
        if (playerUpgradingInteractable != null || (playerInspectingInteractable != null && !playerInspectingInteractable.input.inspectHold))
        {
            timeSincePanelEnabled += Time.deltaTime;
            if (timeSincePanelEnabled > 1f) ToggleUpgradePanel(false);
        }
    }

    private void UpdateInteractableRarityIndicators(InteractableStats stats)
    {
        if (stats == null || interactableRarityIndicators == null || interactableRarityIndicators.Length <= 0) return;
        // One material array, chosen by rarity, is shared by every indicator.
        Material[] materials = new Material[] { GameController.I.upgradeC.GetUpgradeMaterial(stats.rarity) };
        for (int i = 0; i < interactableRarityIndicators.Length; i++)
        {
            // Indicators that are inactive in the hierarchy are skipped and keep whatever material
            // they had.
            if (interactableRarityIndicators[i].gameObject != null && interactableRarityIndicators[i].gameObject.activeInHierarchy)
            {
                interactableRarityIndicators[i].sharedMaterials = materials;
            }
        }
    }

    #region Upgrade Slots

    public void PutUpgradePackageInHolder(int targetSlotIndex)
    {
        // -1 means no upgrading player; the synced method logs an error for it and applies
        // nothing.
        int carpackagePhotonID = -1;
        Package packageToDrop = null;
        if (playerUpgradingInteractable)
        {
            carpackagePhotonID = playerUpgradingInteractable.photonView.ViewID;
            packageToDrop = playerUpgradingInteractable.packageBeingCarried;
        }

        // The slot index is sent as a byte, so only indices 0 to 255 travel intact.
        photonView.RPC("PutUpgradePackageInHolderSynced", RpcTarget.All, carpackagePhotonID, (byte)targetSlotIndex);

        // The synced method reads the upgrade from the character's carried package, so the package
        // is dropped only after the RPC call.
        if (packageToDrop) packageToDrop.DropAndDestroy();
    }

    [PunRPC]
    public void PutUpgradePackageInHolderSynced(int characterPhotonID, byte targetSlotIndex)
    {
        if (characterPhotonID < 0)
        {
            Debug.LogError("Trying to apply upgrade without a player");
            return;
        }

        if (upgradeSlots == null || targetSlotIndex >= upgradeSlots.Length)
        {
            Debug.LogError("Upgrade slot index out of range: " + targetSlotIndex);
            return;
        }

        // Resolves the upgrade through the character's PhotonView, the package it carries and that
        // package's UpgradePackage component.
        Upgrade upgrade = PhotonView.Find(characterPhotonID).GetComponent<Character>().packageBeingCarried.GetComponent<UpgradePackage>().upgrade;
        if (upgrade == null)
        {
            Debug.LogError("Trying to apply upgrade without carrying upgrade package");
            return;
        }

        upgradeSlots[targetSlotIndex].PutUpgradeInSlot(upgrade);

        AudioController.I.PlayOneShot(upgradeInstalledSound, transform, Ship.Type.playerShip);

        // Health, ship and unrecognized types all play the health particles.
        ParticleSystem particlesToUse = healthUpgradeParticles;
        switch (upgrade.type)
        {
            case Upgrade.Type.health:
                break;
            case Upgrade.Type.damage:
                particlesToUse = damageUpgradeParticles;
                break;
            case Upgrade.Type.capacity:
                particlesToUse = capacityUpgradeParticles;
                break;
            case Upgrade.Type.cooldown:
                particlesToUse = cooldownUpgradeParticles;
                break;
            case Upgrade.Type.armor:
                particlesToUse = armorUpgradeParticles;
                break;
            case Upgrade.Type.ship:
                break;
            default:
                Debug.LogError("Upgrade type not recognized: " + upgrade.type);
                break;
        }

        var main = particlesToUse.main;
        // The particle start color follows the upgrade's rarity, the same color used for the
        // outline below.
        main.startColor = GameController.I.upgradeC.GetUpgradeColor(upgrade.rarity);
        particlesToUse.Play();
        if (interactable.outline)
        {
            interactable.outline.ToggleOutlineComponents(true, GameController.I.upgradeC.GetUpgradeColor(upgrade.rarity), upgradeHighlightDuration); ;
        }
        // Runs on every client, so the panel closes and the upgrading and inspecting players are
        // cleared everywhere.
        ToggleUpgradePanel(false);
    }
    #endregion

    public void LoadUpgradesIntoHolders(List<Upgrade> upgradesToApply)
    {
        // Null entries are skipped and the rest are packed together. For example, [A, null, B]
        // puts A in slot 0 and B in slot 1.
        if (upgradesToApply == null || upgradesToApply.Count <= 0) return;
        int upgradesToLoad = 0;
        for (int i = 0; i < upgradesToApply.Count; i++)
        {
            if (upgradesToApply[i] != null) upgradesToLoad++;
        }

        // Sent as three parallel primitive arrays of equal length, one entry per non-null upgrade.
        byte[] upgradeRarities = new byte[upgradesToLoad];
        byte[] upgradeTypes = new byte[upgradesToLoad];
        float[] upgradeEffectMultipliers = new float[upgradesToLoad];

        int filledArrayIndex = 0;
        bool nothingToApply = true;
        for (int i = 0; i < upgradesToApply.Count; i++)
        {
            if (upgradesToApply[i] != null)
            {
                upgradeRarities[filledArrayIndex] = (byte)upgradesToApply[i].rarity;
                upgradeTypes[filledArrayIndex] = (byte)upgradesToApply[i].type;
                upgradeEffectMultipliers[filledArrayIndex] = upgradesToApply[i].effectMultiplier;
                filledArrayIndex++;
                nothingToApply = false;
            }
        }

        // No RPC is sent when every entry was null.
        if (!nothingToApply) photonView.RPC("LoadUpgradesInHoldersSynced", RpcTarget.All, upgradeRarities, upgradeTypes, upgradeEffectMultipliers);
    }

    [PunRPC]
    void LoadUpgradesInHoldersSynced(byte[] rarities, byte[] types, float[] effectMultipliers)
    {
        if (rarities == null || types == null || effectMultipliers == null) return;

        // Stops at the shortest array, so arrays of unequal length never index past their end.
        int length = Mathf.Min(rarities.Length, Mathf.Min(types.Length, effectMultipliers.Length));
        for (int i = 0; i < length; i++)
        {
            byte rarity = rarities[i];
            Upgrade.Type type = (Upgrade.Type)types[i];
            float effectMultiplier = effectMultipliers[i];
            Upgrade upgrade = Upgrade.CreateUpgradeInstance((Upgrade.Rarity)rarity, type, effectMultiplier);

            // Upgrades beyond the number of slots are discarded.
            if (upgradeSlots.Length > i) upgradeSlots[i].PutUpgradeInSlot(upgrade);
        }
    }

    public void UpdateUpgradeModifiers()
    {
        // Every stat starts from its neutral value, so the totals are rebuilt from the slots on
        // each call rather than accumulated.
        if (upgradeSlots.Length == 0) return;

        int currentHealthModifier = 0;
        float currentDamageModifier = 1f;
        int currentCapacityModifier = 1;
        float currentCooldownModifier = 1f;
        float currentArmorModifier = 0f;

        for (int i = 0; i < upgradeSlots.Length; i++)
        {
            if (upgradeSlots[i].currentUpgradeInSlot == null) continue;

            if (upgradeSlots[i].currentUpgradeInSlot.type == Upgrade.Type.health)
            {
                // Health adds the rounded multiplier, so a multiplier of 2.4 gives 2 extra health.
                currentHealthModifier += Mathf.RoundToInt(upgradeSlots[i].currentUpgradeInSlot.effectMultiplier);
            }
            else if (upgradeSlots[i].currentUpgradeInSlot.type == Upgrade.Type.damage)
            {
                // Two damage upgrades of 1.2 and 1.3 give 1 + 0.2 + 0.3 = 1.5.
                currentDamageModifier += upgradeSlots[i].currentUpgradeInSlot.effectMultiplier - 1f;
            }
            else if (upgradeSlots[i].currentUpgradeInSlot.type == Upgrade.Type.capacity)
            {
                // Capacity is rounded after each upgrade; a multiplier of 1.4 on a total of 1
                // gives round(1.4) = 1, so it adds nothing.
                currentCapacityModifier = Mathf.RoundToInt(currentCapacityModifier + upgradeSlots[i].currentUpgradeInSlot.effectMultiplier - 1f);
            }
            else if (upgradeSlots[i].currentUpgradeInSlot.type == Upgrade.Type.cooldown)
            {
                // Cooldown subtracts the full multiplier. One cooldown upgrade of 0.2 gives 1 -
                // 0.2 = 0.8, which the cooldown getter then uses as its factor.
                currentCooldownModifier -= upgradeSlots[i].currentUpgradeInSlot.effectMultiplier;
            }
            else if (upgradeSlots[i].currentUpgradeInSlot.type == Upgrade.Type.armor)
            {
                currentArmorModifier += upgradeSlots[i].currentUpgradeInSlot.effectMultiplier;
            }
            else if (upgradeSlots[i].currentUpgradeInSlot.type == Upgrade.Type.ship)
            {
                // The ship-hull call is made once for each ship upgrade slot, every time this
                // method runs.
                GameController.I.upgradeC.UpgradeShipHull(upgradeSlots[i].currentUpgradeInSlot.effectMultiplier);
            }
            else
            {
                Debug.LogError("Upgrade type not recognized");
            }
        }
        _currentHealthModifier = currentHealthModifier;
        _currentDamageModifier = currentDamageModifier;
        _currentCapacityModifier = currentCapacityModifier;
        _currentCooldownModifier = currentCooldownModifier;
        _currentArmorModifier = currentArmorModifier;
        // Refreshes the health panel so it shows the new totals.
        if (interactable.interactableHealth) interactable.interactableHealth.healthPanel.UpdateTextAndSliders(false, false, false, false);
    }

    public bool CheckIfCanAcceptUpgrade(Upgrade.Type type)
    {
        // A false canBeUpgraded rejects every upgrade type before the per-type flags are checked.
        if (!canBeUpgraded) return false;

        if (type == Upgrade.Type.health)
        {
            return canUpgradeHealth;
        }
        else if (type == Upgrade.Type.damage)
        {
            return canUpgradeDamage;
        }
        else if (type == Upgrade.Type.capacity)
        {
            return canUpgradeCapacity;
        }
        else if (type == Upgrade.Type.cooldown)
        {
            return canUpgradeCooldown;
        }
        else if (type == Upgrade.Type.armor)
        {
            // Armor upgrades are allowed or refused by the health flag.
            return canUpgradeHealth;
        }
        else if (type == Upgrade.Type.ship)
        {
            // Ship upgrades are accepted only on a CaptainsChair.
            if (interactable && interactable is CaptainsChair) return true;
            return false;
        }

        Debug.LogError("Upgrade type not recognized");
        return false;
    }

    public void ToggleUpgradePanel(bool on, PlayerController player = null, bool inspectOnly = false)
    {
        if (on)
        {
            if (inspectOnly)
            {
                playerInspectingInteractable = player;
            }
            else
            {
                playerUpgradingInteractable = player;
            }
            upgradePanel.ToggleInspectOnly(inspectOnly);
            timeSincePanelEnabled = 0f;
            // The panel is shown only on the client that owns the player, and only if it is not
            // already open; its buttons are first given that player's sprites.
            if (player && player.photonView.IsMine && !upgradePanel.gameObject.activeInHierarchy)
            {
                for (int i = 0; i < upgradePanel.buttons.Length; i++)
                {
                    upgradePanel.buttons[i].ChangeSprite(player.playerId, upgradePanel.buttons[i].buttonType);
                }
                upgradePanel.gameObject.SetActive(true);
            }
        }
        else
        {
            // Closing clears both the inspecting and upgrading players, whichever mode the panel
            // was opened in.
            upgradePanel.gameObject.SetActive(false);
            playerInspectingInteractable = null;
            playerUpgradingInteractable = null;
        }
    }

    public void EmptyUpgradeSlots(bool destroyUpgrades)
    {
        if (upgradeSlots.Length == 0) return;

        List<Upgrade> upgradesToDrop = new List<Upgrade>();
        for (int i = 0; i < upgradeSlots.Length; i++)
        {
            if (upgradeSlots[i].currentUpgradeInSlot != null)
            {
                // Slots are emptied on every client that calls this; only the spawning below is
                // limited to the master client.
                upgradesToDrop.Add(upgradeSlots[i].currentUpgradeInSlot);
                upgradeSlots[i].RemoveUpgradeFromSlot();
            }
        }

        // Only the master client spawns the dropped packages, and only when they are not being
        // destroyed, so each upgrade is spawned once.
        if (PhotonNetwork.LocalPlayer == PhotonNetwork.MasterClient && !destroyUpgrades && upgradesToDrop.Count > 0)
        {
            for (int i = 0; i < upgradesToDrop.Count; i++)
            {
                GameObject upgradeToSpawn = GameController.I.upgradeC.GetUpgradePrefab(upgradesToDrop[i].rarity);
                byte upgradeSpawnTargetIndex = GetNearbyLandingPointIndex();

                // The instantiation data holds rarity, type, effect multiplier and landing point
                // index, in that order.
                object[] instantiationData = new object[] { (byte)upgradesToDrop[i].rarity, (byte)upgradesToDrop[i].type, upgradesToDrop[i].effectMultiplier, upgradeSpawnTargetIndex };
                GameObject upgradePackageGO = PhotonNetwork.InstantiateRoomObject(upgradeToSpawn.name, transform.position, Quaternion.identity, 0, instantiationData);
                upgradePackageGO.GetComponent<UpgradePackage>().upgrade = upgradesToDrop[i];
                // Packages are placed under the player ship's packages parent, whichever ship this
                // interactable is on.
                upgradePackageGO.transform.parent = GameController.I.variables.playerShip.packagesParent;
            }
        }
    }

    /// <summary>
    /// Finds the three landing points nearest this interactable in three passes, then returns one
    /// of them at random.
    /// </summary>
    private byte GetNearbyLandingPointIndex()
    {
        // Calculate closest point
        int closestPoint = 0;
        float distanceToClosestPoint = Mathf.Infinity;
        for (int i = 0; i < GameController.I.variables.upgradeLandingPointParent.childCount; i++)
        {
            float distanceToThis = Vector3.Distance(transform.position, GameController.I.variables.upgradeLandingPointParent.GetChild(i).position);
            if (distanceToThis < distanceToClosestPoint)
            {
                closestPoint = i;
                distanceToClosestPoint = distanceToThis;
            }
        }

        // Calculate second closest point
        int secondClosestPoint = 0;
        float distanceToSecondClosestPoint = Mathf.Infinity;
        // Each later pass excludes the indices already picked. With fewer than three landing
        // points, the unfilled picks stay at 0.
        for (int i = 0; i < GameController.I.variables.upgradeLandingPointParent.childCount; i++)
        {
            if (i != closestPoint)
            {
                float distanceToThis = Vector3.Distance(transform.position, GameController.I.variables.upgradeLandingPointParent.GetChild(i).position);
                if (distanceToThis < distanceToSecondClosestPoint)
                {
                    secondClosestPoint = i;
                    distanceToSecondClosestPoint = distanceToThis;
                }
            }
        }

        // Calculate the third closest point
        int thirdClosestPoint = 0;
        float distanceToThirdClosestPoint = Mathf.Infinity;
        for (int i = 0; i < GameController.I.variables.upgradeLandingPointParent.childCount; i++)
        {
            if (i != closestPoint && i != secondClosestPoint)
            {
                float distanceToThis = Vector3.Distance(transform.position, GameController.I.variables.upgradeLandingPointParent.GetChild(i).position);
                if (distanceToThis < distanceToThirdClosestPoint)
                {
                    thirdClosestPoint = i;
                    distanceToThirdClosestPoint = distanceToThis;
                }
            }
        }

        // With integer arguments, Unity's Random.Range excludes the maximum, so this yields 0, 1
        // or 2 with equal odds.
        int indexToUse = Random.Range(0, 3);
        if (indexToUse == 0) return (byte)closestPoint;
        else if (indexToUse == 1) return (byte)secondClosestPoint;
        else return (byte)thirdClosestPoint;
    }
    #endregion
}
