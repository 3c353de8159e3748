/*
 * Reward that unlocks a character ability. It shows that ability's sprite, or the default
 * achievement sprite, and its description key, or an empty key when no ability is set.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Rewards/Ability Reward")]
public class AbilityReward : Reward
{
    public Ability characterAbility;

    public override Sprite GetSprite()
    {
        if (characterAbility && characterAbility.sprite)
        {
            return characterAbility.sprite;
        }
        else
        {
            return AchievementController.I.defaultAchievementSprite;
        }
    }

    public override string GetDescriptionKey()
    {
        if (characterAbility)
        {
            return characterAbility.descriptionKey;
        }
        else
        {
            return "";
        }
    }
}
