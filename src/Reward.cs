/*
 * Base asset for rewards. It returns the controller's default sprite and an empty key unless a
 * subclass overrides them.
 */
using UnityEngine;

[System.Serializable]
public class Reward : ScriptableObject
{
    public virtual Sprite GetSprite()
    {
        return AchievementController.I.defaultAchievementSprite;
    }

    public virtual string GetDescriptionKey()
    {
        return "";
    }
}
