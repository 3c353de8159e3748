using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

[RequireComponent(typeof(BotRepairModule))]
public class RepairBot : HelperBot
{
    [SerializeField] GameObject extinguisherPrefab;

    public override void Tick()
    {
        if (!photonView.IsMine)
            return;

        if (isDocked && launcher.currentChargePercent < 1)
        {
            return;
        }

        if(characterState == State.beingSuckedOut_botOnly || characterState == State.frozen)
        {
            return;
        }

        if (repairModule)
        {
            // The repair module runs every tick before the targeting, even while the bot is
            // docked.
            repairModule.Tick();
        }

        // if docked, look for targets and leave if we find one
        if (isDocked)
        {
            // check if we should leave dock (full charged and found a target to go to)
            BotTarget target = FindPotentialTarget();
            if (target != null)
            {
                // Leaving takes the dispensed package and empties the launcher charge before the
                // bot sets off.
                launcher.DispensePackage(this);
                ToggleIsDocked(false, false);
                SetCurrentTarget(new BotTargetPriority(target, 1));
            }
            return;
        }

        // if we're not carrying any packages, and aren't heading back to dock, our battery is probably empty and we should head back to dock
        if(packageBeingCarried == null)
        {
            if(currentTarget != launcher.botTarget)
            {
                HeadBackToDock();
                return;
            }
        }

        // if we are idle or currently targeting the dock, we may want to change targets (usually targeting dock means we are currently out of packages)
        if (characterState == State.idle || currentTarget == launcher.botTarget)
        {
            if(packageBeingCarried)
            {
                BotTarget nextTarget = FindPotentialTarget();
                if (nextTarget)
                {
                    SetCurrentTarget(new BotTargetPriority(nextTarget, 1));
                    return;
                }
                else if(currentTarget != launcher.botTarget)
                {
                    HeadBackToDock();
                    return;
                }
            }
        }

        if(currentTarget != null)
        {
            if(characterState != State.repairing && characterState != State.firingExtinguisher)
            {
                // if we can no longer do either of these things to a target, we should probably remove it
                if(currentTarget != launcher.botTarget && !currentTarget.CanBeRepaired(this, true) && !currentTarget.CanBeExtinguished(this, false))
                {
                    SetCurrentTarget(null);
                    return;
                }
            }

            if(IsAtDestination(currentTarget))
            {
                if(currentTarget == launcher.botTarget)
                {
                    // keep battery if we're not carrying a toolbox, otherwise refill it
                    bool refillBattery = false;
                    // The battery refills only when an unused toolbox comes back; this matches the
                    // existing comment.
                    if(packageBeingCarried != null && packageBeingCarried.packageType == Package.Type.toolbox)
                    {
                        refillBattery = true;
                    }
                    ResetToDock(refillBattery);
                }
                else
                {
                    if(characterState != State.repairing && characterState != State.firingExtinguisher)
                    {
                        // if the target is on fire, put it out
                        if (repairModule.IsOnFire(currentTarget.interactable))
                        {
                            // The extinguisher is created before the state changes, so the firing
                            // state has a package to use.
                            InstantiateExtinguisher();
                            ChangeCharacterState(State.firingExtinguisher, false);
                        }
                        // otherwise repair it
                        else
                        {
                            currentTarget.interactable.ChangeInteractableState(this, Interactable.State.beingRepaired);
                        }
                    }
                }
            }
        }
    }

    [PunRPC]
    protected override void ChangeCharacterStateSynced(byte toStateIndex)
    {
        bool extinguisherFinished = false;
        // The end of extinguishing is detected before the base change overwrites the state, and
        // only on the owner, so the drop happens once.
        if(photonView.IsMine && characterState == State.firingExtinguisher && toStateIndex != (byte)State.firingExtinguisher)
        {
            extinguisherFinished = true;
        }

        base.ChangeCharacterStateSynced(toStateIndex);

        if(extinguisherFinished && packageModule.IsCarrying(Package.Type.extinguisher))
        {
            packageBeingCarried.DropAndDestroy();
        }
    }

    /// <summary>
    /// The order of preference is a use for the carried package, then anything needing repair, then
    /// anything on fire.
    /// </summary>
    BotTarget FindPotentialTarget()
    {
        BotTarget target = null;
        if (packageBeingCarried != null)
        {
            if (currentTarget == null || currentTarget == launcher.botTarget)
            {
                Interactable interactableToUsePackageOn = packageModule.FindInteractableToUsePackageOn(packageBeingCarried.packageType);
                if (interactableToUsePackageOn)
                {
                    target = interactableToUsePackageOn.botTarget;
                }
            }
        }

        // if we can't find anything to use that package on, just try and find anything that needs repairing
        if(target == null)
        {
            Interactable fireInteractable = packageModule.FindInteractableToUsePackageOn(Package.Type.toolbox);
            if(fireInteractable)
            {
                target = fireInteractable.botTarget;
            }
        }

        // lower priority target is extinguisher usage
        if (!target)
        {
            Interactable fireInteractable = packageModule.FindInteractableToUsePackageOn(Package.Type.extinguisher);
            if (fireInteractable)
            {
                target = fireInteractable.botTarget;
            }
        }

        return target;
    }

    public void InstantiateExtinguisher()
    {
        if (!photonView.IsMine)
            return;

        // Any other package is destroyed first, because the bot carries only one package at a
        // time.
        if (packageBeingCarried != null && packageBeingCarried.packageType != Package.Type.extinguisher)
        {
            packageBeingCarried.DropAndDestroy();
        }

        photonView.RPC("InstantiateExtinguisherSynced", RpcTarget.All);
    }
    [PunRPC]
    void InstantiateExtinguisherSynced()
    {
        // Only the master creates the extinguisher, at the carrying position, and gives it to this
        // bot.
        if (PhotonNetwork.IsMasterClient)
        {
            int shipID = -1;
            if (ship)
            {
                shipID = ship.photonView.ViewID;
            }
            object[] instantiationInfo = new object[] { shipID };

            GameObject extinguisherObject = PhotonNetwork.InstantiateRoomObject(extinguisherPrefab.name, carryingPosition.position, carryingPosition.rotation, 0, instantiationInfo);
            Package package = extinguisherObject.GetComponent<Package>();

            package.Pickup(this);
        }
    }
}
