/*
 * Defines an upgrade asset with a rarity, a type and an effect multiplier. The multiplier is
 * stored as an ObscuredFloat, which keeps the value encrypted in memory behind a plain float
 * property.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
[CreateAssetMenu]
public class Upgrade : ScriptableObject
{
    public enum Rarity
    {
        common,
        uncommon,
        rare,
        epic,
        legendary
    }
    public enum Type
    {
        health,
        damage,
        capacity,
        cooldown,
        armor,
        ship
    }

    public Rarity rarity;
    public Type type;
    [SerializeField]
    private ObscuredFloat _effectMultiplier = 1;   //hidden variable to reduce cheating
    public float effectMultiplier
    {
        get
        {
            return _effectMultiplier;
        } 
        set
        {
            _effectMultiplier = value;
        }
    }


    /// <summary>
    /// A customEffectMultiplier of 0, the default, means the value is calculated from the upgrade
    /// controller for the type and rarity. For this reason an explicit zero multiplier cannot be
    /// requested.
    /// </summary>
    public static Upgrade CreateUpgradeInstance(Upgrade.Rarity upgradeRarity, Upgrade.Type upgradeType, float customEffectMultiplier = 0f)
    {
        Upgrade newUpgrade = ScriptableObject.CreateInstance<Upgrade>();
        newUpgrade.rarity = upgradeRarity;
        newUpgrade.type = upgradeType;

        if (customEffectMultiplier == 0)
        {
            newUpgrade.effectMultiplier = GameController.I.upgradeC.CalculateUpgradeStat(upgradeType, upgradeRarity);
        }
        else
            newUpgrade.effectMultiplier = customEffectMultiplier;

        return newUpgrade;
    }
}
