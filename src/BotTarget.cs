using System;
using ExitGames.Client.Photon.StructWrapping;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;


// This component simply identifies an interactable as a target that can be used by bots. 
// This makes it easier to establish what bots are allowed to target.
// It also allows us to throw any extra logic related to bot targeting into a separate component.
public class BotTarget : MonoBehaviourPun
{
    //_____________________________________//

    [Header("Usable By Bots")]
    [Tooltip("Whether or not player's can select this interactable as a delegation target for bots")]
    public bool canBeDelegatedToBots = true;

    //_____________________________________//
    
    [Header("Priority")]
    [Range(1, 5)]
    public int defaultPriority = 3;
    
    //_____________________________________//
    
    [Header("Debug")]
    [Tooltip("Is this target currently a bot's favorite interactable/package?")]
    public bool isDelegationTarget;
    
    
    //_____________________________________//

    // Stuff
    public Interactable interactable;
    public Package package;

    // general stuff
    private Ship _ship;
    /// <summary>
    /// The ship is looked up lazily from the parents and cached after the first non-null result.
    /// </summary>
    public Ship ship { get { if (_ship == null) _ship = GetComponentInParent<Ship>(); return _ship; } }

    protected virtual void OnEnable()
    {
        interactable = GetComponent<Interactable>();
        package = GetComponent<Package>();
    }

    // returns whether a general cleanup bot can use this target as specifically not a repair or use target)
    public virtual bool CanBeUsed(Bot bot)
    {
        if (interactable == null || !interactable.gameObject.activeInHierarchy)
        {
            return false;
        }
        
        if(interactable.state != Interactable.State.idle)
        {
            return false;
        }

        // if the bot is carrying a package, make sure the interactable can use the package.
        if (bot.packageBeingCarried && !bot.packageModule.CanUsePackageOnInteractable(bot.packageBeingCarried.packageType, interactable))
        {
            return false;
        }
        return true; 
    }

    // returns whether a bot can repair this target
    public virtual bool CanBeRepaired(Bot bot, bool requireToolbox = true)
    {
        if (interactable == null || !interactable.gameObject.activeInHierarchy)
        {
            return false;
        }

        if (!(interactable is ShipDamageIndicator) && interactable.interactableHealth == null)
        {
            return false;
        }

        // Burning items must be put out before they can be repaired.
        if (interactable.interactableHealth && interactable.interactableHealth.interactableFire)
        {
            if (interactable.interactableHealth.interactableFire.isOnFire)
            {
                return false;
            }
        }
            
        if(interactable.state == Interactable.State.beingRepaired || interactable.state == Interactable.State.inUse)
        {
            return false;
        }

        // Broken items are accepted once they are active, not burning and free, even when a
        // toolbox is required.
        if (interactable.state == Interactable.State.broken)
        {
            return true;
        }
        
        // check if bot is carrying a toolbox because some isBroken interactables does not require a toolbox, ie: lowGravityGenerator, nuclearReactor
        if (requireToolbox)
        {
            // The toolbox rule only applies when the caller asks for it; ShouldRepair passes
            // false.
            if (bot == null || !bot.packageModule.IsCarrying(Package.Type.toolbox))
            {
                return false;
            }
        }

        // damaged
        if (interactable.interactableHealth && interactable.interactableHealth.currentRepairableHullDamage > 0)
        {
            return true;
        }

        return false;
    }

    // returns whether a bot can extinguish fires on this target
    public virtual bool CanBeExtinguished(Bot bot, bool requireExtinguisher = true)
    {
        if (interactable == null || !interactable.gameObject.activeInHierarchy || interactable.interactableHealth == null || interactable.interactableHealth.interactableFire == null)
        {
            return false;
        }

        if (requireExtinguisher)
        {
            if (bot == null || !bot.packageModule.IsCarrying(Package.Type.extinguisher))
            {
                return false;
            }
        }
        // on fire
        if (interactable.interactableHealth.interactableFire.isOnFire)
        {
            return true;
        }

        return false;
    }
    
    // returns true if a bot should try to pick up a package (e.g. it has no other behavioral conditions blocking it)
    // used to define nearbyPackage and targetPackage
    public virtual bool PackageCanBePickedUp(Bot bot)
    {
        if(package == null || !package.gameObject.activeInHierarchy)
        {
            return false;
        }
        
        // Packages can only be picked up while they rest on the ground, so ones in mid-air or
        // being carried are skipped.
        if (package.floorCheck.state == FloorCheck.State.onFloor && package.canBePickedUp)
        {
            return true;
        }
        return false;
    }
}
