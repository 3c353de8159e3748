using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Serialization;


    // This class handles all of the bot's functions and logic relating to packages
    // The bot can hold one package at a time and will try to deliver it to any interactables/ship components that need it.
    // I.e. load ammo into a gun, return a spacesuit, use an extinguisher on a ship fire, etc.

public class BotPackageModule : MonoBehaviour
{
    // shared logic + different types of bots    
    private Bot _bot;
    /// <summary>
    /// Lazily fetched because other components may call in before this one's OnEnable has run.
    /// </summary>
    private Bot bot { get { if (_bot == null) _bot = GetComponent<Bot>(); return _bot; } }
     
    [Tooltip("Whether the bot can proactively search for bombs and mark them as their target package")]
    public bool canPickupBombs = true;
    public bool canPickupNearbyPackages = false;
    public float nearbyPackageRadius = 5f; // if a package is close by to bot, it will consider it for their targetPackage

   // Given a package they are carrying, prioritize different interactables to use/give package to
   // If no package, interactable = null
   // i.e. prioritize broken doors if carrying a toolbox
    public Interactable FindInteractableToUsePackageOn(Package.Type packageType)
    {
        Interactable targetInteractable = null;

        // Randomising first means ties between equally valid targets don't always go to the same
        // interactable.
        List<Interactable> interactables = bot.targetFinderModule.RandomizeInteractableList(bot.ship.interactables);
        
        // if there is a launcher on the ship (i.e. ship has asteroids)
        // bots should not try to reload it with a cannonball
        HelperBot helperBot = bot as HelperBot;
        HelperBot launcherBot = helperBot;
        // The launcher is removed so a carried cannonball never goes into it; it is reloaded some
        // other way.
        if(helperBot != null)
        {
            if(launcherBot.launcher != null)
            {
                if(interactables.Contains(launcherBot.launcher))
                {
                    interactables.Remove(launcherBot.launcher);
                }
            }
        }
        
        // The favourite target moves to the front, so it wins whenever it qualifies, but it is
        // only placed there if it is already in the ship's list.
        if(bot.favoriteTarget != null)
        {
            if(bot.favoriteTarget.interactable)
            {
                if(interactables.Contains(bot.favoriteTarget.interactable))
                {
                    interactables.Remove(bot.favoriteTarget.interactable);
                    interactables.Insert(0, bot.favoriteTarget.interactable);
                }
            }
        }
        
        if(packageType == Package.Type.toolbox)
        {
            if(bot.repairModule.prioritizeBreachesWhenOxygenLow)
            {
                if (bot.ship.health.healthSlider.oxygenMeter != null)
                {
                    // The threshold is compared with the raw oxygen level, so its 0 to 1 slider
                    // range in the inspector doesn't match this scale; the default of 50 is what
                    // makes it work.
                    if (bot.ship.health.healthSlider.oxygenMeter.oxygenLevel <
                        bot.repairModule.oxygenBreachPriorityThreshhold)
                    {
                        // The loop works on a copy because it removes items from and inserts them
                        // into the original list. Each broken breach goes to the front, ahead of
                        // the favourite target.
                        List<Interactable> interactableHullBreaches = new List<Interactable>(interactables);
                        for (int i = 0; i < interactableHullBreaches.Count; i++)
                        {
                            if (interactableHullBreaches[i] is HullBreach)
                            {
                                if (interactableHullBreaches[i].state == Interactable.State.broken)
                                {
                                    interactables.Remove(interactableHullBreaches[i]);
                                    interactables.Insert(0, interactableHullBreaches[i]);
                                }
                            }
                        }
                    }
                }
            }
        }
        
        for(int i = 0; i < interactables.Count; i++)
        {
            // not checking for other bots doing tasks if need to use a bomb - (prioritize defusing fires)
            if(packageType != Package.Type.bomb && bot.targetFinderModule.OtherBotsDoingTask(interactables[i].botTarget))
            {
                continue;
            }

            if(!CanUsePackageOnInteractable(packageType, interactables[i]))
            {
                continue;
            }

            // The toolbox check is stricter than CanUsePackageOnInteractable; the item must also
            // pass ShouldRepair, with its fire, in-use and repair-timer rules.
            if(packageType == Package.Type.toolbox)
            {
                if (!bot.repairModule.ShouldRepair(interactables[i]))
                {
                    continue;
                }
            }

            // The first match in list order wins, so the ordering steps above decide the priority.
            targetInteractable = interactables[i];
            break;
        }    
        
        return targetInteractable;
    }
    
    // given package, and interactable, will return true if bot should use their package on the interactable
    public bool CanUsePackageOnInteractable(Package.Type packageType, Interactable interactable)
    {
        if (interactable == null || interactable.botTarget == null)
        {
            return false;   
        }
        
        if (!interactable.usableByBots)
        {
            return false;
        }
       
        switch (packageType)
        {
            case Package.Type.toolbox:
            {
                // This is the item's upgraded max health, not a base value, so upgraded items
                // count as damaged until they are back to their upgraded full health.
                if (interactable.interactableHealth
                    && interactable.interactableHealth.currentHealth < interactable.interactableUpgrade.maxHealth)
                {
                    return true;
                }
                if(interactable is ShipDamageIndicator && interactable.state == Interactable.State.broken)
                {
                    return true;
                }

                break;
            }
            case Package.Type.ammo:
            {
                Gun gun = interactable as Gun;
                if (gun != null && gun.manualReload && bot.gunModule && bot.gunModule.RequiresAmmo(gun))
                {
                    // A gun is only reloaded when it is free or being used, not when broken or
                    // locked.
                    if (gun.state == Interactable.State.idle 
                        || gun.state == Interactable.State.inUse)
                    {
                        return true;
                    }
                }
                break;
            }
            case Package.Type.extinguisher:
            {
                if (interactable.interactableHealth && interactable.interactableHealth.interactableFire)
                {
                    if (interactable.interactableHealth.interactableFire.isOnFire)
                    {
                        return true;
                    }
                }
                break;
            }
            case Package.Type.bomb:
            {
                if (interactable is Incinerator)
                {
                    return true;
                }
                
                break;
            }
            case Package.Type.spacesuit:
            {
                Dispenser dispenser = interactable as Dispenser;
                if (dispenser != null)
                {
                    if (dispenser.packageType == Package.Type.spacesuit)
                    {
                        // A spacesuit can only be returned to an unlocked spacesuit dispenser; any
                        // other dispenser type is rejected.
                        if (dispenser.state == Interactable.State.idle)
                        {
                            return true;
                        }
                    }
                } 
                break;
            }
        }
        return false;
    }
    
    public bool IsCarrying(Package.Type packageType)
    {
        if(bot.packageBeingCarried == null)
        {
            return false;
        }

        if (bot.packageBeingCarried.packageType == packageType)
        {
            return true;
        }
        
        return false;
    }
    
    void OnDrawGizmosSelected()
    {
        if (canPickupNearbyPackages)
        {
            Gizmos.DrawWireSphere(transform.position, nearbyPackageRadius);
        }
        
    }
}
