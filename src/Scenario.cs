/*
 * A ScriptableObject asset that describes one scenario: localization keys, gameplay multipliers,
 * loot and enemy overrides, developer-set starting loot and a ship skin. The 17 multipliers that a
 * player can edit can be packed into an object array and unpacked again. ScenarioController
 * rebuilds a custom scenario from such an array, which it reads from the room properties. The
 * array uses one fixed index order in both directions, so the two conversion methods must always
 * change together.
 */
using UnityEngine;

[CreateAssetMenu (menuName = "Scenario")]
[System.Serializable]
public class Scenario : ScriptableObject
{
    //text
    public string abbreviationKey = "scenario_custom_abbreviation";

    /// <summary>
    /// Localization key. ScenarioPanel and ScenarioToggle assign it to LocalizedText components,
    /// which resolve the displayed name.
    /// </summary>
    public string nameKey = "scenario_custom";

    public string descriptionKey = "scenario_custom_desc";

    public string shipAINameKey = "";
    
    //modifiers
    [Header ("Modifiers")]
    [Tooltip("Can players edit the variables for this scenario")]
    public bool isCustomScenario = true;

    /// <summary>
    /// Each multiplier defaults to 1.0, so a freshly created instance (as built by
    /// ScriptableObject.CreateInstance in the controller and panels) has every modifier at its
    /// baseline.
    /// </summary>
    public float shipHealth = 1.0f;

    public float oxygenDrain = 1.0f;

    public float playerDamage = 1.0f;
    
    public float overheat = 1.0f;
    
    public float ammoRespawn = 1.0f;

    public float enemyDamage = 1.0f;

    public float enemyHealth = 1.0f;

    public float enemyCrew = 1.0f;

    public float enemyMoveSpeed = 1.0f;

    public float mapSize = 1.0f;

    public float playerXP = 1.0f;

    /// <summary>
    /// Stored as an int, not a float. It is therefore boxed as an int in the object array and must
    /// be unboxed with an int cast, because unboxing it as a float would throw
    /// InvalidCastException.
    /// </summary>
    [Range(0,2)] 
    [Tooltip("0 = off, 1 = standard, 2 = 100% of red damage is permanent")]
    public int permanentDamage = 1;
    
    public float repairableDuration = 1.0f;

    public float hullBreachHealth = 1.0f;
    
    public float vulnerabilityDamage = 1.0f;
    
    public float bombDuration = 1.0f;

    public float bombDamage = 1.0f;

    public bool hullUpgradeRewardsAfterBoss = true;
    
    [Tooltip("Shop item that will spawn whenever a defensive item is rolled")]
    public string defensiveLootOverrideItem = "";
    
    [Tooltip("Shop item that will spawn whenever an offensive item is rolled")]
    public string offensiveInteractableLootOverrideItem = "";
    
    [Tooltip("Shop item that will spawn whenever an offensive item is rolled")]
    public string offensiveGunLootOverrideItem = "";
    
    /// <summary>
    /// An empty string disables the override: GetEnemyOverrideInteractable only looks up the shop
    /// item when this differs from "".
    /// </summary>
    [Tooltip("Interactable that is applied to every enemy if they have a spare slot")]
    public string enemyInteractableOverride = "";

    public DialogueObject dialogueObject;

    public Sprite sprite;

    public Reward rewardRequiredToUnlock;

    [Header ("Dev Only Modifiers")]
    //Not implemented as a modifier in scenario panel. Edit in inspector
    public string[] startingItems;
    /// <summary>
    /// Read in parallel with startingItems, index by index, and passed together with it to the loot
    /// box.
    /// </summary>
    [Range(0, 4)]
    [Tooltip("0=common, 1=uncommon, 2=rare, 3=epic, 4=legendary")]
    public byte[] startingItemRarities;
    /// <summary>
    /// Each entry is cast to Upgrade.Type and paired by index with startingUpgradeRarities. The
    /// rarity array must be at least as long as this one, or the stat loop in
    /// SpawnStartingItemsAndUpgrades indexes past its end.
    /// </summary>
    [Range(0, 5)]
    [Tooltip("0=health, 1=damage, 2=capacity, 3=cooldown, 4=armor, 5=ship")]
    public byte[] startingUpgrades;
    [Range(0, 4)]
    [Tooltip("0=common, 1=uncommon, 2=rare, 3=epic, 4=legendary")]
    public byte[] startingUpgradeRarities;
    public string[] startingMods;

    //Differing on level, so no heirarchy
    public float enemyGunArmor;

    [Range(0, 4)]
    [Tooltip("0=health, 1=damage, 2=capacity, 3=cooldown, 4=armor")]
    public byte[] upgradesAppliedToEveryInt;

    [Range(0, 4)]
    [Tooltip("0=common, 1=uncommon, 2=rare, 3=epic, 4=legendary")]
    public byte[] upgradeAppliedRarities;

    [Header("Ship Skin")]
    public ShipSkin skin;
    
    //conversion functions
    public object[] ConvertCustomScenarioToObjectArray()
    {
        // This order is the wire format. Index 0 is shipHealth and index 16 is bombDamage, and
        // ConvertFromCustomScenarioObjectArray reads the same indices back. Inserting a field in
        // the middle shifts every later index on both sides.
        return new object[]
        {
            shipHealth,
            oxygenDrain, 
            playerDamage, 
            overheat, 
            ammoRespawn, 
            enemyDamage, 
            enemyHealth, 
            enemyCrew, 
            enemyMoveSpeed, 
            mapSize,  
            playerXP, 
            permanentDamage, 
            repairableDuration, 
            hullBreachHealth, 
            vulnerabilityDamage,
            bombDuration,
            bombDamage
        };
    }

    /// <summary>
    /// Rejects null input or fewer than 17 entries and logs an error, leaving every field at its
    /// current value; extra entries are ignored. Each cast unboxes, so an entry of a different
    /// boxed type (for example a double at index 0) throws instead of converting.
    /// </summary>
    public void ConvertFromCustomScenarioObjectArray(object[] data)
    {
        if (data == null || data.Length < 17)
        {
            Debug.LogError("Scenario object array not found");
            return;
        }

        shipHealth = (float)data[0];
        oxygenDrain = (float)data[1];
        playerDamage = (float)data[2];
        overheat = (float)data[3];
        ammoRespawn = (float)data[4];
        enemyDamage = (float)data[5];
        enemyHealth = (float)data[6];
        enemyCrew = (float)data[7];
        enemyMoveSpeed = (float)data[8];
        mapSize = (float)data[9];
        playerXP = (float)data[10];
        permanentDamage = (int)data[11];
        repairableDuration = (float)data[12];
        hullBreachHealth = (float)data[13];
        vulnerabilityDamage = (float)data[14];
        bombDuration = (float)data[15];
        bombDamage = (float)data[16];
    }

    [Header("Debug")]
    [SerializeField][TextArea (3, 10)] private string devDescription;
}
