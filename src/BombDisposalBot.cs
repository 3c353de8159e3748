/*
 * Drives a helper bot that leaves its dock to pick up a loose bomb on the ship, carries it to the
 * incinerator, and then walks back to dock. Only the master client runs Tick. Each call works
 * through a fixed chain of guards and target choices and returns at the first one that acts, so
 * one tick makes at most one decision. A counter of bombs collected since the last dock limits
 * each trip to one bomb and decides whether docking refills the launcher battery. ResetToDock
 * clears that counter before handing off to the base docking logic.
 */
using Photon.Pun;
using UnityEngine;

public class BombDisposalBot : HelperBot
{
    [Header("Bomb Disposal Debug")]
    [Tooltip("How many bombs this bot has disposed of since last docked")]
    [ReadOnly] [SerializeField] int bombsDisposedSinceLastCharge;

    public override void Tick()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        // A docked bot waits until the launcher is fully charged, so nothing below can dispense or
        // undock before then.
        if (isDocked && launcher.currentChargePercent < 1)
        {
            return;
        }

        // A frozen bot, or one being sucked out, makes no decisions this tick.
        if (characterState == State.beingSuckedOut_botOnly || characterState == State.frozen)
        {
            return;
        }

        // if this bot is targeting the incinerator, but isn't carrying a bomb, something is wrong
        if (currentTarget != null && currentTarget == ship.incinerator.botTarget && packageBeingCarried == null)
        {
            SetCurrentTarget(null);
            return;
        }

        if (currentTarget != null && currentTarget.package != null && currentTarget.package.characterHoldingPackage != null && currentTarget.package.characterHoldingPackage != this)
        {
            // if this bot is targeting a package, but is no longer the character holding that package, something is wrong
            SetCurrentTarget(null);
            return;
        }

        if(packageBeingCarried && currentTarget == null)
        {
            // if this bot is picked up a bomb, but doesn't have a target, try to set a target for the incinerator
            BotTarget incinerator = packageModule.FindInteractableToUsePackageOn(Package.Type.bomb).botTarget;
            if(incinerator != null)
            {
                SetCurrentTarget(new BotTargetPriority(incinerator, 1));
                return;
            }
        }

        if (currentTarget == null || currentTarget == launcher.botTarget)
        {
            // if this bot is targeting itself, or isn't targeting anything at all, try and find a target
            BotTarget targetBot = FindBombToPickUp();
            // After a pickup the search returns null. When the incinerator check above later
            // clears the target, the flow falls through to HeadBackToDock instead of collecting a
            // second bomb.
            if (targetBot)
            {
                SetCurrentTarget(new BotTargetPriority(targetBot, 1));
                return;
            }
        }
        
        // With nothing to do, a bot out on the ship returns to dock, while a docked bot stays put
        // and keeps waiting.
        if (currentTarget == null)
        {
            if (!isDocked)
            {
                HeadBackToDock();
            }

            return;
        }

        // Reaching this point docked means a bomb was found at full charge. The launcher hands the
        // bot a package and the bot undocks, and the dispense RPC also drops the launcher charge
        // to zero.
        if(isDocked)
        {
            launcher.DispensePackage(this);
            ToggleIsDocked(false, false);
        }

        if (IsAtDestination(currentTarget))
        {
            if (currentTarget != null)
            {
                // Docking refills the launcher battery only when no bomb was collected this trip.
                // For example, a trip that picked up one bomb docks with refillBattery false.
                if (currentTarget == launcher.botTarget)
                {
                    bool refillBattery = false;
                    if(bombsDisposedSinceLastCharge <= 0)
                    {
                        refillBattery = true;
                    }
                    ResetToDock(refillBattery);
                }
                else if (currentTarget == ship.incinerator.botTarget)
                {
                    if (packageBeingCarried)
                    {
                        // Puts the incinerator into its in-use state with this bot as the user.
                        // Once the bot carries nothing, the incinerator check near the top of Tick
                        // clears this target.
                        currentTarget.interactable.ChangeInteractableState(this, Interactable.State.inUse);
                    }
                    else
                    {
                        Debug.LogError("Bomb disposal bot arrived at incinerator without a bomb");
                    }
                }
                else if(currentTarget.package && currentTarget.PackageCanBePickedUp(this))
                {
                    // The pickup counts toward the one-bomb limit. Clearing the target lets the
                    // next tick aim at the incinerator through the carried-bomb branch.
                    currentTarget.package.Pickup(this);
                    bombsDisposedSinceLastCharge++;
                    SetCurrentTarget(null);
                }
                else
                {
                    Debug.LogError("Bomb disposal bot arrived at target interactable that isn't launcher or incinerator");
                }
            }
            else
            {
                Debug.LogError("Bomb disposal bot arrived at target that isn't package, launcher or incinerator");
            }
        }
        else
        {
            // if we're not at our destination, check if we should be walking
            if (characterState == State.idle)
            {
                ChangeCharacterState(State.walking, false);
            }
        }

        return;
    }

    /// <summary>
    /// Walks the ship's package children in hierarchy order and returns the bot target of the first
    /// BombPackage that this bot can pick up and no other bot is handling. Returns null if a bomb
    /// was already collected this trip, if there is no parent, or if nothing qualifies.
    /// </summary>
    BotTarget FindBombToPickUp()
    {
        // if we already picked one up, don't search for any
        if(bombsDisposedSinceLastCharge > 0)
        {
            return null;
        }

        Transform bombsParent = ship.packagesParent;
        if (bombsParent != null)
        {
            if (bombsParent.childCount > 0)
            {
                foreach (Transform package in bombsParent)
                {
                    Package packageComponent = package.GetComponent<Package>();
                    if (packageComponent && packageComponent.botTarget)
                    {
                        if (packageComponent.botTarget.PackageCanBePickedUp(this) && packageComponent is BombPackage && !targetFinderModule.OtherBotsDoingTask(packageComponent.botTarget))
                        {
                            return packageComponent.botTarget;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Zeroes the per-trip counter before docking so the next trip may collect a bomb again. The
    /// base call then docks the bot, drops any carried package and snaps it to the dock.
    /// </summary>
    public override void ResetToDock(bool refillBattery)
    {
        bombsDisposedSinceLastCharge = 0;
        base.ResetToDock(refillBattery);
    }
}
