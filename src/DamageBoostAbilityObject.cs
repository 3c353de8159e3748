/*
 * Ability effect whose trigger only hands the object back through DisableAbility.
 */
using UnityEngine;

public class DamageBoostAbilityObject : AbilityObject
{
    public override void TriggerAbility()
    {
        base.TriggerAbility();

        DisableAbility();
    }
}
