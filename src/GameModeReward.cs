/*
 * A reward whose sprite and localization key are both set on the asset and returned unchanged.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Rewards/Game Mode Reward")]
public class GameModeReward : Reward
{
    public Sprite sprite;
    public string descriptionKey;

    public override Sprite GetSprite()
    {
        return sprite;
    }

    public override string GetDescriptionKey()
    {
        return descriptionKey;
    }
}
