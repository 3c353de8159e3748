/*
 * Rolls, prices and presents ship upgrades, and keeps the player ship's hull health in step across
 * the Photon room. On the master client, CalculateUpgradeRewards picks a reward table by world and
 * mission. It rolls a rarity per roll, then picks a type with CalculateUpgradeType and a value
 * with CalculateUpgradeStat, and hands the results to the ship's LootBoxController as parallel
 * arrays. The Get* lookups map a rarity or type to the inspector-assigned prefab, sprite, colour
 * and materials, and GetUpgradeLabel turns an upgrade into display text. UpgradeShipHull applies a
 * new hull maximum locally, then raises an event that the subscribed handler applies on the other
 * clients.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using BansheeGz.BGDatabase;

/// <summary>
/// Scene component reached through GameController.I.upgradeC; every random draw here comes from the
/// SeedRandom currentMissionRewards generator, so adding, removing or reordering draws changes what
/// later rolls produce.
/// </summary>
public class UpgradeController : MonoBehaviour
{
    [Header("Upgrade Spawning")]
    [Tooltip("Table of how many upgrades can spawn based on world index and mission type")]
    public WorldIndexUpgradeRewards[] worldUpgradeRewards;
    [Tooltip("Table of which type of upgrade should be spawned based on the rarity")]
    public UpgradeTypeProbabilityByRarity[] upgradeTypeSpawnProbabilities;

    [Header("Upgrade Prefabs")]
    public GameObject commonUpgradePrefab;
    public GameObject uncommonUpgradePrefab;
    public GameObject rareUpgradePrefab;
    public GameObject epicUpgradePrefab;
    public GameObject legendaryUpgradePrefab;

    [Header("Icon Sprites")]
    public Sprite healthSprite;
    public Sprite damageSprite;
    public Sprite capacitySprite;
    public Sprite cooldownSprite;
    public Sprite armorSprite;
    public Sprite shipSprite;

    [Header("Rarity Colors")]
    public Color commonColor = Color.grey;
    public Color uncommonColor = Color.green;
    public Color rareColor = Color.blue;
    public Color epicColor = Color.magenta;
    public Color legendaryColor = Color.yellow;

    [Header("Rarity Materials")]
    public Material commonMaterial;
    public Material commonLineMaterial;
    public Material uncommonMaterial;
    public Material uncommonLineMaterial;
    public Material rareMaterial;
    public Material rareLineMaterial;
    public Material epicMaterial;
    public Material epicLineMaterial;
    public Material legendaryMaterial;
    public Material legendaryLineMaterial;

    [Header("Debug")]
    [ReadOnly]
    public int totalUpgradesApplied = 0;

    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable so a disabled controller stops handling hull
        // upgrade events.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    /// <summary>
    /// Weighted pick of an upgrade type: draws a value in 0..sum of the row's six weights and walks
    /// the cumulative totals in health, damage, capacity, cooldown, armor, ship order.
    /// </summary>
    public Upgrade.Type CalculateUpgradeType(Upgrade.Rarity rarity)
    {
        bool foundUpgrade = false;
        // Returned as-is, after logging an error, when no row matches the rarity.
        Upgrade.Type type = Upgrade.Type.health;

        for (int i = 0; i < upgradeTypeSpawnProbabilities.Length; i++)
        {
            if (upgradeTypeSpawnProbabilities[i].rarity == rarity)
            {
                float totalValue = upgradeTypeSpawnProbabilities[i].health + upgradeTypeSpawnProbabilities[i].damage + upgradeTypeSpawnProbabilities[i].capacity + upgradeTypeSpawnProbabilities[i].cooldown + upgradeTypeSpawnProbabilities[i].armor + upgradeTypeSpawnProbabilities[i].ship;
                // Example: weights health 2, damage 1, capacity 1, others 0 give totalValue 4; a
                // draw of 2.5 is above 2 but at most 3, so the type is damage.
                float result = SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, 0, totalValue);
                // Comparisons use <=, so a draw landing exactly on a cumulative boundary goes to
                // the earlier type, and a zero weight can only win on such a boundary.
                if (result <= upgradeTypeSpawnProbabilities[i].health)
                {
                    type = Upgrade.Type.health;
                }
                else if (result <= upgradeTypeSpawnProbabilities[i].health + upgradeTypeSpawnProbabilities[i].damage)
                {
                    type = Upgrade.Type.damage;
                }
                else if (result <= upgradeTypeSpawnProbabilities[i].health + upgradeTypeSpawnProbabilities[i].damage + upgradeTypeSpawnProbabilities[i].capacity)
                {
                    type = Upgrade.Type.capacity;
                }
                else if (result <= upgradeTypeSpawnProbabilities[i].health + upgradeTypeSpawnProbabilities[i].damage + upgradeTypeSpawnProbabilities[i].capacity + upgradeTypeSpawnProbabilities[i].cooldown)
                {
                    type = Upgrade.Type.cooldown;
                }
                else if (result <= upgradeTypeSpawnProbabilities[i].health + upgradeTypeSpawnProbabilities[i].damage + upgradeTypeSpawnProbabilities[i].capacity + upgradeTypeSpawnProbabilities[i].cooldown + upgradeTypeSpawnProbabilities[i].armor)
                {
                    type = Upgrade.Type.armor;
                }
                else
                {
                    type = Upgrade.Type.ship;
                }

                foundUpgrade = true;
                break;
            }
        }

        if (!foundUpgrade)
        {
            Debug.LogError("Couldn't calculate upgrade type");
        }

        return type;
    }

    /// <summary>
    /// Reads the base effect for this type and rarity from the BG_Upgrades table, adds a uniform
    /// random offset within plus or minus that rarity's variance, then rounds according to the
    /// type.
    /// </summary>
    public float CalculateUpgradeStat(Upgrade.Type type, Upgrade.Rarity rarity)
    {
        BGEntity upgradesBGEntity = BG_Upgrades.GetEntity(type.ToString());
        if (upgradesBGEntity == null)
        {
            Debug.LogError("No stats found for upgrade type: " + type.ToString());
            // Neutral value returned without drawing from the generator when the type has no table
            // row.
            return 1;
        }

        // Stays 1 if the rarity is not one of the five handled below; it is still rounded by the
        // switch that follows.
        float upgradeStat = 1;

        if (rarity == Upgrade.Rarity.common)
        {
            upgradeStat = BG_Upgrades._commonEffect[upgradesBGEntity.Id];
            float variance = BG_Upgrades._commonVariance[upgradesBGEntity.Id];
            // Example: effect 1.10 and variance 0.05 allow results from 1.05 to 1.15; a draw of
            // 0.034 gives 1.134 before rounding.
            upgradeStat +=  SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, -variance, variance);
        }
        else if (rarity == Upgrade.Rarity.uncommon)
        {
            upgradeStat = BG_Upgrades._uncommonEffect[upgradesBGEntity.Id];
            float variance = BG_Upgrades._uncommonVariance[upgradesBGEntity.Id];
            upgradeStat += SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, -variance, variance);
        }
        else if (rarity == Upgrade.Rarity.rare)
        {
            upgradeStat = BG_Upgrades._rareEffect[upgradesBGEntity.Id];
            float variance = BG_Upgrades._rareVariance[upgradesBGEntity.Id];
            upgradeStat += SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, -variance, variance);
        }
        else if (rarity == Upgrade.Rarity.epic)
        {
            upgradeStat = BG_Upgrades._epicEffect[upgradesBGEntity.Id];
            float variance = BG_Upgrades._epicVariance[upgradesBGEntity.Id];
            upgradeStat += SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, -variance, variance);
        }
        else if (rarity == Upgrade.Rarity.legendary)
        {
            upgradeStat = BG_Upgrades._legendaryEffect[upgradesBGEntity.Id];
            float variance = BG_Upgrades._legendaryVariance[upgradesBGEntity.Id];
            upgradeStat += SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, -variance, variance);
        }
        else
        {
            Debug.LogError("Upgrade rarity not recognized");
        }

        switch (type)
        {
            case Upgrade.Type.capacity:
            case Upgrade.Type.ship:
            case Upgrade.Type.health:
                //Capacity, ship and health are the attributes that should be rounded to the nearest whole number
                upgradeStat = Mathf.Round(upgradeStat);
                break;
            case Upgrade.Type.damage: 
            case Upgrade.Type.cooldown: 
            case Upgrade.Type.armor:
            default:
                // Rounds to two decimals, so the 1.134 example becomes 1.13.
                upgradeStat = Mathf.Round(upgradeStat * 100f) / 100f;
                break;
        }

        return upgradeStat;
    }

    /// <summary>
    /// Picks a rarity using each rarity's expected upgrade count, number of rolls times chance per
    /// roll, as its weight, so rarities with more expected drops are proportionally more likely.
    /// </summary>
    public Upgrade.Rarity CalculateUpgradeRarity(int worldIndex, Mission.Type missionType)
    {
        //Default rarity
        Upgrade.Rarity rarity = Upgrade.Rarity.common;

        // Clamps an out-of-range world index to the last table entry.
        if (worldIndex >= GameController.I.upgradeC.worldUpgradeRewards.Length)
        {
            worldIndex = GameController.I.upgradeC.worldUpgradeRewards.Length - 1;
        }

        WorldIndexUpgradeRewards currentWorldRewards = worldUpgradeRewards[worldIndex];

        MissionUpgradeRewards currentMissionRewards = null;
        for (int i = 0; i < currentWorldRewards.missionRewards.Length; i++)
        {
            if (currentWorldRewards.missionRewards[i].missionType == missionType)
            {
                currentMissionRewards = currentWorldRewards.missionRewards[i];
                break;
            }
        }

        if (currentMissionRewards != null)
        {
            // Example: 3 common rolls at 0.5 and 1 rare roll at 0.2, others zero, give weights 1.5
            // and 0.2; a draw of 1.6 is above 1.5, not above 1.5 plus the uncommon 0, but at most
            // 1.7, so the result is rare.
            float totalCommonUpgrades = currentMissionRewards.commonUpgNumberOfRolls * currentMissionRewards.commonUpgProbabilityPerRoll;
            float totalUncommonUpgrades = currentMissionRewards.uncommonUpgNumberOfRolls * currentMissionRewards.uncommonUpgProbabilityPerRoll;
            float totalRareUpgrades = currentMissionRewards.rareUpgNumberOfRolls * currentMissionRewards.rareUpgProbabilityPerRoll;
            float totalEpicUpgrades = currentMissionRewards.epicUpgNumberOfRolls * currentMissionRewards.epicUpgProbabilityPerRoll;
            float totalLegendaryUpgrades = currentMissionRewards.legendaryUpgNumberOfRolls * currentMissionRewards.legendaryUpgProbabilityPerRoll;
            float totalUpgrades = totalCommonUpgrades + totalUncommonUpgrades + totalRareUpgrades + totalEpicUpgrades + totalLegendaryUpgrades;
            float result = SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, 0, totalUpgrades);
            if (result <= totalCommonUpgrades)
            {
                rarity = Upgrade.Rarity.common;
            }
            else if (result <= totalCommonUpgrades + totalUncommonUpgrades)
            {
                rarity = Upgrade.Rarity.uncommon;
            }
            else if (result <= totalCommonUpgrades + totalUncommonUpgrades + totalRareUpgrades)
            {
                rarity = Upgrade.Rarity.rare;
            }
            else if (result <= totalCommonUpgrades + totalUncommonUpgrades + totalRareUpgrades + totalEpicUpgrades)
            {
                rarity = Upgrade.Rarity.epic;
            }
            else if (result <= totalCommonUpgrades + totalUncommonUpgrades + totalRareUpgrades + totalEpicUpgrades + totalLegendaryUpgrades)
            {
                rarity = Upgrade.Rarity.legendary;
            }
            else
            {
                // Only reachable if the draw exceeds the summed weights; rarity then stays common.
                Debug.LogError("Couldn't set upgrade reward rarity");
            }
        }
        else
        {
            // No table row for this mission type also leaves the default common rarity.
            Debug.LogError("Couldn't find mission reward table for mission type: " + missionType);
        }

        return rarity;
    }

    /// <summary>
    /// Maps a rarity to its inspector prefab; an unknown rarity logs two errors, the second because
    /// the prefab is still null, and an unassigned prefab field logs the second one alone.
    /// </summary>
    public GameObject GetUpgradePrefab(Upgrade.Rarity rarity)
    {
        GameObject upgradePrefab = null;

        if(rarity == Upgrade.Rarity.common)
        {
            upgradePrefab = commonUpgradePrefab;
        }
        else if(rarity == Upgrade.Rarity.uncommon)
        {
            upgradePrefab = uncommonUpgradePrefab;
        }
        else if(rarity == Upgrade.Rarity.rare)
        {
            upgradePrefab = rareUpgradePrefab;
        }
        else if(rarity == Upgrade.Rarity.epic)
        {
            upgradePrefab = epicUpgradePrefab;
        }
        else if(rarity == Upgrade.Rarity.legendary)
        {
            upgradePrefab = legendaryUpgradePrefab;
        }
        else
        {
            Debug.LogError("Couldn't get upgrade prefab based on rarity: " + rarity);
        }

        if(upgradePrefab == null)
        {
            Debug.LogError("Couldn't find suitable upgrade reward");
        }

        return upgradePrefab;
    }

    public Sprite GetUpgradeSprite(Upgrade.Type type)
    {
        if (type == Upgrade.Type.health)
        {
            return healthSprite;
        }
        else if (type == Upgrade.Type.damage)
        {
            return damageSprite;
        }
        else if (type == Upgrade.Type.capacity)
        {
            return capacitySprite;
        }
        else if (type == Upgrade.Type.cooldown)
        {
            return cooldownSprite;
        }
        else if (type == Upgrade.Type.armor)
        {
            return armorSprite;
        }
        else if (type == Upgrade.Type.ship)
        {
            return shipSprite;
        }
        else
        {
            Debug.LogError("Upgrade type not recognized");
            // Callers assigning this to an Image get no sprite for an unrecognized type.
            return null;
        }
    }

    /// <summary>
    /// Builds the display text for an upgrade, reading effectMultiplier differently per type:
    /// damage and capacity as a multiplier over 1 shown as a plus percentage, cooldown as a
    /// fraction shown as a minus percentage, ship and health as a flat amount, and armor as a flat
    /// amount to one decimal.
    /// </summary>
    public string GetUpgradeLabel(Upgrade upgrade)
    {
        string label = "";

        // Example: a damage multiplier of 1.15 gives (0.15 × 100) = 15, so the label reads "+15% "
        // and then the localized name.
        int percentleftOverPercent = Mathf.RoundToInt((upgrade.effectMultiplier - 1) * 100);

        if (upgrade.type == Upgrade.Type.cooldown)
        {
            // Example: a cooldown value of 0.1 gives 10, so the label reads "-10% " and then the
            // localized name.
            percentleftOverPercent = Mathf.RoundToInt(upgrade.effectMultiplier * 100);
        }
        else if (upgrade.type == Upgrade.Type.ship || upgrade.type == Upgrade.Type.health)
        {
            // Ship and health values are absolute amounts, so 23 is shown as "+23".
            percentleftOverPercent = Mathf.RoundToInt(upgrade.effectMultiplier);
        }

        string upgradeEffect = percentleftOverPercent.ToString();

        if (upgrade.type == Upgrade.Type.armor)
        {
            // Armor replaces the integer computed above with one decimal place, so 2.34 is shown
            // as "+2.3".
            upgradeEffect = (Mathf.Round(upgrade.effectMultiplier * 10f) / 10f).ToString();
        }

        BGEntity upgradeBGEntity = BG_Upgrades.GetEntity(upgrade.type.ToString());

        if (upgradeBGEntity == null)
        {
            Debug.LogError("No stats found for upgrade type: " + upgrade.type.ToString());
            // An empty label is returned when the type has no table row, so callers such as
            // UpgradePackage then show blank text.
            return "";
        }

        if (upgrade.type == Upgrade.Type.cooldown)
        {
            label = "-" + upgradeEffect + "% " + LocalizationController.I.GetLocalizedValue(BG_Upgrades._nameKey[upgradeBGEntity.Id]);
        }
        else if (upgrade.type == Upgrade.Type.armor || upgrade.type == Upgrade.Type.ship || upgrade.type == Upgrade.Type.health)
        {
            label = "+" + upgradeEffect + " " + LocalizationController.I.GetLocalizedValue(BG_Upgrades._nameKey[upgradeBGEntity.Id]);
        }
        else
        {
            // Damage and capacity take this branch, along with any other type not listed above.
            label = "+" + upgradeEffect + "% " + LocalizationController.I.GetLocalizedValue(BG_Upgrades._nameKey[upgradeBGEntity.Id]);
        }

        return label;
    }

    public Color GetUpgradeColor(Upgrade.Rarity rarity)
    {
        if (rarity == Upgrade.Rarity.common)
        {
            return commonColor;
        }
        else if (rarity == Upgrade.Rarity.uncommon)
        {
            return uncommonColor;
        }
        else if (rarity == Upgrade.Rarity.rare)
        {
            return rareColor;
        }
        else if (rarity == Upgrade.Rarity.epic)
        {
            return epicColor;
        }
        else if (rarity == Upgrade.Rarity.legendary)
        {
            return legendaryColor;
        }
        else
        {
            Debug.LogError("Upgrade rarity not recognized");
            // White is the fallback for an unrecognized rarity; GetUpgradeMaterial and
            // GetUpgradeLineMaterial return null in the same case.
            return Color.white;
        }
    }

    public Material GetUpgradeMaterial (Upgrade.Rarity rarity)
    {
        if (rarity == Upgrade.Rarity.common)
        {
            return commonMaterial;
        }
        else if (rarity == Upgrade.Rarity.uncommon)
        {
            return uncommonMaterial;
        }
        else if (rarity == Upgrade.Rarity.rare)
        {
            return rareMaterial;
        }
        else if (rarity == Upgrade.Rarity.epic)
        {
            return epicMaterial;
        }
        else if (rarity == Upgrade.Rarity.legendary)
        {
            return legendaryMaterial;
        }
        else
        {
            Debug.LogError("Upgrade rarity not recognized");
            return null;
        }
    }

    public Material GetUpgradeLineMaterial(Upgrade.Rarity rarity)
    {
        if (rarity == Upgrade.Rarity.common)
        {
            return commonLineMaterial;
        }
        else if (rarity == Upgrade.Rarity.uncommon)
        {
            return uncommonLineMaterial;
        }
        else if (rarity == Upgrade.Rarity.rare)
        {
            return rareLineMaterial;
        }
        else if (rarity == Upgrade.Rarity.epic)
        {
            return epicLineMaterial;
        }
        else if (rarity == Upgrade.Rarity.legendary)
        {
            return legendaryLineMaterial;
        }
        else
        {
            Debug.LogError("Upgrade rarity not recognized");
            return null;
        }
    }

    /// <summary>
    /// Rolls the end-of-mission upgrade rewards and spawns or fills a loot box with them; only the
    /// master client rolls, so a single client consumes the shared generator.
    /// </summary>
    public void CalculateUpgradeRewards(Mission.Type currentMissionType)
    {
        if (PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
        {
            return;
        }

        bool spawnedRewards = false;

        // Starts from the last table entry so worlds beyond the table reuse it; the entry for the
        // current world replaces it when that index is in range.
        WorldIndexUpgradeRewards currentWorldRewards = worldUpgradeRewards[worldUpgradeRewards.Length-1];

        if(WorldController.I.currentWorldIndex < worldUpgradeRewards.Length)
        {
            currentWorldRewards = worldUpgradeRewards[WorldController.I.currentWorldIndex];
        }

        // Demo challenge mode can swap in a different world's table; an out-of-range index keeps
        // the table already chosen.
        if (DemoController.I.demoModeEnabled && DemoController.I.gameMode == DemoController.Mode.challenge)
        {
            int index = DemoController.I.GetChallengeModeUpgradeWorldIndex();

            if (index < worldUpgradeRewards.Length)
            {
                currentWorldRewards = worldUpgradeRewards[index];
            }
        }

        //No rewards are rolled for the last boss mission
        if (GameController.I.missionC.currentMission != null && GameController.I.missionC.currentMission == GameController.I.missionC.bossMissions[GameController.I.missionC.bossMissions.Length - 1])
        {
            // This return happens before any random draw, so the final boss mission consumes no
            // reward rolls.
            return;
        }

        MissionUpgradeRewards rewards = null;
        foreach (MissionUpgradeRewards r in currentWorldRewards.missionRewards)
        {
            if (r.missionType == currentMissionType)
            {
                rewards = r;
                break;
            }
        }
        if(rewards == null)
        {
            // Custom missions may lack a reward row by design, so only other mission types log
            // when no row is found.
            if(currentMissionType != Mission.Type.custom)
                Debug.LogError("Upgrade controller couldn't find upgrade reward probabilities for mission type: " + currentMissionType);

            return;
        }

        List<Upgrade> upgradesToSpawn = new List<Upgrade>();

        byte[] rarities = null;
        byte[] types = null;
        float[] effects = null;

        // Each rarity is rolled independently: every roll spawns one upgrade when a 0..1 draw is
        // below that rarity's chance, so 3 rolls at 0.4 yield 0 to 3 commons, 1.2 on average.
        for (int i = 0; i < rewards.commonUpgNumberOfRolls; i++)
        {
            float probability = SeedRandom.Value(SeedRandom.Generator.currentMissionRewards);
            if (probability < rewards.commonUpgProbabilityPerRoll)
            {
                Upgrade.Rarity rarity = Upgrade.Rarity.common;
                Upgrade.Type type = CalculateUpgradeType(rarity);
                float upgradeStat = CalculateUpgradeStat(type, rarity);
                upgradesToSpawn.Add(Upgrade.CreateUpgradeInstance(rarity, type, upgradeStat));
                spawnedRewards = true;
            }
        }

        for (int i = 0; i < rewards.uncommonUpgNumberOfRolls; i++)
        {
            float probability = SeedRandom.Value(SeedRandom.Generator.currentMissionRewards);
            if (probability < rewards.uncommonUpgProbabilityPerRoll)
            {
                Upgrade.Rarity rarity = Upgrade.Rarity.uncommon;
                Upgrade.Type type = CalculateUpgradeType(rarity);
                float upgradeStat = CalculateUpgradeStat(type, rarity);
                upgradesToSpawn.Add(Upgrade.CreateUpgradeInstance(rarity, type, upgradeStat));
                spawnedRewards = true;
            }
        }

        for (int i = 0; i < rewards.rareUpgNumberOfRolls; i++)
        {
            float probability = SeedRandom.Value(SeedRandom.Generator.currentMissionRewards);
            if (probability < rewards.rareUpgProbabilityPerRoll)
            {
                Upgrade.Rarity rarity = Upgrade.Rarity.rare;
                Upgrade.Type type = CalculateUpgradeType(rarity);
                float upgradeStat = CalculateUpgradeStat(type, rarity);
                upgradesToSpawn.Add(Upgrade.CreateUpgradeInstance(rarity, type, upgradeStat));
                spawnedRewards = true;
            }
        }

        for (int i = 0; i < rewards.epicUpgNumberOfRolls; i++)
        {
            float probability = SeedRandom.Value(SeedRandom.Generator.currentMissionRewards);
            if (probability < rewards.epicUpgProbabilityPerRoll)
            {
                Upgrade.Rarity rarity = Upgrade.Rarity.epic;
                Upgrade.Type type = CalculateUpgradeType(rarity);
                float upgradeStat = CalculateUpgradeStat(type, rarity);
                upgradesToSpawn.Add(Upgrade.CreateUpgradeInstance(rarity, type, upgradeStat));
                spawnedRewards = true;
            }
        }

        for (int i = 0; i < rewards.legendaryUpgNumberOfRolls; i++)
        {
            float probability = SeedRandom.Value(SeedRandom.Generator.currentMissionRewards);
            if (probability < rewards.legendaryUpgProbabilityPerRoll)
            {
                Upgrade.Rarity rarity = Upgrade.Rarity.legendary;
                Upgrade.Type type = CalculateUpgradeType(rarity);
                float upgradeStat = CalculateUpgradeStat(type, rarity);
                upgradesToSpawn.Add(Upgrade.CreateUpgradeInstance(rarity, type, upgradeStat));
                spawnedRewards = true;
            }
        }

        // Boss missions can add one guaranteed legendary ship upgrade on top of the rolls when the
        // current scenario enables hull rewards after bosses.
        if(currentMissionType == Mission.Type.boss)
        {
            if (ScenarioController.I.currentScenario.hullUpgradeRewardsAfterBoss)
            {
                Upgrade.Rarity rarity = Upgrade.Rarity.legendary;
                Upgrade.Type type = Upgrade.Type.ship;
                float upgradeStat = CalculateUpgradeStat(type, rarity);
                upgradesToSpawn.Add(Upgrade.CreateUpgradeInstance(rarity, type, upgradeStat));
                spawnedRewards = true;
            }
        }

        if (upgradesToSpawn.Count > 0)
        {
            // Parallel arrays sharing one index per upgrade, built so the data can be handed to
            // LootBoxController; the byte casts require every rarity and type enum value to fit in
            // 0..255.
            rarities = new byte[upgradesToSpawn.Count];
            types = new byte[upgradesToSpawn.Count];
            effects = new float[upgradesToSpawn.Count];

            for (int i = 0; i < upgradesToSpawn.Count; i++)
            {
                rarities[i] = (byte)upgradesToSpawn[i].rarity;
                types[i] = (byte)upgradesToSpawn[i].type;
                effects[i] = upgradesToSpawn[i].effectMultiplier;
            }
        }

        // spawnedRewards is set exactly when an upgrade is added to the list, so the arrays are
        // never null when passed on.
        if (spawnedRewards)
        {
            LootBoxController lootBoxController = GameController.I.variables.playerShip.GetComponent<LootBoxController>();

            // Pirate fights are flagged to the loot box through the current mission's specific
            // enemy faction.
            bool pirates = false;

            //Check if this is a pirate fight
            if(GameController.I.missionC.currentMission && GameController.I.missionC.currentMission.specificEnemyFaction == ShipFaction.Faction.pirate)
            {
                pirates = true;
            }

            lootBoxController.SpawnOrFillLootBox(rarities, types, effects, null, null, null, pirates);
        }
    }

    /// <summary>
    /// Turns a relative increase into an absolute new maximum before syncing, so every client sets
    /// the same value instead of adding the increase again.
    /// </summary>
    public void UpgradeShipHull(float healthIncrease)
    {
        //Get the current max + the healthIncrease amount 
        int newMaxHealth = Mathf.RoundToInt(GameController.I.variables.playerShip.health.maxHullHealth + healthIncrease);

        //Apply the health upgrade for this client
        UpgradeShipHullFromEvent(newMaxHealth);

        //Pass the observe value as a parameter to this RaiseEvent
        object[] parameters = new object[] { newMaxHealth };
        // RaiseEventOptions.Default delivers only to the other clients, which is why the local
        // client applies the upgrade directly above.
        PhotonNetwork.RaiseEvent(NetworkingController.I.upgradePlayerShip, parameters, RaiseEventOptions.Default, SendOptions.SendReliable);
    }

    /// <summary>
    /// Upgrades the player's ship hull from the network event
    /// </summary>
    /// <param name="toHealth"></param>
    private void UpgradeShipHullFromEvent(int toHealth)
    {
        // Runs on the upgrading client and, through the event handler, on each receiving client.
        Ship playerShip = GameController.I.variables.playerShip;

        //Store all the current healths before the upgrade        
        List<float> healthPercentages = new List<float>();
        // healthPercentages[i] must line up with playerShip.interactables[i], so the list is built
        // from that same list in the same order; interactables without a health component record
        // 1.
        foreach(Interactable interactable in playerShip.interactables)
        {
            //For each interactable, record current percentage of health
            if (interactable.interactableHealth)
            {
                //Example, if an interactable has 10/20 health, store 0.5
                healthPercentages.Add(interactable.interactableHealth.currentHealth / interactable.interactableUpgrade.maxHealth);
            }
            else
            {
                healthPercentages.Add(1);
            }
        }

        //First, determine how much health needs to be added to the hull as the hull was upgraded
        float healthDifference = toHealth - playerShip.health.maxHullHealth;

        //Upgrade the max hull health to the value we recieve
        playerShip.health.maxHullHealth = toHealth;

        //Base the current health on the new max health 
        playerShip.health.currentHullHealth += healthDifference;

        //Update the health bar ui 
        playerShip.health.healthSlider.UpdateSliders(playerShip.health,true);

        //First increase the max health of all interactables that are connected to the hull and that don't have upgrade parts installed by the player
        for (int i = 0; i < playerShip.interactables.Count; i++)
        {
            // Only interactables that have both health and upgrade components and the
            // scale-with-hull flag get their recorded percentage re-applied, so one at 10/20 stays
            // at half health after the change.
            if (playerShip.interactables[i].interactableHealth && playerShip.interactables[i].interactableUpgrade && playerShip.interactables[i].interactableUpgrade.scaleHealthWithHullUnlessInstalledByPlayer)
            {
                float playerUpgradedMaxHealth = playerShip.interactables[i].interactableUpgrade.maxHealth;

                playerShip.interactables[i].interactableHealth.SetHealthPercent(healthPercentages[i]);
            }
        }

        if (PlaytestController.I.debugCanvasEnabled)
        {
            string debugText = "Player ship upgraded to health " + toHealth.ToString();

            PlaytestController.I.debugCanvas.UpdateNotesAndStats(debugText);
        }
    }

    private void NetworkingClient_EventReceived(EventData obj)
    {
        // Ignores every event code except the player ship upgrade.
        if (obj.Code == NetworkingController.I.upgradePlayerShip)
        {
            // The payload must be an object[] with a boxed int first, matching what
            // UpgradeShipHull sends.
            int newMaxHealth = (int)((object[])obj.CustomData)[0];

            UpgradeShipHullFromEvent(newMaxHealth);
        }
    }

    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
