/*
 * Defines a mod asset whose effect, on the master client, weakens every active enemy ship. It adds
 * weakenToAdd vulnerability points to each interactable that has a vulnerability, opens its health
 * panel, and outlines it. The base effect runs on every client before the master check.
 */
using Photon.Pun;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = ("Mods/Weaken Mod"))]
public class WeakenMod : Mod
{
    [Header("Weaken Mod")]
    [SerializeField] int weakenToAdd = 5;

    public override void TriggerModEffect()
    {
        base.TriggerModEffect();

        if (!PhotonNetwork.IsMasterClient) return;

        if (GameController.I && GameController.I.variables)
        {
            if (GameController.I.variables.activeEnemyShips.Count > 0)
            {
                for (int i = 0; i < GameController.I.variables.activeEnemyShips.Count; i++)
                {
                    Ship activeShip = GameController.I.variables.activeEnemyShips[i];

                    if (activeShip.interactables.Count > 0)
                    {
                        for (int j = 0; j < activeShip.interactables.Count; j++)
                        {
                            Interactable interactable = activeShip.interactables[j];

                            // Interactables without health or vulnerability are skipped, so only
                            // vulnerable parts gain points and a visible panel.
                            if (interactable != null && interactable.interactableHealth != null && interactable.interactableHealth.interactableVulnerability != null)
                            {
                                interactable.interactableHealth.interactableVulnerability.AddVulnerabilityPoints(weakenToAdd);
                                interactable.interactableHealth.healthPanel.ToggleHealthPanel(true, true);

                                // outline
                                if (interactable.outline != null)
                                    interactable.outline.ToggleOutlineComponents(true, highlightColor, effectDuration);
                            }
                        }
                    }
                }
            }
        }
    }
}
