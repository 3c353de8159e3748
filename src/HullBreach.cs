/*
 * Turns this interactable into a hull breach that pulls loose rigidbodies on its ship toward an
 * outside pull point for a set time, then keeps venting until it is repaired. BreakInteractable
 * calls BreachTheHull once health is at or below zero, which moves the breach from noBreach to
 * breaching. While breaching, FixedUpdate advances a timer, rebuilds the list of airborne
 * rigidbodies near the pull point, and filters them by line of sight, spacesuit or medbed state,
 * and bots heading here. It adds velocity toward the pull point to each one that passes and resets
 * the rest. When pullDuration runs out the breach becomes breached, and CompleteRepair returns it
 * to noBreach and stops both sound loops.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using FMODUnity;

public class HullBreach : Interactable
{
    [Header("Hull Breach")]
    [Tooltip("The gameobject that holds the girder models for when the breach is being fixed")]
    public GameObject girders;
    public GameObject brokenModel;
    
    [Header("Pushing Objects Into Space")]
    [Tooltip("Reference to the gameobject outside the ship that hull breach pulls characters/packages towards")]
    public Transform pullPoint;
    [Tooltip("How far away objects can be pulled from")]
    [SerializeField] float pullRadius = 10;
    [Tooltip("How fast objects are pulled towards the breach")]
    [SerializeField] float pullStrength = 10;
    [Tooltip("How many seconds the hole will pull for")]
    [SerializeField] float pullDuration = 5;
    [Tooltip("How close do objects need to be to get pushed into space")]
    [SerializeField] float pushRadius = 0.5f;

    [Tooltip("Layers of objects that get pulled towards breach")]
    [SerializeField] LayerMask pullLayerMask;

    [Tooltip("Layers to check against line of sight")]
    [SerializeField] LayerMask losLayerMask;
    [Tooltip("Positional offset to check line of sight from")]
    [SerializeField] Vector3 losPositionOffset = new Vector3(0, 3, 0);

    [Header("Particles")]
    [SerializeField] ParticleSystem[] breachingParticles;
    [SerializeField] ParticleSystem[] breachedParticles;

    [Header("SFX")]
    [EventRef][SerializeField] string airBlowoutSound;
    [EventRef][SerializeField] string airSuckingSoundLoop;
    FMOD.Studio.EventInstance airSuckingSoundInstance;
    [EventRef][SerializeField] string airEscapingSoundLoop;
    FMOD.Studio.EventInstance airEscapingSoundInstance;

    /// <summary>
    /// rbsNearby is rebuilt by CheckForNearbyRBs on every physics step while breaching.
    /// rbsPushedIntoSpace keeps every object that came within pushRadius for the rest of the
    /// current breach, and BreachTheHull clears it.
    /// </summary>
    List<Rigidbody> rbsNearby = new List<Rigidbody>();
    List<Rigidbody> rbsPushedIntoSpace = new List<Rigidbody>();

    [Header("Debug")]
    public BreachState _breachState = BreachState.noBreach;
    public enum BreachState
    {
        noBreach,
        breaching,
        breached
    }

    Color damageIndicatorDefaultColor;
    Collider triggerCollider;
    /// <summary>
    /// Seconds spent breaching, reset to zero by BreachTheHull.
    /// </summary>
    float timer;

    /// <summary>
    /// Reused by CheckIfLineOfSight for every raycast.
    /// </summary>
    RaycastHit hit;

    public override void OnEnable()
    {
        base.OnEnable();

        triggerCollider = GetComponent<Collider>();
        // Both loop instances are prepared here against this transform and the ship type. They are
        // started in BreachTheHull.
        airSuckingSoundInstance = AudioController.I.AssignLoopInstance(transform, airSuckingSoundLoop, airSuckingSoundInstance, ship.shipType, false);
        airEscapingSoundInstance = AudioController.I.AssignLoopInstance(transform, airEscapingSoundLoop, airEscapingSoundInstance, ship.shipType, false);
    }

    public override void Update()
    {
        base.Update();

        // While someone is repairing, they are snapped back to the entry position every frame,
        // except during the breaching phase.
        if(characterEntryPosition != null && state == State.beingRepaired && _breachState != BreachState.breaching && characterUsingObject != null)
        {
            TeleportCharacter(characterUsingObject, characterEntryPosition);
        }
    }

    void FixedUpdate()
    {
        if(_breachState == BreachState.breaching)
        {
            // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step. For example, with
            // a 0.02 step and pullDuration 5, pulling runs for about 250 steps.
            timer += Time.deltaTime;
            if(timer <= pullDuration)
            {
                CheckForNearbyRBs();
                foreach(Rigidbody rb in rbsNearby)
                {
                    if(rb)
                    {
                        Vector3 pullVector = pullPoint.transform.position - rb.transform.position;

                        // This is read before the Add below, so an object that first reaches
                        // pushRadius is still pulled on that step. From the next step on it fails
                        // this test and is reset instead.
                        bool alreadyPushedIntoSpace = rbsPushedIntoSpace.Contains(rb);

                        if(pullVector.magnitude <= pushRadius && !alreadyPushedIntoSpace)
                        {
                            rb.velocity = Vector3.zero;
                            rbsPushedIntoSpace.Add(rb);
                        }

                        // Anything inside the radius that fails a condition is reset, which zeroes
                        // its velocity on every step. This applies to objects out of sight,
                        // suited, frozen or in a medbed, and bots targeting this breach.
                        if (rb.gameObject.activeInHierarchy && !alreadyPushedIntoSpace && CheckIfLineOfSight(rb) && !CheckIfWearingSpacesuitOrInMedbed(rb) && !CheckIfBotHeadingToHullBreach(rb))
                        {
                            PullTowardsBreach(rb, pullVector);
                        }
                        else
                        {
                            ResetObjectBeingPulled(rb);
                        }
                    }
                }
            }
            else
            {
                // Once the timer passes pullDuration, the breach switches to breached. That change
                // resets whatever rbsNearby held on the last pulling step.
                ChangeBreachState(BreachState.breached);
            }
        }
    }

    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewID, byte toStateIndex)
    {
        base.ChangeInteractableStateSynced(characterPhotonViewID, toStateIndex);

        State toState = (State)toStateIndex;

        Character character = null;
        // A negative id means no character took part in the change.
        if (characterPhotonViewID >= 0)
        {
            PhotonView characterView = PhotonView.Find(characterPhotonViewID);
            character = characterView != null ? characterView.GetComponent<Character>() : null;
        }

        // When repair starts, the repairer is placed at the entry position. Girders appear only if
        // there is a breach, and the repair tooltip shows only when nothing is burning.
        if (toState == State.beingRepaired)
        {
            if(character && characterEntryPosition)
                TeleportCharacter(character, characterEntryPosition);
            
            // Render girders if the hull is breached:
            if (_breachState != BreachState.noBreach)
            {
                girders.SetActive(true);

                if (interactableHealth.interactableFire == null || !interactableHealth.interactableFire.isOnFire)
                    interactableHealth.repairTooltip.ToggleTooltip(true);
            }
        }
    }

    void ChangeBreachState(BreachState toState)
    {
        // Repeated requests for the current state are ignored, so particles, resets and Deactivate
        // do not run twice.
        if (toState == _breachState)
            return;

        if (toState == BreachState.breaching)
        {
            foreach(ParticleSystem particles in breachingParticles)
                particles.Play();

            // Extinguish fire
            if (interactableHealth.interactableFire != null && interactableHealth.interactableFire.isOnFire)
                interactableHealth.interactableFire.ExtinguishFireOrPreFire();
        
            Deactivate();
        }
        else if (toState == BreachState.breached)
        {
            foreach (ParticleSystem particles in breachingParticles)
                particles.Stop();

            foreach (ParticleSystem particles in breachedParticles)
                particles.Play();

            // Only the sucking loop stops here. The escaping loop keeps playing until
            // CompleteRepair.
            AudioController.I.StopLoop(airSuckingSoundInstance);
            
            foreach(Rigidbody rb in rbsNearby)
            {
                ResetObjectBeingPulled(rb);
            }
        }
        else if (toState == BreachState.noBreach)
        {
            foreach (ParticleSystem particles in breachingParticles)
                particles.Stop();

            foreach (ParticleSystem particles in breachedParticles)
                particles.Stop();

            // The trigger collider is re-enabled only when the breach is repaired.
            triggerCollider.enabled = true;
            foreach (Rigidbody rb in rbsNearby)
            {
                ResetObjectBeingPulled(rb);
            }
        }
        else
        {
            Debug.LogError("Breach state not recognized");
        }

        _breachState = toState;
    }

    public override void BreakInteractable()
    {
        base.BreakInteractable();

        // The base call can leave health above zero; a breach happens only when health is zero or
        // below.
        if(interactableHealth.currentHealth <= 0)
        {
            BreachTheHull();
        }
    }

    public override void CompleteRepair()
    {
        base.CompleteRepair();

        // Not blowing out anymore
        if (_breachState != BreachState.noBreach)
        {
            if (ship.health.healthSlider.oxygenMeter != null)
            {
                ship.health.healthSlider.oxygenMeter.ChangeNumberOfBreachedHulls(false);
            }

            ChangeBreachState(BreachState.noBreach);
        }

        AudioController.I.StopLoop(airSuckingSoundInstance);
        AudioController.I.StopLoop(airEscapingSoundInstance);

        // Turn off broken girders
        girders.SetActive(false);
    }

    public void BreachTheHull()
    {
        // The guard means repeated breaks during a breach do not restart the timer, re-count the
        // breach or replay the sounds.
        if (_breachState == BreachState.noBreach)
        {
            timer = 0;
            rbsPushedIntoSpace.Clear();

            ChangeBreachState(BreachState.breaching);

            if (ship.health.healthSlider.oxygenMeter != null)
            {
                ship.health.healthSlider.oxygenMeter.ChangeNumberOfBreachedHulls(true);
            }

            interactableHealth.repairTooltip.ToggleTooltip(true);

            AudioController.I.PlayOneShot(airBlowoutSound, transform, ship.shipType);
            AudioController.I.PlayLoop(airSuckingSoundInstance, "hull air sucking");
            AudioController.I.PlayLoop(airEscapingSoundInstance, "hull air escaping");
        }
    }

    void CheckForNearbyRBs()
    {
        // Every rigidbody under the ship is scanned on every breaching step. Distance is measured
        // from pullPoint, not from this object, and only bodies with a FloorCheck in the inSpace
        // state are kept, so bodies without a FloorCheck are never pulled.
        Rigidbody[] rbs = ship.GetComponentsInChildren<Rigidbody>();
        

        rbsNearby.Clear();

        if (rbs.Length > 0)
        {
            for (int i = 0; i < rbs.Length; i++)
            {
                if (Vector3.Distance(pullPoint.transform.position, rbs[i].transform.position) <= pullRadius)
                {
                    FloorCheck floorCheck = rbs[i].GetComponent<FloorCheck>();
                    if(floorCheck)
                    {
                        // Only include objects NOT on the floor:
                        if(floorCheck.state == FloorCheck.State.inSpace)
                            rbsNearby.Add(rbs[i]);
                    }
                }
            }
        }
    }

    bool CheckIfLineOfSight(Rigidbody rb)
    {
        // Check for a line between object being pulled and the pull point

        Vector3 startPos = pullPoint.position + losPositionOffset;
        // The ray starts losPositionOffset above the pull point and aims half a unit above the
        // object, capped at pullRadius. It passes only when the first non-trigger hit on
        // losLayerMask lies on a pullable layer.
        Vector3 endPos = rb.transform.position + Vector3.up * 0.5f;
        Vector3 fromOriginToObject = endPos - startPos;

        if (Physics.Raycast(startPos, fromOriginToObject, out hit, pullRadius, losLayerMask, QueryTriggerInteraction.Ignore))
        {
            // Check if raycast hit something that isn't what we're being pulled towards
            // If hit gameobject is in layermask of pullable objects
            if (pullLayerMask == (pullLayerMask | (1 << hit.collider.gameObject.layer)))
            {
                Debug.DrawLine(startPos, hit.point, Color.red, 2f);
                return true;
            } 
            else
            {
                Debug.DrawLine(startPos, hit.point, Color.yellow, 2f);
                return false;
            }    
        }

        // No collider found - no line of sight for some reason
        Debug.DrawLine(startPos, endPos, Color.yellow, 2f);
        return false;
    }

    bool CheckIfWearingSpacesuitOrInMedbed(Rigidbody rb)
    {
        // Characters wearing a spacesuit, frozen, or in a medbed are never pulled.
        Character character = rb.GetComponent<Character>();

        if(character)
        {
            if (character.isWearingSpacesuit)
                return true;

            if (character.characterState == Character.State.frozen || character.characterState == Character.State.inMedbed)
                return true;
        }

        return false;
    }

    bool CheckIfBotHeadingToHullBreach(Rigidbody rb)
    {
        // Bots whose current target is this breach's botTarget are exempt, so the pull does not
        // drag away a bot coming to repair it.
        Bot bot = rb.GetComponent<Bot>();

        // Specifically - are they heading to this repair point:
        if (bot && bot.currentTarget != null && bot.currentTarget == botTarget)
            return true;

        return false;
    }

    void PullTowardsBreach(Rigidbody rbNearby, Vector3 pullVector)
    {
        Bot bot = rbNearby.GetComponent<Bot>();
        // Bots that are using an interactable keep their state. Bots already being sucked out are
        // not switched again.
        if(bot)
        {
            // Note that this sets the bots state, but this will get overrided if bot is repairing, etc.
            if (bot.characterState != Character.State.usingInteractable && bot.characterState != Character.State.beingSuckedOut_botOnly)
                bot.ChangeCharacterState(Character.State.beingSuckedOut_botOnly);
        }

        TrubblePackage trubblePackage = rbNearby.GetComponent<TrubblePackage>();
        if(trubblePackage)
        {
            print(trubblePackage);
            // A package being pulled is marked inTransit, and ResetObjectBeingPulled sets it back
            // to idle.
            trubblePackage.ChangeTrubbleState(TrubblePackage.TrubbleState.inTransit);
        }

        // Pull object towards hole
        // Conventional equation would be: pullStrength / distance squared
        // To get that, we divide by square distance again
        float strength = pullStrength / (pullVector.magnitude * pullVector.magnitude);

        // The step divides pullStrength by the squared distance and then multiplies by the
        // unnormalised vector, so each step adds pullStrength divided by the distance. For
        // example, with pullStrength 10 at distance 2, strength is 2.5 and the velocity gains 5
        // toward the point. This gain accumulates every step.
        rbNearby.velocity += pullVector * strength;
    }

    void ResetObjectBeingPulled(Rigidbody rbNearby)
    {
        if (rbNearby)
        {
            // Stop applying forces to them
            rbNearby.velocity = Vector3.zero;
            rbNearby.angularVelocity = Vector3.zero;

            Bot bot = rbNearby.GetComponent<Bot>();
            if(bot)
            {
                // Only bots put into the sucked-out state by the pull are returned to idle; other
                // bot states are left alone.
                if (bot.characterState == Character.State.beingSuckedOut_botOnly)
                    bot.ChangeCharacterState(Character.State.idle);
            }

            TrubblePackage trubblePackage = rbNearby.GetComponent<TrubblePackage>();
            if(trubblePackage)
            {
                trubblePackage.ChangeTrubbleState(TrubblePackage.TrubbleState.idle);
            }
        }
    }

    void OnDisable()
    {
        AudioController.I.StopLoop(airSuckingSoundInstance, true);
        AudioController.I.StopLoop(airEscapingSoundInstance, true);
    }
}
