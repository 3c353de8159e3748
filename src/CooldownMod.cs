/*
 * Triggering the mod raises the charge of each eligible interactable on the player ship to 95% and
 * outlines each one it changes.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Cooldown Mod")]
public class CooldownMod : Mod
{
    public override void TriggerModEffect()
    {
        base.TriggerModEffect();

        if (GameController.I && GameController.I.variables.playerShip && GameController.I.variables.playerShip.interactables.Count > 0)
        {
            for (int i = 0; i < GameController.I.variables.playerShip.interactables.Count; i++)
            {
                Interactable thisInteractable = GameController.I.variables.playerShip.interactables[i];

                // Destroyed entries and interactables in inactive objects are skipped. Only idle
                // or unusable ones qualify, and only if their upgrade can be upgraded, allows
                // cooldown upgrades and their charge is below 1.
                if (thisInteractable && thisInteractable.gameObject.activeInHierarchy)
                {
                    if (thisInteractable.state == Interactable.State.idle || thisInteractable.state == Interactable.State.unusable)
                    {
                        if (thisInteractable.interactableUpgrade && thisInteractable.interactableUpgrade.canBeUpgraded && thisInteractable.interactableUpgrade.canUpgradeCooldown && thisInteractable.currentChargePercent < 1)
                        {
                            HighlightInteractable(thisInteractable);
                            // A station at 0.2 charge ends at 0.95 here.
                            thisInteractable.currentChargePercent = 0.95f;
                        }
                    }
                }
            }
        }
    }
}
