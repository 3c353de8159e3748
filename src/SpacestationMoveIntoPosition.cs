/*
 * Extends the base ToggleBots so it also switches the station arms' bots. Switching on starts only
 * arm 0's active bots. Switching off stops the active bots on every arm and logs any empty slot.
 * The station is taken from this same object on enable, and without it the method does nothing,
 * not even the base toggle.
 */
using FMODUnity;
using UnityEngine;

public class SpacestationMoveIntoPosition : ShipMoveIntoPosition
{
    private BossRotatingSpacestation spacestation;

    private void OnEnable()
    {
        spacestation = GetComponent<BossRotatingSpacestation>();
    }

    public override void ToggleBots(bool on)
    {
        if (spacestation == null)
            return;

        base.ToggleBots(on);

        if (spacestation.arms != null && spacestation.arms.Length > 0)
        {
            // Only arm 0 is switched on here, which matches EnableFirstArm. The other arms are
            // switched on later as the station rotates to them.
            if (on)
            {
                //Enable the first arm's bots
                foreach (Bot b in spacestation.arms[0].ship.botController.bots)
                {
                    if (b.gameObject.activeInHierarchy)
                    {
                        b.tickEnabled = true;
                        b.Tick();
                        b.TogglePathfinding(true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < spacestation.arms.Length; i++)
                {
                    if (spacestation.arms[i] != null)
                    {
                        // An arm slot that is still empty is skipped and logged below.
                        foreach (Bot b in spacestation.arms[i].ship.botController.bots)
                        {
                            if (b.gameObject.activeInHierarchy)
                            {
                                // Switching off stops ticking and pathfinding but does not call
                                // Tick.
                                b.tickEnabled = false;
                                b.TogglePathfinding(false);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Spacestation arm not found: " + i);
                    }
                }
            }
        }
        else
            Debug.LogError("Spacestation has no arms");
    }
}
