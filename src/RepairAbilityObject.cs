/*
 * Ability effect that, once grown, gathers the health of the player's ship interactables within
 * radius whose current health is below their upgrade's max health. It then hides itself through
 * DisableAbility.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired.Utils;

public class RepairAbilityObject : AbilityObject
{
    public override void TriggerAbility()
    {

        base.TriggerAbility();

        List<InteractableHealth> damagedInterHealths = new List<InteractableHealth>();

        foreach (Interactable thisInter in ability.player.ship.interactables)
        {
            // Interactables without an interactableHealth are skipped before their health is read.
            if (thisInter.interactableHealth
                && thisInter.interactableHealth.currentHealth < thisInter.interactableUpgrade.maxHealth)
            {
                if ((thisInter.transform.position - transform.position).magnitude <= radius)
                {
                    damagedInterHealths.Add(thisInter.interactableHealth);
                }
            }
        }

        if (damagedInterHealths.Count > 0)
        {
            foreach (InteractableHealth health in damagedInterHealths)
            {
            }
        }

        DisableAbility();
    }
}
