using System.Collections;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Logic common to all characters (mechanics/player/bot)
/// </summary>
[SelectionBase]
[RequireComponent(typeof(FloorCheck))]
public class Character : MonoBehaviourPun
{
    public enum State
    {
        idle, walking, sprinting_playerOnly, repairing, usingInteractable, firingExtinguisher, frozen, inMedbed, spacewalking_playerOnly,
        beingSuckedOut_botOnly, wandering_botOnly, stunned
    }

    [Header("Packages & Wearables")]

    [Tooltip("The character's spacesuit gameobject that will be enabled when wearing suit")]
    public WearablePackage spacesuit;

    [Tooltip("The character's extinguisher collider that will be enabled when holding and firing an extinguisher package")]
    public GameObject extinguisherCollider;

    [Tooltip("The additional collider that is enabled when the character is carrying an object")]
    [SerializeField] private GameObject carryingPackageCollider;

    [Tooltip("Particle effect that plays when crew member appears or player levels up")]
    public ParticleSystem levelUpParticles;

    [Tooltip("Sound that plays when character spawns")]
    [FMODUnity.EventRef]
    [SerializeField] string spawnSound = "";

    [Tooltip("How long after being frozen before character respawns")]
    [SerializeField] float lifeAfterFreezeDuration = 30;

    [Header("Freezing")]
    [SerializeField] InteractableHealthPanel healthPanel;

    public bool requiresOxygen = true;

    [Tooltip("Sound that plays when character freezes")]
    [FMODUnity.EventRef]
    [SerializeField] string freezingSound = "";

    [Header("Stunning")]
    [SerializeField] bool canBeStunned = true;

    [Tooltip("How long the bot is stunned for if hit by projectile while walking/idle")]
    [SerializeField] float stunDuration = 4;

    [Tooltip("How long after being stunned is the character invulnerable for")]
    [SerializeField] float stunImmunityDuration = 3;

    [Tooltip("Reference to the stars particle effect that is activated when bot is stunned")]
    public GameObject stunnedStars;

    [FMODUnity.EventRef]
    public string sprintSound = "";

    [Header("Sprinting")]
    public ParticleSystem sprintParticles;

    [Header("Debug")]
    [ReadOnly] public State _characterState;
    [ReadOnly] public bool isWearingSpacesuit = false;
    [ReadOnly] public Interactable interactableBeingUsed = null;
    [ReadOnly] public Package packageBeingCarried;
    
    CharacterModel _model;

    [HideInInspector] public Rigidbody rb;
    [HideInInspector] public CharacterCanvas canvas;
    [HideInInspector] public Collider capsuleCollider;
    [SerializeField] FloorCheck _floorCheck;
    [HideInInspector] public CharacterMissionStats missionStats;
    [HideInInspector] public CharacterBuff buff;

    TeleportMoveEffect teleportMoveEffect;

    public FloorCheck floorCheck
    { 
        get
        {
            if (_floorCheck == null)
            {
                _floorCheck = GetComponent<FloorCheck>();
            }

            return _floorCheck;

        }
    }

    Ship _ship;
    public Ship ship
    {
        get
        {
            if (_ship == null)
            {
                _ship = GetComponentInParent<Ship>();
            }

            return _ship;
        }

        set => _ship = value;
    }

    IEnumerator freezeCoroutine;
    IEnumerator stunCoroutine;

    public virtual void OnEnable()
    {
        rb = GetComponent<Rigidbody>();
        canvas = GetComponentInChildren<CharacterCanvas>();
        capsuleCollider = GetComponent<Collider>();
        missionStats = GetComponent<CharacterMissionStats>();
        buff = GetComponent<CharacterBuff>();

        teleportMoveEffect = GetComponentInChildren<TeleportMoveEffect>(true);
    }

    public virtual void Start()
    {
        if (sprintParticles && ship != null)
        {
            var sprintParticlesMain = sprintParticles.main;
            //keep sprint particles in ship space when moving
            sprintParticlesMain.customSimulationSpace = ship.transform;
        }

        //sfx
        if (spawnSound != "" && ship != null)
            AudioController.I.PlayOneShot(spawnSound, transform, ship.shipType);
    }

    public virtual void Update()
    {
    }

    public virtual void FixedUpdate()
    {
        //if the ship is losing oxygen, freeze the player unless they're wearing a spacesuit and are not in the medbed
        if (characterState != State.inMedbed)
        {
            CheckShipHasOxygen();
        }
    }

    public CharacterModel model
    {
        get
        {
            if (!_model)
            {
                _model = GetComponentInChildren<CharacterModel>();
            }

            return _model;
        }
    }

    public State characterState
    {
        get
        {
            return _characterState;
        }
    }

    /// <summary>
    /// Sets the state and performs any state based logic or resets.
    ///
    /// Reset animation bools for all states so only states that are being toggled will be active (eg walk/idle only
    /// states, sit/frozen only states)
    /// </summary>
    /// <param name="toState"></param>
    /// <param name="localPlayerOnly"></param>
    public void ChangeCharacterState(State toState, bool localPlayerOnly = false)
    {
        // The state is sent as a byte so it can travel as an RPC argument; the enum must stay
        // within 256 values.
        byte _toState = (byte)toState;

        // The owner broadcasts to all clients, including itself. Without a view, or for local-only
        // changes, the state is applied directly. A remote copy calling without localPlayerOnly
        // does nothing.
        if (photonView != null && photonView.IsMine && !localPlayerOnly)
        {
            photonView.RPC("ChangeCharacterStateSynced", RpcTarget.All, _toState);
        }
        else if (photonView == null || localPlayerOnly)
        {
            ChangeCharacterStateSynced(_toState);
        }
    }

    //ignores ChangeCharacterState calls that are the same as the character's current state
    [PunRPC]
    protected virtual void ChangeCharacterStateSynced(byte toStateIndex)
    {
        State toState = (State)toStateIndex;

        if (toState == characterState)
        {
            return;
        }

        //if character is currently frozen, can only toggle them out of frozen state by getting up from med bed
        if (characterState == State.frozen && !(this is HelperBot) && toState != State.inMedbed)
        {
            Debug.LogError("Trying to unfreeze character without changing to inMedBed: " + toState + ", " + gameObject);
            return;
        }

        //reset animation bools for all states so only states that are being toggled will be active (eg walk/idle only states, sit/frozen only states)
        switch (toState)
        {
            //walking/wandering toggle animation bools rather than stop/start coroutines, so don't reset the movement bools
            case State.walking:
            case State.wandering_botOnly:
                break;
            default:
                // Sprinting keeps the Walking bool so the walk animation carries on under the
                // sprint.
                if (toState != State.sprinting_playerOnly && model.anim)
                {
                    model.anim.SetBool("Walking", false);
                }
                break;
        }

        // Floor checking and carry position are reset on every change; the cases below switch them
        // off again where needed.
        floorCheck.shouldCheckFloor = true;
        model.ChangePackageCarryingPos();

        switch (toState)
        {
            case State.idle:

                ResetAnimationBools();
                StopFreezeTimer();

                interactableBeingUsed = null;
                capsuleCollider.isTrigger = false;

                break;
            case State.walking:
                //play this animation when the player first presses input, and is changing the velocity - animation is meant to start playing at beginning of movement

                if (!model.anim)
                    break;

                model.anim.SetBool("Walking", true);
                model.anim.SetBool("Swimming", false);

                break;
            case State.repairing:

                if (model.anim)
                {
                    model.anim.SetBool("isRepairing", true);
                }

                model.ChangePackageCarryingPos(false);

                break;
            case State.usingInteractable:

                floorCheck.shouldCheckFloor = false;

                break;
            case State.firingExtinguisher:

                if (!model.anim)
                    break;

                model.anim.SetBool("Swimming", false);

                break;
            case State.frozen:

                floorCheck.shouldCheckFloor = false;

                //drop currently used interactable at current state
                if (interactableBeingUsed != null)
                {
                    interactableBeingUsed.Deactivate();
                }

                //drop the package being carried
                if (photonView.IsMine && packageBeingCarried != null)
                {
                    packageBeingCarried.DropAndDestroy();
                }

                if (model.anim)
                {
                    model.anim.SetTrigger("FreezingDeath");
                    model.anim.SetBool("Dead", true);
                }

                //sfx
                if (freezingSound != "" && ship != null)
                    AudioController.I.PlayOneShot(freezingSound, transform, ship.shipType);

                if (model.dissolveComponents.Length > 0)
                {
                    for (int i = 0; i < model.dissolveComponents.Length; i++)
                    {
                        model.dissolveComponents[i].ToggleFreeze();
                    }
                }

                //start life timer to respawn
                freezeCoroutine = FreezeTimer();
                StartCoroutine(freezeCoroutine);

                break;
            case State.inMedbed:

                floorCheck.shouldCheckFloor = false;
                capsuleCollider.isTrigger = true;

                if (!model.anim)
                    break;

                model.anim.SetBool("InMedBed", true);

                break;
            
            case State.spacewalking_playerOnly:

                if (model.anim)
                {
                    model.anim.SetBool("Swimming", true);
                }

                model.ChangePackageCarryingPos(false);
                    
                break;
            case State.sprinting_playerOnly:

                break;
            case State.beingSuckedOut_botOnly:

                break;

            case State.wandering_botOnly:

                break;

            case State.stunned:

                break;

            default:
                Debug.LogError("Player action state not found");
                break;
        }

        // The state is assigned last, so the case logic above still sees the previous state
        // through characterState.
        _characterState = toState;
    }

    /// <summary>
    /// Reset mechanic animation to trigger state change when adding different bools to base movement
    /// </summary>
    void ResetAnimationBools()
    {
        if (!model.anim)
            return;

        model.anim.SetBool("Swimming", false);
        model.anim.SetBool("Sitting", false);
        model.anim.SetBool("isRepairing", false);
        model.anim.SetBool("isUsingConsole", false);
        model.anim.SetBool("Dead", false);
        model.anim.SetBool("InMedBed", false);
        model.anim.SetBool("Walking", false);
    }

    /// <summary>
    /// Adjust animation/clamp the skeleton arms to the package position, move package to mechanic's hands
    /// </summary>
    /// <param name="packageToBeCarried"></param>
    public void ToggleCarryingPackage(Package packageToBeCarried)
    {
        //start carrying
        if (packageToBeCarried)
        {
            packageBeingCarried = packageToBeCarried;

            if (model.anim)
            {
                model.anim.SetBool("CarryingPackage", true);
            }

            //turn on the carry package collider
            if (carryingPackageCollider)
            {
                carryingPackageCollider.SetActive(true);
            }
        }
        //stop carrying
        else
        {
            packageBeingCarried = null;

            if (model.anim)
            {
                model.anim.SetBool("CarryingPackage", false);
            }

            //turn off the carry package collider
            if (carryingPackageCollider)
            {
                carryingPackageCollider.SetActive(false);
            }
        }
    }
    #region Oxygen, Freeze Timer

    /// <summary>
    /// Freeze the character if they aren't wearing a spacesuit & the ship is losing oxygen
    /// </summary>
    void CheckShipHasOxygen()
    {
        if (ship == null)
            return;

        // The freeze is requested only when not already frozen, so a freeze RPC is not broadcast
        // every physics step while oxygen is out.
        if (ship.health.healthSlider.oxygenMeter != null && !isWearingSpacesuit && requiresOxygen && !ship.health.healthSlider.oxygenMeter.shipHasOxygen && characterState != State.frozen)
        {
            ChangeCharacterState(State.frozen, false);
        }
    }
 

    /// <summary>
    /// Freeze the character, or start spacewalking if they're wearing a spacesuit, when detached from the ship
    /// </summary>
    public virtual void DetachFromShip()
    {
        if (characterState != State.frozen)
        {           
            if (!isWearingSpacesuit)
            {
                ChangeCharacterState(State.frozen, false);
            }
            else //is wearing spacesuit
            {
                ChangeCharacterState(State.spacewalking_playerOnly, false);
            }
        }

        //spacesuit particles
        if (isWearingSpacesuit)
        {
            model.spacesuitParticles.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Stop spacewalking when attached back to the ship
    /// </summary>
    public virtual void AttachToShip()
    {
        if (characterState == State.spacewalking_playerOnly)
        {
            ChangeCharacterState(State.walking, false);
        }

        //spacesuit particles
        if (isWearingSpacesuit)
        {
            model.spacesuitParticles.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Coroutine that respawns this character with full health/components after a duration
    /// </summary>
    /// <returns></returns>
    IEnumerator FreezeTimer()
    {
        float timer = 0;
        int safetyCheck = 0;

        //quicker respawn time if using bonus skill for super speed healing :)
        if (ship && ship.medbed && ship.medbed.nextCharacterTeleportsInstantly)
        {
            // Starting at 0.95 leaves 5% of the duration, e.g. 1.5 s when lifeAfterFreezeDuration
            // is 30.
            timer = 0.95f;
        }

        while (timer < 1 && safetyCheck <= 10000)
        {
            //update UI
            if (healthPanel)
            {
                healthPanel.UpdatePrimarySlider(Mathf.Clamp(timer, 0, 1));
                healthPanel.ToggleHealthPanel(true, true);
            }

            // timer is a 0 to 1 fraction; with a duration of 30 it fills in 30 seconds of scaled
            // time.
            timer += Time.deltaTime / lifeAfterFreezeDuration;

            // Counts only frames while unpaused, so a long pause cannot exhaust the 10000-frame
            // cap; about 166 s at 60 fps ends the loop early.
            if (Time.timeScale > 0)
            {
                safetyCheck++;
            }

            if (safetyCheck > 9999)
            {
                Debug.LogError("Character freeze loop error");
            }

            yield return null;
        }

        if (healthPanel)
        {
            healthPanel.ToggleHealthPanel(false);
        }

        Respawn();
        freezeCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// Stop the coroutine that respawns this character with full health/components after a duration
    /// </summary>
    public void StopFreezeTimer()
    {
        if (freezeCoroutine != null)
        {
            StopCoroutine(freezeCoroutine);

            if (canvas != null && canvas.statusBar)
            {
                canvas.ToggleStatusBar(false);
            }

            freezeCoroutine = null;
        }
    }

    /// <summary>
    /// Attempts to teleport/call for medbed/respawn character
    /// </summary>
    public virtual void Respawn()
    {
        if (ship && ship.medbed)
        {
            StartCoroutine(TeleportToMedbed());
        }
    }

    /// <summary>
    /// Actually places the character at the medbed, with dissolve effect
    /// </summary>
    /// <returns></returns>
    IEnumerator TeleportToMedbed()
    {
        if (model.dissolveComponents.Length > 0)
        {
            for (int i = 0; i < model.dissolveComponents.Length; i++)
            {
                model.dissolveComponents[i].ToggleDissolve();
            }

            // All dissolve components are assumed to share the first one's duration.
            yield return new WaitForSeconds(model.dissolveComponents[0].dissolveDuration);
        }

        teleportMoveEffect.startPosition = transform.position;
        teleportMoveEffect.gameObject.SetActive(true);

        yield return new WaitForSeconds(teleportMoveEffect.duration);

        floorCheck.ChangeState(FloorCheck.State.onFloor);
        ship.medbed.TransportCharacterToMedbed(this);

        teleportMoveEffect.transform.localPosition = Vector3.zero;

        //make character visible again - better for this to be called after medbed's dissolve animation, but before this character's next one
        if (model.dissolveComponents.Length > 0)
        {
            for (int i = 0; i < model.dissolveComponents.Length; i++)
            {
                model.dissolveComponents[i].ToggleDissolve(false);
            }
        }
        yield return null;
    }
    #endregion // Oxygen, Freeze Timer

    #region stunning
    /// <summary>
    /// Stop/start stun coroutine, change to stunned state
    /// </summary>
    public virtual void Stun()
    {
        // The handle stays set through the stun and the immunity window, so a second stun is
        // ignored until both have ended.
        if (!canBeStunned || stunCoroutine != null)
        {
            return;
        }

        //don't stun if their state doesn't permit it
        switch (characterState)
        {
            case State.beingSuckedOut_botOnly:
            case State.frozen:
            case State.inMedbed:
            case State.stunned:
            case State.usingInteractable:
                return;
        }

        // StartCoroutine cannot run on an inactive object, so inactive characters are never
        // stunned.
        if (gameObject.activeInHierarchy)
        {
            stunCoroutine = StunCharacter();
            StartCoroutine(stunCoroutine);
        }
    }

    /// <summary>
    /// freeze this character for a period of time, then change them back to an idle state
    /// </summary>
    /// <returns></returns>
    IEnumerator StunCharacter()
    {
        ChangeCharacterState(State.stunned, false);

        stunnedStars.SetActive(true);

        yield return new WaitForSeconds(stunDuration);

        stunnedStars.SetActive(false);

        ChangeCharacterState(State.idle, false);

        // The character is already idle here but still cannot be stunned until stunCoroutine is
        // cleared.
        yield return new WaitForSeconds(stunImmunityDuration);

        stunCoroutine = null;
        yield return null;
    }
    #endregion // stunning

    public virtual void OnDisable()
    {
        //this is equipped/used locally so local callback is fine without calling a synced state change to idle
        if (photonView.IsMine)
        {
            if(packageBeingCarried)
            {
                packageBeingCarried.DropAndDestroy();
            }

            //usually repairs won't be dropped because they're cancelled on a state change, but fixes issue when characters are frozen
            if (interactableBeingUsed != null)
            {
                interactableBeingUsed.Deactivate();
            }
        }
    }
}
