using Pathfinding;
using Photon.Pun;
using UnityEngine;


    // This class handles all of the bot's repairing functions
    // The bot is able to repair a damaged interactable with a toolbox.
    // They are also capable of proactively extinguishing fires with a fire extinguisher.

public class BotRepairModule : MonoBehaviour
{
    /// <summary>
    /// This is used in GetRepairPriority as a fraction of max health. For example, with max health
    /// 100 and 0.5, hull damage over 50 falls back to the default priority. At 1, that needs damage
    /// above the full max health.
    /// </summary>
    [Tooltip("If an interactable has partial damage over this % of its health and the repair timer is still active, the bot will consider it requiring repair")]
    [Range(0f, 1f)]
    public float partialDamageRepairThreshhold = 1f;
    
    [Tooltip("Whether the bot will prioritize hull breaches if oxygen dips below a threshhold")]
    public bool prioritizeBreachesWhenOxygenLow = true;
    [Tooltip("If ship oxygen is below this threshhold bot will prioritize repairing any broken hull breaches")]
    [Range(0f, 1f)]
    public float oxygenBreachPriorityThreshhold = 50f;
    
    [Tooltip("Whether the bot can repair ship damage in addition to standard interactables")]
    public bool canRepairShip = true;
    
    [Header("Debug Options")]
    [Tooltip("Whether or not the bot uses toolboxes to repair breaches, or just repairs them without")]
    [SerializeField]
    private bool usesToolboxes = true;

    private Bot bot;

    void OnEnable()
    {
        if (!bot)
        {
            bot = GetComponent<Bot>();
        }
    }
    
    /// <summary>
    /// Bot decisions run only on the master client; other clients see the results through the
    /// network.
    /// </summary>
    public void Tick()
    {
        // if bot is not master client, return
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        
        if (bot.characterState == Character.State.repairing)
        {
            // Repairing state and item state must agree; on a mismatch the item is released and
            // the target cleared so the bot doesn't get stuck.
            if (bot.interactableBeingUsed.state != Interactable.State.beingRepaired)
            {
                Debug.LogError("Repairing item that isn't being repaired: " + gameObject + ", " + bot.interactableBeingUsed);
                bot.interactableBeingUsed.Deactivate();
                bot.SetCurrentTarget(null, true);
                return;
            }
            else if(!(bot.interactableBeingUsed is ShipDamageIndicator) && bot.interactableBeingUsed.interactableHealth == null)
            {
                Debug.LogError("Repairing item without health component: " + gameObject + ", " + bot.interactableBeingUsed);
                bot.interactableBeingUsed.Deactivate();
                bot.SetCurrentTarget(null, true);
                return;
            }
        }
        
        // Check if bot should stop extinguishing fires
        else if (bot.characterState == Character.State.firingExtinguisher)
        {
            // Spraying stops as soon as the bot leaves the target, the target loses its health or
            // fire link, or the fire goes out.
            if (bot.currentTarget == null || !bot.IsAtDestination(bot.currentTarget) || bot.currentTarget.interactable == null || bot.currentTarget.interactable.interactableHealth == null || !bot.currentTarget.interactable.interactableHealth.interactableFire.isOnFire)
            {
                bot.SetCurrentTarget(null, true);
            }
        }
    }
    
    // called by Bot Target Finder Module
    // indicates whether the bot should try to repair the interactable that is a potential target
    // the bot can start repairing anything that is both damaged and if the repair timer is still active
    // bot will also repair broken items
    public bool ShouldRepair(Interactable target)
    {
        if (target == null)
        {
            return false;
        }
        if (!(target is ShipDamageIndicator) && target.interactableHealth == null)
        {
            return false;
        }
        // This check runs before the broken check, so a broken item that is burning or in use is
        // not repaired either.
        if (!target.botTarget.CanBeRepaired(bot, false))
        {
            return false;
        }
        // if target is broken, return true (this will always get prioritized)
        if (target && target.state == Interactable.State.broken)
        {
            return true;
        }
        
        // otherwise check if partial damage over the threshhold
        if (target.interactableHealth)
        {
            if (target.interactableHealth.currentHealth < target.interactableUpgrade.maxHealth)
            {
                if (target.interactableHealth.healthPanel)
                {
                    if(target.interactableHealth.healthPanel.repairCountdownCoroutine != null)
                    {
                        // Partially damaged items count only while their repair countdown is
                        // running and nobody is using or repairing them.
                        if (target.interactableHealth.interactable.state == Interactable.State.idle || target.interactableHealth.interactable.state == Interactable.State.unusable)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }
    
    // Input is an interactable to repair
    // Returns a repair priority
    public int GetRepairPriority(Interactable target)
    {
        if(target == null || target.interactableHealth == null)
        {
            return 5;
        }
        
        //If the interactble is grossly beyond repair, use the target's default priority
        if(target.interactableHealth.currentRepairableHullDamage > target.interactableUpgrade.maxHealth * partialDamageRepairThreshhold)
        {
            return target.botTarget.defaultPriority;
        }

        // if survival, use the target's default priority
        if(GameController.I.missionC.currentMission != null)
        {
            if(GameController.I.missionC.currentMission.type == Mission.Type.survival)
            {
                return target.botTarget.defaultPriority;
            }
        }

        return 4;
    }
    
    // A special bool that let's the bot know whether or not an interactable is on fire. 
    // This determines whether the bot can/will use their extinguisher instead of a toolbox, since usually they're required to.
    // I.e. a fire breaks a dispenser. It still needs a fire extinguisher to be used, instead of a toolbox, to put it out so the dispenser can be repaired.
    public bool IsOnFire(Interactable target)
    {
        if (target.interactableHealth && target.interactableHealth.interactableFire)
        {
            if (target.interactableHealth.interactableFire.isOnFire)
            {
                return true;
            }
        }
        return false;
    }

    // called on trigger stay with the door collider
    // part of Bot Repair Module (since mostly involved with repairs)
    // assign bot a path to broken doors so they can repair them
    // bots will also move out of try to repair doors that are being repaired directly in front of them
    void OnTriggerStay(Collider other)
    {
        // This fires every physics step while the bot stays inside a door trigger, so it can
        // reroute a walking or idle bot at any time.
        if (other.CompareTag("Door"))
        {
            if(bot.characterState == Character.State.idle || bot.characterState == Character.State.walking || bot.characterState == Character.State.wandering_botOnly)
            {
                DoorInteractable door = other.GetComponent<DoorInteractable>();
                if(door.state == Interactable.State.broken)
                {
                    if(bot.currentTarget != door.botTarget)
                    {
                        // handle if carrying a package
                        if (bot.packageBeingCarried != null)
                        {
                            // A broken door takes priority over the current delivery. A bomb is
                            // dropped by the door rather than destroyed, and every other
                            // non-toolbox package is destroyed.
                            if (bot.packageBeingCarried.packageType != Package.Type.toolbox)
                            {
                                // drop package - destroy
                                if (bot.packageBeingCarried.packageType == Package.Type.bomb)
                                {
                                    bot.packageBeingCarried.Drop(null, door.packageDropPosition.position, true);
                                }
                                else
                                {
                                    bot.packageBeingCarried.DropAndDestroy();
                                }  
                            }
                        }
                        
                        // go to door
                        bot.SetCurrentTarget(new BotTargetPriority(door.botTarget, 1));
                    }
                }
                else if(door.state == Interactable.State.beingRepaired)
                {
                    // move out of way of door if being repaired
                    if(bot.interactableBeingUsed != door)
                    {
                        if(bot.characterState != Character.State.idle)
                        {
                            Vector3 fromBotToSteeringTarget = ((RichAI)bot.ai).steeringTarget - transform.position;
                            Vector3 fromBotToDoor = door.transform.position - transform.position;

                            // The bot only stops if its next steering point lies toward the door,
                            // within 90 degrees; a bot already moving away keeps its path.
                            if (Mathf.Abs(Vector3.Angle(fromBotToSteeringTarget, fromBotToDoor)) < 90f)
                            {
                                bot.SetCurrentTarget(null, true);
                            }
                        }
                    }
                }
            }
        }
    }
}
