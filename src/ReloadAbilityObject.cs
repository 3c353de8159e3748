/*
 * Ability effect that, once grown, instantly reloads the player's ship guns within radius that are
 * neither broken nor unusable and have a manual reload, crediting the Character above it. It then
 * hides itself.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired.Utils;

public class ReloadAbilityObject : AbilityObject
{
    public override void TriggerAbility()
    {
        base.TriggerAbility();

        List<Gun> interactableGuns = new List<Gun>();

        foreach (Interactable item in ability.player.ship.interactables)
        {
            if (item is Gun
                && item.state != Interactable.State.broken
                && item.state != Interactable.State.unusable)
            {
                // Distance is measured in world space from this object's position to each gun and
                // compared with radius, which also equals the object's final scale.
                if ((item.transform.position - transform.position).magnitude <= radius)
                {
                    Gun gun = (Gun)item;

                    if (gun.manualReload)
                    {
                        interactableGuns.Add(gun); // in radius and can be reload manually
                    }
                }
            }
        }

        if (interactableGuns.Count > 0)
        {
            Character myCharacter = GetComponentInParent<Character>(); // me

            foreach (Gun gun in interactableGuns)
            {
                gun.manualReload.Reload(null, myCharacter, true); // close enough to allow instant reload by an ability
            }
        }

        DisableAbility();
    }
}
