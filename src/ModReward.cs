/*
 * A reward tied to a Mod. It falls back to the default achievement sprite when no mod or mod
 * sprite is set, and gives a null key when no mod is set.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Rewards/Mod Reward")]
public class ModReward : Reward
{
    [Header("Mod Reward")]
    public Mod mod;

    public override Sprite GetSprite()
    {
        if (mod && mod.sprite)
        {
            return mod.sprite;
        }
        return AchievementController.I.defaultAchievementSprite;
    }

    public override string GetDescriptionKey()
    {
        if (mod)
        {
            return mod.nameKey;
        }
        return null;
    }
}
