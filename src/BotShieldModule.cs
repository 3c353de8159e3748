using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;


    // Part of Bot - handles all shield logic

    [RequireComponent(typeof(Bot))]
    public class BotShieldModule : MonoBehaviour
    {
        [Tooltip("Should the bot proactively use the shield, or only when repairing it")]
        public bool canUseShield = true;
        [Tooltip("Does the bot intelligently target the shield above things being targeted, or just place it over something and jump off")]
        public bool intelligentShielding = false;
        [Tooltip("Whether the bot can prioritize which interactables to protect based on their targeting priority level or just picks randomly")]
        [SerializeField]
        private bool shieldRandomInteractables = false;
        [Tooltip("How much randomness is added to the bot's prioritisation (0 = always targets most important, 1 = completely random)")]
        [Range(0f, 1f)]
        [SerializeField]
        private float prioritizationVariability = 0f;
        [Tooltip("The interactable the bot will hover the shield over")]
        [SerializeField]
        private Interactable favoriteInteractableToProtect;
        [Tooltip("The interactableSlot the bot will hover the shield over (if they don't have a favorite interactable to protect)")]
        [SerializeField]
        private InteractableSlot favoriteSlotToProtect;
        
        [Header("Debug")]
        [Tooltip("The interactable the bot is currently trying to protect")]
        [ReadOnly]
        [SerializeField]
        private Interactable currentInteractableToProtect;

        private Bot bot;
        private Vector3 moveVector = Vector3.zero;
        

        void OnEnable()
        {
            bot = GetComponent<Bot>();
        }

        /// <summary>
        /// Bubble movement runs every frame for smoothness, while Tick decides which item to
        /// protect.
        /// </summary>
        void Update()
        {
            // if bot is not master client, return
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            
            // this is just moving the shield bubble to match moveVector
            // this is called every frame because it's probably smoother than ticking at 1/3 sec
            
            // the initial moveVector is defined in tick //
            if (bot.characterState == Character.State.usingInteractable)
            {
                if (bot.interactableBeingUsed)
                {
                    ShieldController shield = bot.interactableBeingUsed as ShieldController;
                        if (shield != null)
                    {
                        if (shield.shieldBubble.gameObject.activeSelf)
                        {
                            if (currentInteractableToProtect)
                            {
                                if (currentInteractableToProtect.interactableHealth
                                    && currentInteractableToProtect.interactableHealth.shieldPosition)
                                {
                                    // moveVector points from the target to the bubble, so
                                    // subtracting it moves the bubble toward the target.
                                    moveVector = shield.shieldBubble.transform.position - currentInteractableToProtect.interactableHealth.shieldPosition.position;
                                }
                                else
                                {
                                    moveVector = shield.shieldBubble.transform.position - currentInteractableToProtect.transform.position;
                                }
                            }
                            else
                            {
                                moveVector = Vector3.zero;
                            }

                            // Within 0.5 units the bubble counts as arrived; a bot without
                            // intelligent shielding then steps off, and an intelligent one stays
                            // to follow its target.
                            if (moveVector.magnitude > 0.5f)
                            {
                                shield.shieldBubble.transform.position -= moveVector.normalized * shield.movementSpeed * Time.deltaTime;
                            }
                            else
                            {
                                if(!intelligentShielding)
                                {
                                    KickOffShield();
                                }
                            }
                        }
                    }
                }
            }
        }
        
        
        // called when bot ticks
        public void Tick()
        {
            // if bot is not master client, return
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            
            // we already know bot.interactableBeingUsed is shield from repair Module
            if (bot.characterState == Character.State.usingInteractable)
            {
                if (bot.interactableBeingUsed)
                {
                    ShieldController shield = bot.interactableBeingUsed as ShieldController;
                    if (shield != null)
                    {
                        // The bubble only turns on at full charge. Below that, the bot steps off
                        // only if the bubble is within 2 units of its target.
                        if (shield.currentChargePercent >= 1)
                        {
                            
                            if(intelligentShielding)
                            {
                               ShieldBotTarget shieldTarget = (ShieldBotTarget) shield.botTarget;
                                if (!shieldTarget.CheckIfShouldEnable(bot))
                                {
                                    KickOffShield();
                                    return;
                                }

                                // An intelligent shield drops targets that no bot is heading for
                                // any more, so a new one is picked below.
                                if (!IsBeingTargeted(currentInteractableToProtect))
                                {
                                    currentInteractableToProtect = null;
                                }
                            }
                            
                            // if current interactable to protect is null, choose a new one
                            if (!currentInteractableToProtect)
                            {
                                currentInteractableToProtect = ChooseInteractableToProtect();
                            }
                            
                            // now if current interactable to protect is still null, we can't shield - bot stays on the shield - return
                            // also if shield is already on, return
                            if (currentInteractableToProtect && !shield.shieldBubble.gameObject.activeInHierarchy)
                            {
                                shield.ToggleShieldBubble(true);
                                return;
                            }
                            
                        }
                        else
                        {
                            if (moveVector.magnitude < 2f)
                            {
                                KickOffShield();
                            }
                        }
                    }
                }
            }
        }
        
        // called to check if interactable is being targeted by another bot
        bool IsBeingTargeted(Interactable interactable)
        {
            if(interactable && interactable.interactableHealth && interactable.interactableHealth.targetedByBotIndicator && interactable.interactableHealth.targetedByBotIndicator.activeInHierarchy)
            {
                return true;
            }

            return false;
        }
        
        private Interactable ChooseInteractableToProtect()
        {
            // The favourite item, then the favourite slot, override all selection, even if they
            // are already shielded.
            if (favoriteInteractableToProtect != null)
            {
                return favoriteInteractableToProtect;
            }
            
            if (favoriteSlotToProtect != null)
            {
                return favoriteSlotToProtect.interactableInSlot;
            }
            
            if (bot.ship.interactables.Count <= 0)
            {
                Debug.LogError("Ship doesn't have any interactables for bot to shield");
                return null;
            }
            
            List<Interactable> eligibleInteractables = new List<Interactable>();
            // first, populate eligible interactables with all ship interactables with healthPanels
            for (int i = 0; i < bot.ship.interactables.Count; i++)
            {
                if(bot.ship.interactables[i].interactableHealth)
                {
                    eligibleInteractables.Add(bot.ship.interactables[i]);
                }
            }

            // don't want bot taking into account shielding if we are protecting a random interactable
            if (!shieldRandomInteractables)
            {
                // ok now we want to remove any interactables that are already under shield protection by another shield
                eligibleInteractables = RemoveShieldedInteractables(eligibleInteractables);

                // now that we have an array of interactables that need protection, let's shield them
                if (eligibleInteractables.Count > 0)
                {
                    // shuffle the array so there's a little more variability between which they pick (if not shielding closest interactable)
                    // shuffle algorithm also prevents edge case where they cycle between two of the same interactables over and over again
                    for (int i = 0; i < eligibleInteractables.Count; i++)
                    {
                        Interactable temp = eligibleInteractables[i];
                        int randomIndex = UnityEngine.Random.Range(i, eligibleInteractables.Count);
                        eligibleInteractables[i] = eligibleInteractables[randomIndex];
                        eligibleInteractables[randomIndex] = temp;
                    }
                    
                    if (intelligentShielding)
                    {
                        // sort the array so that the closest interactable to where the bot is currently going is at the start
                        List<Interactable> targetedInteractables = new List<Interactable>();
                        for (int i = 0; i < eligibleInteractables.Count; i++)
                        {
                            if (IsBeingTargeted(eligibleInteractables[i]))
                            {
                                targetedInteractables.Add(eligibleInteractables[i]);
                            }
                        }
                    
                        if (targetedInteractables.Count > 0)
                        {
                            return GetClosestInteractableToShield(targetedInteractables);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // sort the array to prioritize targets who are higher in the bot's priority list
                        eligibleInteractables.Sort((item1, item2) => item2.interactableHealth.botTargetingPriority.CompareTo(item1.interactableHealth.botTargetingPriority));
                        for (int i = 0; i < eligibleInteractables.Count; i++)
                        {
                            if (prioritizationVariability <= 0)
                            {
                                return eligibleInteractables[i];
                            }
                            else
                            {
                                // Rounds the number to the nearest int.
                                int roundedNumber = Mathf.RoundToInt(eligibleInteractables.Count * prioritizationVariability);

                                int randomIndex = UnityEngine.Random.Range(0, roundedNumber);
                                return eligibleInteractables[randomIndex];
                            }
                        }
                    }
                }
            }

            // This fallback is reached for random shielding, or when no eligible items are left.
            // It picks from all ship interactables, including ones without health.
            int randomInteractableIndex = UnityEngine.Random.Range(0, bot.ship.interactables.Count);
            Interactable selected = bot.ship.interactables[randomInteractableIndex];
            return selected;
        }
        
        // checks for intersecting shields and removes any interactables shielded by an existing shield from eligibleInteractables
        private List<Interactable> RemoveShieldedInteractables(List<Interactable> targetableInteractables)
        {
            List<Interactable> interactablesToRemove = new List<Interactable>();

            // The check only runs when the ship has more than one shield. With one shield the only
            // bubble is this bot's own, so nothing is removed.
            if (bot.ship.shieldControllers.Count > 1)
            {
                for (int j = 0; j < bot.ship.shieldControllers.Count; j++)
                {
                    //if shield is active
                    if (bot.ship.shieldControllers[j].shieldBubble.gameObject.activeInHierarchy)
                    {
                        for (int i = 0; i < targetableInteractables.Count; i++)
                        {
                            if (Vector3.Distance(bot.ship.shieldControllers[j].shieldBubble.transform.position,
                                         targetableInteractables[i].transform.position) <
                                     bot.ship.shieldControllers[j].shieldBubble.transform.lossyScale.x / 2)
                            {
                                interactablesToRemove.Add(targetableInteractables[i]);
                            }
                            
                        }
                    }
                }
            }
            
            // ok now we remove interactables that are already shielded from our targetableInteractables list
            if (interactablesToRemove.Count > 0)
            {
                for (int i = 0; i < interactablesToRemove.Count; i++)
                {
                    // Removal happens after the loops, so the lists aren't changed while they're
                    // being iterated; an item inside two bubbles is removed once, and the second
                    // Remove does nothing.
                    targetableInteractables.Remove(interactablesToRemove[i]);
                }
            }
            
            return targetableInteractables;
        }

        private Interactable GetClosestInteractableToShield(List<Interactable> interactablesToCheck)
        {
            if (interactablesToCheck == null || interactablesToCheck.Count <= 0)
            {
                return null;
            }
            
            Interactable closestInteractable = interactablesToCheck[0];
            
            if (interactablesToCheck.Count == 1)
            {
                return closestInteractable;
            }
            
            // This assumes the bot is using a shield; it is only reached from the shield-selection
            // path in Tick.
            var shield = bot.interactableBeingUsed as ShieldController;
            float closestDistance = float.PositiveInfinity;

            for (int i = 0; i < interactablesToCheck.Count; i++)
            {
                float distance = Vector3.Distance(interactablesToCheck[i].transform.position,
                    shield.shieldBubble.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestInteractable = interactablesToCheck[i];
                }
            }
            
            return closestInteractable;
        }

        
        // deactivates shield on bot if already on
        private void KickOffShield()
        {
            if (bot.interactableBeingUsed)
            {
                ShieldController shield = bot.interactableBeingUsed as ShieldController;
                if (shield != null)
                {
                    shield.Deactivate();
                }
            }
            // The target is cleared even when there is no shield, so the next mount picks a fresh
            // target.
            currentInteractableToProtect = null;
        }

    }
