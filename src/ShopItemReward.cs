/*
 * Reward asset wrapping a ShopItem, falling back to the default achievement sprite or a null key
 * when the item or its sprite is unassigned.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Rewards/Shop Item Reward")]

public class ShopItemReward : Reward
{
    public ShopItem shopItem;


    public override Sprite GetSprite()
    {
        // Unity's bool conversion treats an unassigned or destroyed object as false, so either
        // missing piece selects the fallback.
        if (shopItem && shopItem.sprite)
        {
            return shopItem.sprite;
        }
        else
        {
            return AchievementController.I.defaultAchievementSprite;
        }
        
    }


    public override string GetDescriptionKey()
    {
        if (shopItem)
        {
            return shopItem.itemNameKey;
        }
        else
        {
            return null;
        }
    }
}
