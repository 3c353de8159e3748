/*
 * Runs a crew bot's decisions on the master client and steers it through the pathfinding
 * components. Update calls Tick every delayBetweenTicks seconds. Tick ticks the helper modules,
 * then does one of three things: acts on the current target once within destinationAccuracy,
 * replaces the target when it no longer fits or something better appears, or picks a new one while
 * idle. SetCurrentTarget ties target choice to walking or idle, and the synced state handler
 * switches pathfinding, animations and wander speed per state. The target travels to other clients
 * as a Photon view ID, and the bot restarts its AI when this client becomes master.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.Examples;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Serialization;

public class Bot : Character, IPunObservable, IInRoomCallbacks
{
    [Header("Bot Attributes")]
    public bool tickEnabled = true;
    [Tooltip("Delay between each time the bot thinks")]
    [SerializeField] private float delayBetweenTicks = 0.5f;
    [Tooltip("How far away from target interactable before bot considers itself at destination")]
    [SerializeField] private float destinationAccuracy = 4f;

    [Header("Behavior Options")]
    [Tooltip("Whether the bot can tell if an interactable needs repairing/reloading/etc before arriving at it")]
    public bool inspectInteractableBeforeArrival = true;
    [Tooltip("Whether or not the bot will wander to a random interactable when it can't find anything to do")]
    [SerializeField] private bool wanderWhenBored = true;
    [Tooltip("Multiplier applied to bot move speed while they are wandering")]
    [Range(0f, 1f)]
    [SerializeField] private float wanderSpeedModifier = 0.7f;
    [Tooltip("Whether the bot will jump on the guns when looking for a task (turn off to focus on repairing)")]
    public bool canUseGuns = true;

    [Header("Sprinting")]
    public bool canSprint = true;
    [Tooltip("How far ahead of the bot does it check for obstacles before sprinting")]
    [SerializeField] private float sprintCheckDistance = 4f;
    [SerializeField] private float sprintMultiplier = 2f;
    [SerializeField] private float sprintDuration = 0.75f;
    [SerializeField] private float sprintCooldown = 3f;
    /// <summary>
    /// A mask of -1 includes every layer, so any non-trigger collider ahead blocks a sprint.
    /// </summary>
    private LayerMask sprintLayerMask = -1;

    [Header("Debug")]
    [SerializeField] private bool showGizmos = true;
    private string debugString = "";
    private List<string> debugStringParts = new List<string>();
    
    [Header("Current Target")]
    [SerializeField] private BotTarget _currentTarget = null;
    [Range(1, 5)]
    [SerializeField] private int _currentTargetPriority = 5;
    public BotTarget favoriteTarget; // Favorite targets are higher priority than wandering targets
    private BotDebugCanvas debugCanvas;
    private Seeker seeker;
    private LocalSpaceRichAI _ai;
    private AIDestinationSetter destinationSetter;
    /// <summary>
    /// Seconds since the last Tick; Start seeds it with a random offset.
    /// </summary>
    private float tickTimer;
    /// <summary>
    /// Holds the running sprint coroutine and stays set through the cooldown, so a non-null value
    /// blocks a new sprint.
    /// </summary>
    private IEnumerator botSprintCo;
    private RaycastHit sprintHit;
    /// <summary>
    /// The coroutine waiting for a path before enabling movement, kept so a newer request can stop
    /// an older one.
    /// </summary>
    private IEnumerator findingPathCo;

    [HideInInspector] public BotRepairModule repairModule;
    [HideInInspector] public BotGunModule gunModule;
    [HideInInspector] public BotShieldModule shieldModule;
    [HideInInspector] public BotOxygenModule oxygenModule;
    [HideInInspector] public BotTargetFinderModule targetFinderModule;
    [HideInInspector] public BotFriendlyModule friendlyModule;
    [HideInInspector] public BotDelegationModule delegationModule; 
    [HideInInspector] public BotPackageModule packageModule;
    [HideInInspector] public BotNameGenerator nameGenerator;
    [HideInInspector] public BotExperience experience;
    [HideInInspector] public BotInteractableTimerSafety interactableTimerSafety;

    public BotTarget currentTarget { get { return _currentTarget; } }
    public int currentTargetPriority { get { return _currentTargetPriority; } }
    /// <summary>
    /// Looked up on first use and cached, since Start, Tick and the RPC handlers all read it.
    /// </summary>
    public LocalSpaceRichAI ai
    {
        get
        {
            if (_ai == null) {

                _ai = GetComponent<LocalSpaceRichAI>();
            }
            return _ai;
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Registers for room callbacks so OnMasterClientSwitched fires; OnDisable removes the
        // registration.
        PhotonNetwork.AddCallbackTarget(this);

        // Each lookup runs only while the reference is unset, so components assigned beforehand
        // are kept and re-enabling doesn't search again.
        if (!seeker) {
            seeker = GetComponent<Seeker>();
        }

        if (!destinationSetter) {
            destinationSetter = GetComponent<AIDestinationSetter>();
        }

        if (!repairModule) {
            repairModule = GetComponent<BotRepairModule>();
        }

        if (!gunModule) {
            gunModule = GetComponent<BotGunModule>();
        }

        if (!targetFinderModule) {
            targetFinderModule = GetComponent<BotTargetFinderModule>();
        }

        if (!shieldModule) {
            shieldModule = GetComponent<BotShieldModule>();
        }

        if (!oxygenModule) {
            oxygenModule = GetComponent<BotOxygenModule>();
        }

        if (!friendlyModule) {
            friendlyModule = GetComponent<BotFriendlyModule>();
        }

        if (!delegationModule) {
            delegationModule = GetComponent<BotDelegationModule>();
        }

        if (!packageModule) {
            packageModule = GetComponent<BotPackageModule>();
        }

        if (!nameGenerator) {
            // The name generator is searched for on child objects, unlike the other modules.
            nameGenerator = GetComponentInChildren<BotNameGenerator>();
        }

        if (!experience) {
            experience = GetComponent<BotExperience>();
        }

        if (!interactableTimerSafety) {
            interactableTimerSafety = GetComponent<BotInteractableTimerSafety>();
        }
        
        debugCanvas = GetComponentInChildren<BotDebugCanvas>();
    }

    public override void Start()
    {
        base.Start();

        // Delay the first tick to stagger when the bots think throughout the game
        tickTimer += Random.Range(0f, 1f);

        if (ship)
        {
            // Pathfinding uses the ship's local graph, so the bot navigates relative to the ship.
            ai.graph = ship.GetComponent<LocalSpaceGraph>();
        }
        ai.canSearch = true;

        // Experience and sector modifiers multiply: maxSpeed 4 with moveModifier 1.25 and a sector
        // modifier of 0.8 gives 4 × 1.25 × 0.8 = 4 on a non-player ship, but stays 5 on the
        // player's ship.
        if (experience)
        {
            ai.maxSpeed *= experience.moveModifier;
            ai.acceleration *= experience.moveModifier;
        }

        float sectorModifier = GameController.I.sectorC.list.moveSpeedMod.GetModifierPercent();
        // Bots on the player's ship keep their speed whatever the sector modifier is.
        if (sectorModifier != 1 && ship && ship.shipType != Ship.Type.playerShip) {
            ai.maxSpeed *= sectorModifier;
        }
    }

    public override void Update()
    {
        base.Update();
        // Only the master client ticks bots; other clients follow the synced state.
        if (!PhotonNetwork.IsMasterClient) {
            return;
        }

        // The timer is set to 0 after a tick rather than reduced, so lateness is discarded. With
        // the default 0.5 s delay and a start offset of 0.3, the first tick comes after about 0.2
        // s, which spreads the bots' ticks apart.
        tickTimer += Time.deltaTime;
        if (tickTimer >= delayBetweenTicks) {
            Tick();
            tickTimer = 0;
        }

        // Stop following a package target once it's gone or no longer on the floor
        if (favoriteTarget != null && favoriteTarget.package) {
            // A package target that is deactivated or no longer on the floor is handed to the
            // delegation module for removal.
            if (favoriteTarget.gameObject.activeInHierarchy == false || favoriteTarget.package.floorCheck.state != FloorCheck.State.onFloor) {
                delegationModule.RemoveDelegationTarget();
            }
        }
    } 

    public virtual void Tick()
    {
        // Bots being sucked out, frozen, or with AI search turned off make no decisions this tick.
        if (!PhotonNetwork.IsMasterClient || !tickEnabled || characterState == State.beingSuckedOut_botOnly || characterState == State.frozen || !ai.canSearch) {
            return;
        }
        
        // A bot whose ship no longer exists is destroyed across the network.
        if (ship == null)
        {
            PhotonNetwork.Destroy(gameObject);
        }

        if (!tickEnabled) {
            return;
        }

        // Something is wrong if the bot is doing something but doesn't have a target
        if (characterState != State.idle && characterState != State.frozen && characterState != State.inMedbed && currentTarget == null) {
            Debug.LogWarning($"Bot is doing something but doesn't have a target: {gameObject}, {characterState}");
            ChangeCharacterState(State.idle);
            return;
        }

        // Stop doing what you're doing when a player puts you on stand by
        if (friendlyModule != null && friendlyModule.shouldStayStill) {

            // Standing by releases any interactable in use and clears the target, which also sets
            // the bot idle; the check avoids repeating that every tick.
            if (interactableBeingUsed != null) {
                interactableBeingUsed.Deactivate();
            }

            if (currentTarget != null || characterState != State.idle) {
                SetCurrentTarget(null);
            }
            return;
        }

        // Sprinting and module ticks run before the state check below, so they happen even while
        // the bot is repairing or using an interactable.
        SprintIfApplicable();
        BotModulesTick();

        // The bot can only perform new actions while idle, wandering, or walking
        if (characterState != State.idle && characterState != State.walking && characterState != State.wandering_botOnly) {
            return;
        }

        // If you're walking / wandering, check if you should change your destination
        if (characterState == State.walking || characterState == State.wandering_botOnly) {

            // Interact with target
            if (IsAtDestination(currentTarget)) {

                // Pick up target package
                if (currentTarget.package && currentTarget.PackageCanBePickedUp(this)) {
                    PickUpPackage(currentTarget.package);
                    return;
                }

                // Perform target interactable action
                if (currentTarget.interactable) {

                    // If carrying toolbox, repair the interactable
                    if ((packageModule.IsCarrying(Package.Type.toolbox) || currentTarget is DoorBotTarget) 
                        && currentTarget.CanBeRepaired(this)) {
                        currentTarget.interactable.ChangeInteractableState(this, Interactable.State.beingRepaired);
                        return;
                    }

                    // Extinguish the interactable
                    if (packageModule.IsCarrying(Package.Type.extinguisher) && currentTarget.CanBeExtinguished(this)) {
                        // The state is set only once, so repeated ticks at the target don't resend
                        // the state change.
                        if (characterState != State.firingExtinguisher) {
                            ChangeCharacterState(State.firingExtinguisher);
                        }
                        return;
                    }

                    // Use the interactable directly
                    if (currentTarget.CanBeUsed(this)) {
                        UseInteractable(currentTarget.interactable);
                        return;
                    }

                    // Once you reach your favorite target interactable using it, even if non-sensical (already healthy, etc)
                    if (!SettingsController.I.crewCanDoOtherTasksWhileAssigned && favoriteTarget != null) {

                        if (currentTarget == favoriteTarget) {

                            UseInteractable(currentTarget.interactable);
                            return;
                        }
                    }
                }

                // If you've reached the destination but don't do anything with it, reset and evaluate what to do
                SetCurrentTarget(null);
                return;
            }

            // Non-sensical target, change it
            // - Walking to an interactable, not your favorite target, and you're not carrying any packages, but the interactable no longer need repairing/extinguishing/to be used
            if (currentTarget.interactable && characterState == State.walking) {

                // This applies only when assigned bots may do other tasks or the target isn't the
                // favorite; otherwise a walked-to favorite is kept. Wandering bots skip this check
                // because it tests for the walking state.
                if (SettingsController.I.crewCanDoOtherTasksWhileAssigned || favoriteTarget == null || currentTarget != favoriteTarget) {

                    // Each clause pairs a carried item with the action it needs, and an
                    // empty-handed bot drops a target it can no longer use.
                    if ((packageModule.IsCarrying(Package.Type.toolbox) && currentTarget.CanBeRepaired(this) == false) || 
                        (packageModule.IsCarrying(Package.Type.extinguisher) && currentTarget.CanBeExtinguished(this) == false) ||
                        (packageBeingCarried == null && currentTarget.CanBeUsed(this) == false)) {
                        SetCurrentTarget(null);
                        return;
                    }
                }
            }

            // - Walking to pick up a package but you're already holding one
            if (currentTarget.package && currentTarget.PackageCanBePickedUp(this) == false) {
                SetCurrentTarget(null);
                return;
            }

            // Try to find a "higher" priority target
            BotTargetPriority higherPriorityTarget = targetFinderModule.TryToFindHigherPriorityTarget(currentTargetPriority);
            // The current priority is passed so the finder can compare against it; a non-null
            // result replaces the target and keeps the bot walking.
            if (higherPriorityTarget != null) {
                SetCurrentTarget(higherPriorityTarget);
                return;
            }
        }

        // Go do something if idle
        if (characterState == State.idle) {
            
            // Try to find a target
            BotTargetPriority priorityTarget = targetFinderModule.FindTopPriorityTarget();

            if (priorityTarget != null) {

                // Drop packages that are no longer needed
                if (packageBeingCarried && !packageModule.CanUsePackageOnInteractable(packageBeingCarried.packageType, priorityTarget.target.interactable)) {
                    packageBeingCarried.DropAndDestroy();
                }

                SetCurrentTarget(priorityTarget);
                return;
            } 
            
            // Wander to a random target when there's nothing to do and no favorite target
            if (characterState == State.idle && favoriteTarget == null && wanderWhenBored) {

                BotTargetPriority randomTarget = targetFinderModule.FindRandomTarget();

                if (randomTarget == null || randomTarget.target == null) {
                    Debug.LogError("Couldn't find random target");
                } else {

                    // The target is set without a state change so that the state becomes
                    // wandering, which applies the wander speed, instead of walking.
                    SetCurrentTarget(randomTarget, false);
                    ChangeCharacterState(State.wandering_botOnly);
                    return;
                }
            }

            // No valid targets found, check if there's a favorite target to use
            if (favoriteTarget != null) {

                // Gravitate towards your favorite target and try to use it
                if (IsAtDestination(favoriteTarget)) {

                    // At the favorite the bot acts only if it can use it; otherwise it stays idle
                    // beside it.
                    if (favoriteTarget.interactable && favoriteTarget.CanBeUsed(this)) {
                        UseInteractable(favoriteTarget.interactable);
                    }
                    return;
                } else {

                    var favTarget = new BotTargetPriority(favoriteTarget, 4); // Favorite targets are 4
                    // Heading to the favorite counts as wandering, so the bot moves at the reduced
                    // wander speed.
                    SetCurrentTarget(favTarget, false);
                    ChangeCharacterState(State.wandering_botOnly);

                    return;
                }
            }

            // Otherwise do nothing
            return;
        }
    }
    
    /// <summary>
    /// Sets or clears the target and, unless told not to, the matching state: a target means
    /// walking and none means idle, with any interactable in use released first. Callers pass false
    /// when they set another state themselves. The synced idle handler also passes false, so
    /// clearing the target doesn't request idle again.
    /// </summary>
    public void SetCurrentTarget(BotTargetPriority targetPriority, bool updateCharacterState = true)
    {
        if (targetPriority != null && targetPriority.target != null) {

            _currentTarget = targetPriority.target;
            _currentTargetPriority = targetPriority.priority;

        } else {

            _currentTarget = null;
            // 5 is the no-target priority.
            _currentTargetPriority = 5;
        }

        if (updateCharacterState) {

            if (interactableBeingUsed != null) {
                interactableBeingUsed.Deactivate();
            }

            if (targetPriority == null || targetPriority.target == null) {
                ChangeCharacterState(State.idle);
            } else {
                ChangeCharacterState(State.walking);
            }
        }
    }
    
    private void SprintIfApplicable()
    {
        // Sprints only when all of these hold: the bot is walking empty-handed without a spacesuit
        // and no sprint or cooldown is running. A forward ray from two units above the bot must
        // also hit nothing within sprintCheckDistance, with triggers ignored.
        if (canSprint && botSprintCo == null && characterState == State.walking && packageBeingCarried == null && !isWearingSpacesuit && 
            !Physics.Raycast(transform.position + Vector3.up * 2, transform.forward, out sprintHit, sprintCheckDistance, sprintLayerMask, QueryTriggerInteraction.Ignore)) {

            botSprintCo = Sprint();
            StartCoroutine(botSprintCo);
        }
    }

    /// <summary>
    /// Only these four modules tick from here, in this order, and missing ones are skipped.
    /// </summary>
    private void BotModulesTick()
    {
        if (friendlyModule) {
            friendlyModule.Tick();
        }

        if (repairModule) {
            repairModule.Tick();
        }

        if (gunModule) {
            gunModule.Tick();
        }
        
        if (shieldModule) {
            shieldModule.Tick();
        }
    }
    
    private void PickUpPackage(Package package)
    {
        if (package == null) {
            Debug.LogError("Trying to pick up target package but bot has no target package: " + gameObject);
            return;
        }

        // Picking up a delegated package ends the delegation.
        if (favoriteTarget != null && favoriteTarget.package) {
            delegationModule.RemoveDelegationTarget();
        }
        
        package.Pickup(this, package.dispenserThatSpawnedPackage);
        // Going idle lets the next tick choose a new target.
        ChangeCharacterState(State.idle);
    }

    /// <summary>
    /// Decides what using an interactable means for this bot. Most interactables are switched to
    /// inUse, manual-reload guns go to the gun module, and captain's chairs just end a delegation
    /// and idle the bot.
    /// </summary>
    public void UseInteractable(Interactable interactable)
    {
        // This shouldn't happen
        if (interactable == null) {
            Debug.LogError("Trying to use target interactable but bot has no target: " + gameObject);
            ChangeCharacterState(State.idle);
            return;
        }
        
        // If you reach your favorite target and get to use it, but it has become nonsensical to use, re-evaluate
        if (favoriteTarget != null && interactable == favoriteTarget.interactable && favoriteTarget.CanBeUsed(this) == false) {
            
            if (packageBeingCarried) {
                packageBeingCarried.DropAndDestroy();
            }

            // Try to get a waypoint that ultimately leads to this chair 
            var waypoint = targetFinderModule.FindWaypointTarget(favoriteTarget.interactable);
            if (waypoint != null) {

                var waypointPriority = new BotTargetPriority(waypoint, 1); // Waypoints are 1
                SetCurrentTarget(waypointPriority);
                return;
                
            } else {
                 
                // With no waypoint the bot stays where it is, and the walking animation is turned
                // off on every client while its state is left unchanged.
                photonView.RPC(nameof(ToggleWalkingAnimationSynced), RpcTarget.All, false);
                return;
            }
            
        } else if (characterState == State.wandering_botOnly) {
            
            // No longer wander once you've reached your destination
            SetCurrentTarget(null);
            return;
        }

        // Drop the package that can't be used here if you haven't already
        if (packageBeingCarried && !packageModule.CanUsePackageOnInteractable(packageBeingCarried.packageType, interactable)) {
            packageBeingCarried.DropAndDestroy();
        }

        // If it's a manual reload gun, reload and toggle the gun
        if (interactable is Gun gun && gun.manualReload) {
            
            gunModule.ReloadOrActivate(gun.botTarget);
            return;
        }
        
        // Chairs are always toggled directly
        if (interactable is CaptainsChair) {
            
            // A captain's chair that was this bot's favorite ends its delegation before the bot
            // idles.
            if (favoriteTarget != null && favoriteTarget == interactable.botTarget) {
                delegationModule.RemoveDelegationTarget();
            }

            ChangeCharacterState(State.idle);
            return;
        }
        
        // Any other interactable is put into use by this bot.
        interactable.ChangeInteractableState(this, Interactable.State.inUse);
    }

    [PunRPC]
    private void ToggleWalkingAnimationSynced(bool on)
    {
        // Runs on every client so the walking animation stays in step.
        model.anim.SetBool("Walking", on);
    }

    [PunRPC]
    protected override void ChangeCharacterStateSynced(byte toStateIndex)
    {
        // characterState still holds the old state until the base call at the end, which is why
        // the wandering check below sees the state being left.
        State newState = (State)toStateIndex;
        if (debugCanvas) {
            debugCanvas.AddChangeString("From: " + characterState + ", to: " + newState);
        }

        // Restore normal move speed when leaving the wandering state
        if (characterState == State.wandering_botOnly) {
            // Divides out the factor applied on entering wandering: a max speed of 5 drops to 3.5
            // with the default 0.7 and returns to 5 here.
            ai.maxSpeed /= wanderSpeedModifier;
        }

        switch (newState) {
            
            case State.idle:
                // Passing false keeps SetCurrentTarget from requesting idle again.
                SetCurrentTarget(null, false);
                TogglePathfinding(false);
                break;

            case State.walking:
                if (model && model.anim) {
                    model.anim.SetBool("isRepairing", false);
                    model.anim.SetBool("Walking", true);
                    model.anim.SetBool("Sitting", false);
                }
                TogglePathfinding(true);
                break;

            case State.repairing:
                 if (model && model.anim) {
                    model.anim.SetBool("Walking", false);
                    model.anim.SetBool("Sitting", false);
                }
                TogglePathfinding(false);
                
                // Rotate bots to face their target when repairing
                if (currentTarget != null) {
                    var lookDir = currentTarget.transform.position - transform.position;
                    transform.rotation = Quaternion.LookRotation(lookDir);
                }
                break;

            case State.usingInteractable:
                if (model && model.anim) {
                    model.anim.SetBool("isRepairing", false);
                    model.anim.SetBool("Walking", false);
                }
                TogglePathfinding(false);

                // Bots sit only when the target's interactable is a chair.
                if (currentTarget != null && currentTarget.interactable && currentTarget.interactable.isChair && model.anim) {
                    model.anim.SetBool("Sitting", true);
                }
                if (interactableTimerSafety != null) {
                    // Restarts the timer that tracks time spent on the interactable.
                    interactableTimerSafety.timeOnInteractable = 0;
                }
                break;
            
            case State.firingExtinguisher:
                if (model && model.anim) {
                    model.anim.SetBool("isRepairing", false);
                    model.anim.SetBool("Walking", false);
                }
                TogglePathfinding(false);

                Vector3 lookDir3 = currentTarget.transform.position - transform.position;
                // Height is zeroed so the bot turns only around the vertical axis toward the
                // target.
                lookDir3.y = 0;
                transform.rotation = Quaternion.LookRotation(lookDir3);
                break;

            case State.frozen:
                if (nameGenerator) {
                    // Shows the bot's name for 4 seconds.
                    nameGenerator.ShowBotName(4f);
                }
                TogglePathfinding(false);
                break;
            
            case State.beingSuckedOut_botOnly:
                TogglePathfinding(false);

                if (model && model.anim) {
                    model.anim.SetBool("isRepairing", false);
                    model.anim.SetBool("Walking", false);
                }
                break;

            case State.wandering_botOnly:
                 if (model && model.anim) {
                    model.anim.SetBool("isRepairing", false);
                    model.anim.SetBool("Walking", true);
                    model.anim.SetBool("Sitting", false);
                }
                // Multiplied here and divided back when leaving wandering, so the two must stay
                // paired.
                ai.maxSpeed *= wanderSpeedModifier;
                TogglePathfinding(true);
                break;

            case State.stunned:
                TogglePathfinding(false);
                break;
        }

        base.ChangeCharacterStateSynced(toStateIndex);
    }
    
    /// <summary>
    /// Arrival is a straight-line check in 3D: a target 3 units across and 3 ahead is about 4.24
    /// away, outside the default 4.
    /// </summary>
    public virtual bool IsAtDestination(BotTarget target)
    {
        if (target == null) {
            Debug.LogWarning("Bot checking whether they are at destination but have no target: " + gameObject);
            return false;
        }

        // Check whether the bot is within "destinationAccuracy" of the interactable
        Vector3 toTargetInteractable = target.transform.position - transform.position;

        if (toTargetInteractable.magnitude <= destinationAccuracy) {
            // Bot has arrived
            return true;
        }
        return false;    
    }

    public void TogglePathfinding(bool on) 
    {
        // Only the owner of the bot controls its pathfinding
        if (!photonView.IsMine) {
            // Clients that don't own the bot never move or search for it themselves.
            ai.canMove = false;
            ai.canSearch = false;
            return;
        }

        if (ai != null) {
            if (on) {
                
                // Obtain target
                if (currentTarget == null) {
                    // Turning pathfinding on without a target first asks the finder for the top
                    // target, without changing state.
                    BotTargetPriority closest = targetFinderModule.FindTopPriorityTarget();
                    SetCurrentTarget(closest, false);
                }

                if (currentTarget != null) {
                    destinationSetter.target = currentTarget.transform;
                }

                // Stopping any earlier wait prevents an older coroutine from enabling movement for
                // a stale path.
                if (findingPathCo != null) {
                    StopCoroutine(findingPathCo);
                }

                // Movement stays off until the new path is ready, when EnableAIWhenPathFound turns
                // it on.
                ai.SearchPath();
                findingPathCo = EnableAIWhenPathFound();
                StartCoroutine(findingPathCo);

            } else {

                if (findingPathCo != null) {
                        StopCoroutine(findingPathCo);
                }

                findingPathCo = null;
                ai.canMove = false;
            } 
        } else {
            Debug.LogWarning("Bot trying to toggle AI but can't find AI component");
        }
    }

    /// <summary>
    /// Waits a frame at a time while a path is pending or the bot is locked in position, then
    /// enables movement. Frames count toward the limit only when unlocked and time isn't paused.
    /// After about a thousand counted frames it logs an error and enables movement anyway, while a
    /// lasting lock keeps it waiting.
    /// </summary>
    private IEnumerator EnableAIWhenPathFound()
    {
        int safetyCheck = 0;

        while ((ai.pathPending || lockedInPosition == true) && safetyCheck <= 1000) {

            if (!lockedInPosition && Time.timeScale > 0) {
                safetyCheck++;
            }

            if (safetyCheck > 999) {
                Debug.LogError("Bot pathfinding not found");
            }

            yield return null;
        }
        
        ai.canMove = true;
        findingPathCo = null;
    }

    [Tooltip("Whether the bot is currently locked into position (e.g. for when the navmesh is moving")]
    [ReadOnly] public bool lockedInPosition;

    /// <summary>
    /// Scales speed and acceleration by sprintMultiplier for sprintDuration, then divides them
    /// back. botSprintCo is cleared only after sprintCooldown, so with the defaults a new sprint
    /// can start 3.75 s after the last began.
    /// </summary>
    private IEnumerator Sprint()
    {
        ai.maxSpeed *= sprintMultiplier;
        ai.acceleration *= sprintMultiplier;

        sprintParticles.Play();
        AudioController.I.PlayOneShot(sprintSound, transform, ship.shipType);
        yield return new WaitForSeconds(sprintDuration);

        sprintParticles.Stop();
        ai.maxSpeed /= sprintMultiplier;
        ai.acceleration /= sprintMultiplier;
        yield return new WaitForSeconds(sprintCooldown);

        botSprintCo = null;
        yield return null;
    }

    /// <summary>
    /// The stream carries the target's view ID, or -1 for none, followed by a priority. On reading,
    /// -1 clears the target without a state change. A different ID is resolved to its BotTarget,
    /// and the same ID is left alone.
    /// </summary>
    public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        int currentTargetViewID = -1;
        int currentTargetPriority = 5;

        if (currentTarget != null) {
            currentTargetViewID = currentTarget.photonView.ViewID;
        }

        if (stream.IsWriting) {

            stream.SendNext(currentTargetViewID);
            stream.SendNext(currentTargetPriority);

        } else if (stream.IsReading) {

            int receivedViewID = (int)stream.ReceiveNext();
            int receivedPriority = (int)stream.ReceiveNext();

            if (receivedViewID <= -1) {
                SetCurrentTarget(null, false);
                return;
            }
            
            // Only update new target if it's different from what the bot currently has
            if (receivedViewID != currentTargetViewID) {

                PhotonView newTargetView = PhotonView.Find(receivedViewID);
                
                BotTargetPriority newTarget = new BotTargetPriority(newTargetView.GetComponent<BotTarget>(), receivedPriority);
                SetCurrentTarget(newTarget, false);
            }
        }
    }

    /// <summary>
    /// These empty members satisfy IInRoomCallbacks; only the master switch is handled.
    /// </summary>
    public void OnPlayerEnteredRoom(Player newPlayer)
    {
        
    }

    public void OnPlayerLeftRoom(Player otherPlayer)
    {
        
    }

    public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        
    }

    public void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
        
    }

    public void OnMasterClientSwitched(Player newMasterClient)
    {
        // When this client takes over as master, it restarts the bot's AI and ticking. It then
        // releases any interactable in use, or else clears the target so the bot idles and chooses
        // anew on its next tick.
        if (newMasterClient == PhotonNetwork.LocalPlayer) {
            ai.canMove = true;
            ai.canSearch = true;
            tickEnabled = true;

            if (interactableBeingUsed != null) {
                interactableBeingUsed.Deactivate();

            } else {
                SetCurrentTarget(null);
            }
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Removes the callback registration added in OnEnable.
        PhotonNetwork.RemoveCallbackTarget(this);
    }
}
