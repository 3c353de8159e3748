/*
 * On each enable, tints the from and to rarity icons of an item-swap prompt using the candidate
 * swap held by the parent DialoguePanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwapDialogueMessagePanel : MonoBehaviour
{
    [SerializeField] Image fromItemRarityIcon;
    [SerializeField] Image toItemRarityIcon;

    void OnEnable()
    {
        // Reset to white first so a previous swap's colors do not linger when a side has no item.
        fromItemRarityIcon.color = Color.white;
        toItemRarityIcon.color = Color.white;

        DialoguePanel panel = GetComponentInParent<DialoguePanel>();
        // The from icon is colored only when the interactable, its upgrade and that upgrade's
        // stats are all present.
        if (panel.possibleSwapFromInteractable != null && panel.possibleSwapFromInteractable.interactableUpgrade && panel.possibleSwapFromInteractable.interactableUpgrade.interactableStats)
        {
            fromItemRarityIcon.color = GameController.I.upgradeC.GetUpgradeColor(panel.possibleSwapFromInteractable.interactableUpgrade.interactableStats.rarity);
        }

        if(panel.possibleSwapToItem != null)
        {
            // The target item's rarity is taken at the current world index.
            toItemRarityIcon.color = GameController.I.upgradeC.GetUpgradeColor(panel.possibleSwapToItem.GetRarityByWorldIndex(WorldController.I.currentWorldIndex, true));
        }
    }
}
