using Photon.Pun;
using UnityEngine;

/// <summary>
/// A bot that leaves its dock with ammo once the launcher is full, reloads a gun that needs it, and
/// goes back to the dock.
/// </summary>
public class AmmoBot : HelperBot {

    public override void Start()
    {
        base.Start();
        ChangeCharacterState(State.idle, false);
    }
    public override void Tick()
    {
        // Only the owning client drives the decisions, and the results spread through state RPCs.
        if (!photonView.IsMine)
            return;

        // While docked the bot waits until the launcher has fully charged.
        if(isDocked && launcher.currentChargePercent < 1)
        {
            return;
        }

        if(characterState == State.beingSuckedOut_botOnly || characterState == State.frozen)
        {
            return;
        }

        if (!isDocked && currentTarget != null && IsAtDestination(currentTarget))
        {
            Gun gun = currentTarget.interactable as Gun;
            if(gun != null && packageBeingCarried && gun.manualReload && packageModule.CanUsePackageOnInteractable(Package.Type.ammo, gun))
            {
                // After reloading, the target is cleared so the next tick looks for another gun or
                // returns the bot to the dock.
                gun.manualReload.Reload(packageBeingCarried, this, true);
                SetCurrentTarget(null);
            }
            else
            {
                if (currentTarget == launcher.botTarget)
                {
                    // Reaching the dock still holding ammo refills the battery, because that ammo
                    // is destroyed on reset and was never used.
                    bool refillBattery = false;
                    if (packageBeingCarried != null)
                    {
                        refillBattery = true;
                    }
                    ResetToDock(refillBattery);
                }
                else
                {
                    SetCurrentTarget(null);
                }
            }
        }
        else if(isDocked && launcher.currentChargePercent >= 1)
        {
            // The bot only leaves when some gun can use ammo, so a fully charged launcher can stay
            // full with the bot docked.
            Interactable interactableToUsePackageOn = packageModule.FindInteractableToUsePackageOn(Package.Type.ammo);
            if(interactableToUsePackageOn)
            {
                // we are fully charged - leave dock    
                launcher.DispensePackage(this);
                ToggleIsDocked(false, false);
                SetCurrentTarget(new BotTargetPriority(interactableToUsePackageOn.botTarget, 1));
            }
        }
        else if(!isDocked)
        {
            // if there is a package being carried currently, check if it's still usable on our current target because bots like to switch to other packages before using the one they are carrying
            if (packageBeingCarried && currentTarget != null)
            {
                Gun gun = currentTarget.interactable as Gun;
                if (gun != null)
                {
                    if (!packageModule.CanUsePackageOnInteractable(Package.Type.ammo, gun))
                    {
                        // our target doesn't need that package, so we will drop it and search for a new target again
                        SetCurrentTarget(null);
                    }
                    // The bot keeps walking to a gun that still needs the ammo, and the dock
                    // fallback below is skipped.
                    return;
                }
            }

            // under normal circumstances, we will just check if we're carrying ammo and look for a target
            if (packageBeingCarried != null)
            {
                if (currentTarget == null || currentTarget == launcher.botTarget)
                {
                    Interactable interactableToUsePackageOn = packageModule.FindInteractableToUsePackageOn(Package.Type.ammo);
                    if (interactableToUsePackageOn)
                    {
                        SetCurrentTarget(new BotTargetPriority(interactableToUsePackageOn.botTarget, 1));
                        return;
                    }
                }
            }

            // if we don't find a target, head back to dock
            HeadBackToDock();
        }    
    }
}
