/*
 * Reward asset whose sprite and description key are set directly on the asset and returned
 * unchanged.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Rewards/Ship Reward")]

public class ShipReward : Reward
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
