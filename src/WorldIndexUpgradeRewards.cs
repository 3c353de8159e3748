/*
 * Holds serializable inspector data for upgrade rewards. Each world index lists, per mission type,
 * a number of rolls and a per-roll success chance for each rarity. A separate table gives per-type
 * weights for a given rarity.
 */
using UnityEngine;

[System.Serializable]
public class WorldIndexUpgradeRewards
{
    public int worldIndex;
    public MissionUpgradeRewards[] missionRewards;
}
[System.Serializable]
public class MissionUpgradeRewards
{
    public Mission.Type missionType;

    [Tooltip("How many chances at getting an upgrade are there")]
    public int commonUpgNumberOfRolls = 1;
    public int uncommonUpgNumberOfRolls = 1;
    public int rareUpgNumberOfRolls = 1;
    public int epicUpgNumberOfRolls = 1;
    public int legendaryUpgNumberOfRolls = 1;

    [Tooltip("For each chance of getting an upgrade, how likely is a successful result")]
    [Range(0f, 1f)]
    public float commonUpgProbabilityPerRoll;
    [Range(0f, 1f)]
    public float uncommonUpgProbabilityPerRoll;
    [Range(0f, 1f)]
    public float rareUpgProbabilityPerRoll;
    [Range(0f, 1f)]
    public float epicUpgProbabilityPerRoll;
    [Range(0f, 1f)]
    public float legendaryUpgProbabilityPerRoll;
}
[System.Serializable]
public class UpgradeTypeProbabilityByRarity
{
    public Upgrade.Rarity rarity;

    /// <summary>
    /// The type values default to 1, so all types start with an equal value until they are tuned in
    /// the inspector.
    /// </summary>
    [Range(0f, 1f)]
    public float health = 1f;
    [Range(0f, 1f)]
    public float damage = 1f;
    [Range(0f, 1f)]
    public float capacity = 1f;
    [Range(0f, 1f)]
    public float cooldown = 1f;
    [Range(0f, 1f)]
    public float armor = 1f;
    [Range(0f, 1f)]
    public float ship = 1f;
}
