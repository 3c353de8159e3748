/*
 * Lets a bot use the repair pulse only when it is fully charged and at least
 * minNumberOfRepairsForBots interactables would benefit. The loop applies the same broken,
 * beingRepaired and inUse filters as the pulse itself. It counts an interactable when it has
 * repairable hull damage above zero rather than when its health is below maximum. For example,
 * with a minimum of 4, three damaged interactables give false.
 */
using Photon.Pun;
using UnityEngine;

public class RepairPulseBotTarget : BotTarget
{
    private RepairPulse repairPulse;

    protected override void OnEnable()
    {
        base.OnEnable();
        // The RepairPulse must sit on the same GameObject, because CanBeUsed reads it without a
        // null check.
        repairPulse = GetComponent<RepairPulse>();
    }

    public override bool CanBeUsed(Bot bot)
    {
        if (base.CanBeUsed(bot))
        {
            if (repairPulse.currentChargePercent < 1) return false;

            int damagedInteractables = 0;
            if (ship && ship.interactables.Count > 0)
            {
                for (int i = 0; i < ship.interactables.Count; i++)
                {
                    if (ship.interactables[i] == null || ship.interactables[i].interactableUpgrade == null) continue;
                    InteractableHealth health = ship.interactables[i].interactableHealth;
                    if (ship.interactables[i].state == Interactable.State.broken)
                    {
                        // Count only if enough repairable damage is left
                        if (!health || health.currentRepairableHullDamage < repairPulse.repairAmount)
                        {
                            continue;
                        }
                    }
                    else if (ship.interactables[i].state == Interactable.State.beingRepaired || ship.interactables[i].state == Interactable.State.inUse)
                    {
                        continue;
                    }

                    if (health && health.currentRepairableHullDamage > 0)
                    {
                        damagedInteractables++;
                    }
                }
            }

            if(damagedInteractables >= repairPulse.minNumberOfRepairsForBots)
            {
                return true;
            }
        }
        return false;
    }
}
