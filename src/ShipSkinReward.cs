/*
 * Reward asset for a ship skin, showing the skin's preview sprite and using its own nameKey, empty
 * by default.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Rewards/Ship Skin Reward")]

public class ShipSkinReward : Reward
{
    public ShipSkin skin;
    public string nameKey = "";


    public override Sprite GetSprite()
    {
        return skin.previewSprite;
    }

    public override string GetDescriptionKey()
    {
        return nameKey;
    }
}
