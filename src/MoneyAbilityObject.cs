/*
 * Ability effect that, once grown to full radius, returns itself to its Ability through
 * DisableAbility.
 */
using UnityEngine;

public class MoneyAbilityObject : AbilityObject
{
    [Tooltip("How much cash nearby players each receive when ability is activated")]
    [SerializeField]
    private int cashAmount = 50;

    public override void TriggerAbility()
    {
        base.TriggerAbility();

        DisableAbility();
    }
}
