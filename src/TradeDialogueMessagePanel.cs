/*
 * Prepares a two-item trade prompt whenever it is enabled. Each item's rarity icon takes that
 * rarity's color, and its text turns unaffordableColor when all players' combined balance is below
 * the discounted price. GetPriceForTradeItem applies discountPercent to the rarity price and
 * rounds to a whole number.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TradeDialogueMessagePanel : MonoBehaviour
{
    public string tradeCompleteKey = "";
    public string tradeFailedKey = "";
    [Range(0, 1f)]
    public float discountPercent = 0.2f;

    [SerializeField] Color unaffordableColor = Color.red;

    [SerializeField] TMP_Text item1Text;
    [SerializeField] Image item1RarityIcon;
    [SerializeField] TMP_Text item2Text;
    [SerializeField] Image item2RarityIcon;

    void OnEnable()
    {
        // Reset first so colors from an earlier trade do not carry over when an item slot is
        // empty.
        item1RarityIcon.color = Color.white;
        item1Text.color = Color.white;

        item2RarityIcon.color = Color.white;
        item2Text.color = Color.white;

        DialoguePanel panel = GetComponentInParent<DialoguePanel>();
        if(panel.possibleTradeItem1 != null)
        {

            // Item 1 is rated one world behind: world 3 uses index 2, and world 0 stays at 0
            // through the clamp.
            int adjustedRarityIndex = Mathf.Clamp(WorldController.I.currentWorldIndex - 1, 0, WorldController.I.totalNumberOfWorlds);
            Upgrade.Rarity rarity = panel.possibleTradeItem1.GetRarityByWorldIndex(adjustedRarityIndex, true);

            item1RarityIcon.color = GameController.I.upgradeC.GetUpgradeColor(rarity);

            int priceForItem = GetPriceForTradeItem(panel.possibleTradeItem1, rarity);

            // Compared against the balance of all players together, not any single wallet.
            if(GameController.I.walletC.GetTotalBalanceForAllPlayers() < priceForItem)
            {
                item1Text.color = unaffordableColor;
            }
        }
        if(panel.possibleTradeItem2 != null)
        {
            Upgrade.Rarity rarity = panel.possibleTradeItem2.GetRarityByWorldIndex(WorldController.I.currentWorldIndex, true);

            item2RarityIcon.color = GameController.I.upgradeC.GetUpgradeColor(rarity);

            int priceForItem = GetPriceForTradeItem(panel.possibleTradeItem2, rarity);

            if (GameController.I.walletC.GetTotalBalanceForAllPlayers() < priceForItem)
            {
                item2Text.color = unaffordableColor;
            }
        }

    }

    /// <summary>
    /// Returns 0 for a null item.
    /// </summary>
    public int GetPriceForTradeItem(ShopItem item, Upgrade.Rarity rarity)
    {
        if(item == null)
        {
            return 0;
        }

        // The rarity price is scaled by 1 − discountPercent and rounded. At the default 0.2, 150
        // becomes 120, and 99 becomes 79.2, which rounds to 79.
        int salePrice = Mathf.RoundToInt(item.GetPriceByRarity(rarity) * (1 - discountPercent));

        return salePrice;

    }
}
