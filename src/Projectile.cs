/*
 * Drives a single fired projectile from launch to impact or miss. Each frame, Update recomputes
 * the target point, following a moving target ship through a stored offset, moves toward it, and
 * on arrival chooses between a hit and a miss. A hit plays effects and sound, then damages a
 * shield, one interactable, the ship hull or an area around the target, and can add fire, slow,
 * vulnerability and character stuns. Update and the damage getters read the target ship, target
 * interactable, relative offset and firing gun, which this class itself only clears. OnEnable
 * captures the original parent and starts the move loop sound. DisableProjectile restores the
 * visuals, clears the targeting and returns the object to that parent for reuse, or destroys it
 * when there was none.
 */
using UnityEngine;
using UnityEngine.Events;
using FMOD.Studio;
using FMODUnity;

public class Projectile : MonoBehaviour
{
    public ProjectileType type;

    [Tooltip("Whether the projectile ignores shields or not")]
    public bool shieldPiercing;
    [Header("Damage")]
    [Tooltip("Should the projectile do damage to the target interactable/ship when it hits?")]
    [SerializeField] private bool doDamageOnHit = true;
    [Tooltip("How much damage the projectile does by default if it's not fired by a gun")]
    public float defaultDamageIfNoGun = 4f;
    [Tooltip("Whether the projectile should be disbled after hitting something")]
    public bool disableOnHit = true;
    [Tooltip("Whether the projectile causes interactables to become vulnerable to critical hits after impact")]
    public bool canCauseCritical = true;
    [Tooltip("What % of standard damage do critical hits do")]
    [SerializeField] private float criticalHitMultiplier = 1.2f;
    [Tooltip("What % of standard gun damage does fire do, per second")]
    [SerializeField] private float fireDPSMultiplier = 0.2f;

    [Header("Fire")]
    public bool alwaysCausesFire;
    [Tooltip("Whether the projectile sets its target on fire")]
    [Range(0, 1)]
    public float chanceToCauseFireOnHit;

    [Header("Vulnerability")]
    public bool causesVulnerability;
    public int vulnerabilityPointsToAddOnHit = 1;

    [Header("Slow")]
    public bool causesSlow;

    [Header("Area of Effect")]
    [SerializeField] private float characterStunDistance = 3f;
    public bool aoedamage;
    /// <summary>
    /// Distance from the target point within which other interactables on the target ship take
    /// damage when aoedamage is set.
    /// </summary>
    [SerializeField] private float _aoeRange = 9f;

    [Header("Movement")]
    [Tooltip("How fast the projectile can move")]
    public float speed = 1000f;
    [Tooltip("How long the projectile lasts before being reset (e.g. if stuck)")]
    public float maxDuration = 10f;
    [Tooltip("Should the projectile's parent change to the scene's projectiles parent gameobject (so not impacted by ship movement etc)")]
    [SerializeField] private bool childToProjectilesParentWhenMoving = true;

    [Header("Targeting")]
    [Tooltip("How far away from the target before projectile considers it reached (increase for faster projectiles)")]
    public float targetReachedDistance = 2f;
    [Tooltip("Should the projectile gameobject's layers be updated so it renders on top/below depending on whether it has missed")]
    [SerializeField] private bool changeLayers = true;

    [Header("VFX")]
    [Tooltip("Reference to the base mesh of the projectile")]
    public GameObject model;
    public GameObject trail;
    public GameObject launchFX;
    [Tooltip("Effect that is enabled when projectile connects with target")]
    public GameObject explosion;
    [Tooltip("Part of the explosion effect that is enabled when hit is critical")]
    public ParticleSystem criticalHitFX;

    [Header("SFX")]
    [Tooltip("Sound played when the projectile hits a target")]
    [EventRef]
    public string hitSound;
    [Tooltip("Sound played when the projectile critical hits a target")]
    [EventRef]
    public string criticalHitSound;
    [Tooltip("Sound played when the projectile hits a shield")]
    [EventRef]
    public string hitShieldSound;
    [Tooltip("Continuous sound loop as the projectile is moving")]
    [EventRef]
    public string moveSoundLoop;

    [Header("Debug")]
    [Tooltip("The ship the gun was aiming at when it fired")]
    [ReadOnly]
    public Ship targetShip;
    [Tooltip("The interactable the gun was aiming at when it fired")]
    [ReadOnly]
    public InteractableHealth targetInteractable;
    [Tooltip("If the gun hit a ship the projectile will work towards a point relative to the ship's position")]
    [ReadOnly] public Vector3 targetPosRelativeToShip;
    [Tooltip("If the gun did not hit a ship the projectile will work towards a point in world space")]
    [ReadOnly] public Vector3 targetPosWorldSpace;
    [Tooltip("Whether or not the projectile has reached its final position")]
    [ReadOnly] public bool targetReached = false;
    [Tooltip("Whether or not the projectile hit something when it reached it target position")]
    [ReadOnly] public bool targetHit = false;
    [Tooltip("Whether or not the projectile will be blocked by a defensive turret")]
    [ReadOnly] public bool willBeIntercepted = false;
    [Tooltip("The gun from which the projectile originated")]
    [ReadOnly] public Gun gunThatFiredProjectile;

    /// <summary>
    /// Forces fire like alwaysCausesFire. It is cleared by ResetProjectile and OnDisable, so it
    /// lasts for one flight.
    /// </summary>
    [ReadOnly] public bool temporarilyCausesFire;
    /// <summary>
    /// Parent at enable time. ResetProjectile reparents back to it, and a null value makes the
    /// projectile destroy itself instead of being reused.
    /// </summary>
    private Transform parent;
    [HideInInspector] public Camera cam;
    private ProjectileElectricity projectileElectricity;
    
    
    /// <summary>
    /// Seconds since the last enable, compared with maxDuration in Update.
    /// </summary>
    [HideInInspector] public float timer = 0f;
    [HideInInspector] public EventInstance moveLoopInstance;

    /// <summary>
    /// Invoked at the start of ProjectileHit, before any damage. missEvent is invoked in
    /// ProjectileMissed.
    /// </summary>
    [HideInInspector] public UnityEvent hitEvent;
    [HideInInspector] public UnityEvent missEvent;

    public enum ProjectileType
    {
        lazer, beam, physical, drone, nuke, boost, asteroid, bomb
    }

    public virtual void OnEnable()
    {
        projectileElectricity = GetComponent<ProjectileElectricity>();

        // The Unity object bool conversion treats a null or destroyed camera as false, so a camera
        // set by the firer is kept and Camera.main is only a fallback.
        if(cam == false)
        {
            cam = Camera.main;
        }

        // Captured before reparenting so ResetProjectile can move the projectile back under its
        // original parent. Moving it under the shared projectiles parent keeps the flight
        // independent of ship movement.
        parent = transform.parent;
        if(childToProjectilesParentWhenMoving)
        {
            transform.parent = GameController.I.variables.projectilesParent;
        }

        // Restarting the timer on each enable matters because pooled reuse and ricochets
        // reactivate the same object.
        timer = 0f;

        // Passes the previous instance back in and ties the loop to this transform. The loop is
        // stopped on hit and on disable.
        moveLoopInstance = AudioController.I.AssignLoopInstance(transform, moveSoundLoop, moveLoopInstance, Ship.Type.none, true);
    }

    /// <summary>
    /// With a gun upgrade, adds the extra base damage from the gun's multiplier to the upgrade
    /// damage: damage 10, baseDamage 8 and multiplier 1.5 give 10 + 8 * 0.5 = 14. A multiplier of 1
    /// adds nothing. Without a gun or upgrade, the result is defaultDamageIfNoGun.
    /// </summary>
    public virtual float damage
    {
        get
        {
            float dmg = 0f;
            if (gunThatFiredProjectile && gunThatFiredProjectile.interactableUpgrade)
            {
                float additionalBaseDamage = gunThatFiredProjectile.interactableUpgrade.baseDamage * (gunThatFiredProjectile.damageMultiplier - 1f);
                dmg = gunThatFiredProjectile.interactableUpgrade.damage + additionalBaseDamage;
            }
            else
            {
                dmg = defaultDamageIfNoGun;
            }

            return dmg;
        }
    }

    /// <summary>
    /// Adds a second base-damage bonus for the critical multiplier on top of the normal damage.
    /// With the numbers above and multiplier 1.2, that is 14 + 8 * 0.2 = 15.6. Without a gun, the
    /// default is scaled whole: 4 * 1.2 = 4.8.
    /// </summary>
    public float criticalHitDamage
    {
        get
        {
            float dmg = 0f;
            if (gunThatFiredProjectile && gunThatFiredProjectile.interactableUpgrade)
            {
                float gunDamageMultiplierBaseAddition = gunThatFiredProjectile.interactableUpgrade.baseDamage * (gunThatFiredProjectile.damageMultiplier - 1f);
                float critBase = gunThatFiredProjectile.interactableUpgrade.baseDamage * (criticalHitMultiplier - 1f);
                dmg = gunThatFiredProjectile.interactableUpgrade.damage + gunDamageMultiplierBaseAddition + critBase;
            }
            else
            {
                dmg = defaultDamageIfNoGun * criticalHitMultiplier;
            }

            return dmg;
        }
    }

    /// <summary>
    /// Uses the gun's upgrade damage, or the default damage with no gun; example: upgrade damage 12
    /// times 0.2 gives 2.4 per second.
    /// </summary>
    public float fireDPS
    {
        get
        {
            if (gunThatFiredProjectile && gunThatFiredProjectile.interactableUpgrade)
            {
                return gunThatFiredProjectile.interactableUpgrade.damage * fireDPSMultiplier;
            }
            return defaultDamageIfNoGun * fireDPSMultiplier;
        }
    }

    public float aoeRange
    {
        get
        {
            return _aoeRange;
        }
    }

    /// <summary>
    /// Runs in one of three phases. Before arrival it re-aims, moves and tests for arrival. After a
    /// miss it keeps flying straight on past the target. After a hit it stays still until disabled.
    /// The timeout runs in every phase.
    /// </summary>
    public virtual void Update()
    {
        if (!targetReached)
        {
            targetPosWorldSpace = CalculateWorldSpaceTargetPosition();

            MoveTowardsTarget();

            float targetReachedDist = targetReachedDistance;
            // A shield protecting the target point can widen the arrival radius, so the hit is
            // registered at the shield instead of at the point inside it.
            ShieldBubble shield = CheckIfProtectedByShield(targetPosWorldSpace);
            if(shield)
            {
                // Example: the reach distance is 2 and the projectile has just entered the shield
                // box 30 units from the target. The added 30 makes the radius 32, so the test
                // below passes on this frame. While the projectile is outside the box, the
                // addition is 0.
                targetReachedDist += CalculateShieldTargetDistance();
            }

            // The !targetHit check stops a second trigger. A target ship counts only while it is
            // active and ships can take damage. Otherwise a target interactable counts only when
            // it belongs to no ship. Every other case, including a ship target with damage
            // switched off, is a miss.
            if ((targetPosWorldSpace - transform.position).magnitude < targetReachedDist && ! targetHit)
            {
                if(targetShip && targetShip.gameObject.activeSelf && GameController.I.shipsTakeDamage)
                {
                    ProjectileHit(shield);
                }
                else if(targetInteractable && targetInteractable.interactable.ship == null)// Hits interactables that aren't on a ship e.g. asteroids
                {
                    ProjectileHit(shield);
                }
                else
                {
                    ProjectileMissed();
                }
            }
        }
        else
        {
            if(!targetHit)
            {
                if(changeLayers)
                {
                    ChangeProjectileLayer("Default");
                }
                MovePastTarget();
            }
        }

        // Reset if stuck
        timer += Time.deltaTime;
        // A maxDuration of 0 or less turns the timeout off. Otherwise the projectile is disabled
        // when the time runs out, whether it is flying, has missed, or is waiting after a hit.
        if (maxDuration > 0 && timer >= maxDuration)
        {
            DisableProjectile();
        }
    }

    /// <summary>
    /// Checks the ship's shield controllers first, in list order, and returns the bubble of the
    /// first one containing the position. For a weak spot target, its own shield is returned
    /// whenever it is flagged shielded, regardless of position. Returns null when neither applies.
    /// </summary>
    public ShieldBubble CheckIfProtectedByShield(Vector3 position)
    {
        // For ships
        if (targetShip)
        {   
            if(targetShip.shieldControllers.Count > 0)
            {
                for (int i = 0; i < targetShip.shieldControllers.Count; i++)
                {
                    if (targetShip.shieldControllers[i].CheckIfWithinShield(position))
                    {
                        return targetShip.shieldControllers[i].shieldBubble;
                    }
                }
            }
        }
        
        // For interactables not on ship (e.g. asteroids)
        if(targetInteractable)
        {
            if(targetInteractable.interactable is WeakSpot)
            {
                WeakSpot weakSpot = (WeakSpot)targetInteractable.interactable;
                if(weakSpot.isShielded)
                {
                    return weakSpot.shield;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the first active shield bubble whose box contains the target point. It returns the
    /// projectile's remaining distance to the target only if the projectile is inside that same
    /// box, and 0 otherwise. The box is centred on the bubble's position, with half its local scale
    /// as the extent on each world axis.
    /// </summary>
    private float CalculateShieldTargetDistance()
    {
        float distance = 0f;
        if (targetShip)
        {
            if (targetShip.shieldControllers.Count > 0)
            {
                Transform shield = null;
                for (int i = 0; i < targetShip.shieldControllers.Count; i++)
                {
                    // Missing controllers, missing bubbles and inactive bubbles are skipped.
                    if (targetShip.shieldControllers[i] == null) continue;
                    if (targetShip.shieldControllers[i].shieldBubble == null) continue;

                    Transform s = targetShip.shieldControllers[i].shieldBubble.transform;
                    if (!s.gameObject.activeInHierarchy)
                        continue;

                    Vector3 distFromProjectileToPosInside = s.position - targetPosWorldSpace;
                    if (Mathf.Abs(distFromProjectileToPosInside.x) < Mathf.Abs(s.localScale.x / 2f) && Mathf.Abs(distFromProjectileToPosInside.y) < Mathf.Abs(s.localScale.y / 2f) && Mathf.Abs(distFromProjectileToPosInside.z) < Mathf.Abs(s.localScale.z / 2f))
                    {
                        shield = s;
                        break;
                    }
                }

                if (shield != null)
                {
                    Vector3 distFromProjectileToPosInside = shield.position - transform.position;
                    if (Mathf.Abs(distFromProjectileToPosInside.x) < Mathf.Abs(shield.localScale.x / 2f) && Mathf.Abs(distFromProjectileToPosInside.y) < Mathf.Abs(shield.localScale.y / 2f) && Mathf.Abs(distFromProjectileToPosInside.z) < Mathf.Abs(shield.localScale.z / 2f))
                    {
                        distance = Vector3.Distance(transform.position, targetPosWorldSpace);
                    }
                }
            }
        }

        return distance;
    }

    /// <summary>
    /// Faces the target and steps forward, clamped to the remaining distance so it cannot
    /// overshoot. At speed 1000 and 0.02 s the step is 20 units, cut to 5 when 5 units remain.
    /// </summary>
    public virtual void MoveTowardsTarget()
    {
        transform.LookAt(targetPosWorldSpace, Vector3.up);
        var vector = transform.forward * speed * Time.deltaTime;
        vector = Vector3.ClampMagnitude(vector, Vector3.Distance(targetPosWorldSpace, transform.position));
        transform.position += vector;
    }

    /// <summary>
    /// Keeps the last facing set by MoveTowardsTarget, so a missed projectile continues along its
    /// approach line.
    /// </summary>
    public virtual void MovePastTarget()
    {
        transform.position += transform.forward * speed * Time.deltaTime;
    }

    /// <summary>
    /// With a target ship, the point is rebuilt each frame from the ship's current position plus
    /// the stored offset. Without one, the stored world point is returned unchanged.
    /// </summary>
    public Vector3 CalculateWorldSpaceTargetPosition()
    {
        Vector3 targetPosWorldSpace = this.targetPosWorldSpace;
        if (targetShip)
        {
            targetPosWorldSpace = targetShip.transform.position + targetPosRelativeToShip;// Ensures position remains relative to targets ship incase the ship is moving
        }
        return targetPosWorldSpace;
    }

    /// <summary>
    /// Marks the projectile as hit, fires hitEvent and plays the shield or normal hit sound using
    /// the target ship's type. It then applies damage, swaps the trail and launch effects for the
    /// explosion, hides the model and stops the move loop. With disableOnHit, the object is
    /// disabled two seconds later, leaving the explosion visible until then.
    /// </summary>
    public virtual void ProjectileHit(ShieldBubble shieldThatWasHit)
    {
        targetReached = true;
        targetHit = true;

        hitEvent.Invoke();

        Ship.Type playSoundType = Ship.Type.none;
        if(targetShip)
        {
            playSoundType = targetShip.shipType;
        }

        if (shieldThatWasHit)
        {
            AudioController.I.PlayOneShot(hitShieldSound, transform, playSoundType);

            // Only call on your client (i.e. not opponents client)
            if (doDamageOnHit)
            {
                // Shield damage needs a firing gun owned by this client, so a projectile without a
                // gun never damages shields.
                if (gunThatFiredProjectile && gunThatFiredProjectile.photonView.IsMine)
                {
                    shieldThatWasHit.TakeDamage(damage, transform.position);
                }
            }
        }
        else
        {
            AudioController.I.PlayOneShot(hitSound, transform, playSoundType);
        }

        // Damage is applied locally then synced to other players through interactable health
        if (!shieldThatWasHit && GameController.I.shipsTakeDamage && !willBeIntercepted && doDamageOnHit)
        {
            // Only one of the two damage paths runs. The area path also runs the direct path for
            // the main target.
            if (aoedamage == false)
            {
                CalculateDirectDamage();
            }
            else
            {
                CalculateAOEDamage();
            }
        }

        if(trail)
        {
            trail.SetActive(false);
        }
        if(launchFX)
        {
            launchFX.SetActive(false);
        }

        AudioController.I.StopLoop(moveLoopInstance, false);
        
        if(explosion)
        {
            explosion.SetActive(true);
        }

        if (model)
        {
            model.SetActive(false);
        }

        if(disableOnHit)
        {
            Invoke("DisableProjectile", 2f);
        }
    }

    /// <summary>
    /// Damages the target interactable if there is one, otherwise the target ship's hull. A hull
    /// hit also shows damage numbers at the target point and stuns nearby characters.
    /// </summary>
    public virtual void CalculateDirectDamage()
    {
        if (targetInteractable)
        {
            if (chanceToCauseFireOnHit > 0 || alwaysCausesFire || temporarilyCausesFire)
            {
                if(targetInteractable.interactableFire)
                {
                    // Random.Range with float bounds includes both ends, so a chance of 1 always
                    // passes.
                    if (Random.Range(0, 1f) <= chanceToCauseFireOnHit || alwaysCausesFire || temporarilyCausesFire)
                    {
                        targetInteractable.interactableFire.SetOnFire(fireDPS);
                    }
                }
            }
            if (CheckIfCriticalHit(targetInteractable))// Check for critical hit
            {
                if (criticalHitFX)
                {
                    criticalHitFX.Play();
                }

                if(targetShip != null)
                {
                    AudioController.I.PlayOneShot(criticalHitSound, transform, targetShip.shipType);
                }

                // Critical hits pass enableCriticalHitVulnerability false so they do not mark the target vulnerable
                // again.
                targetInteractable.TakeDamage(criticalHitDamage, enableCriticalHitVulnerability: false, blockedByArmor: true, gunThatFiredProjectile);
            }
            else
            {
                // A normal hit passes canCauseCritical, so it may leave the target open to a later
                // critical, unlike the critical call above.
                targetInteractable.TakeDamage(damage, canCauseCritical, true, gunThatFiredProjectile);

                // Weak spots never score criticals (see CheckIfCriticalHit), but they still show
                // the critical effect on every normal hit.
                if (targetInteractable is WeakSpotInteractableHealth)
                {
                    if (criticalHitFX)
                    {
                        criticalHitFX.Play();
                    }
                }
            }

            

            // Apply critical vulnerability
            if (causesVulnerability && targetInteractable.interactableVulnerability)
            {
                targetInteractable.interactableVulnerability.AddVulnerabilityPoints(vulnerabilityPointsToAddOnHit);
            }

            // Apply slow
            if(causesSlow)
            {
                if(targetInteractable.interactableSlow)
                {
                    targetInteractable.interactableSlow.ToggleSlow(true);
                }
            }
        }
        else if (targetShip)// Only do damage to ship if no interactable
        {
            targetShip.health.TakeShipDamage(damage, damageIsRepairable: false, canShakeCamera: true, gunThatFiredProjectile);
            targetShip.health.ShowDamageNumbers(damage, targetPosWorldSpace, gunThatFiredProjectile);

            StunNearbyCharacters();
        }
    }

    /// <summary>
    /// A hit is critical only when all of these hold: this projectile allows criticals, the target
    /// is not a weak spot, the gun's last user is not a bot, the target is flagged vulnerable, and
    /// the last gun recorded as damaging it is not this projectile's gun. With no gun, that last
    /// check compares against null.
    /// </summary>
    public bool CheckIfCriticalHit(InteractableHealth interactableHealth)
    {
        if (!canCauseCritical) return false;

        if (interactableHealth is WeakSpotInteractableHealth) return false;

        if(gunThatFiredProjectile && gunThatFiredProjectile.lastCharacterToUseObject is Bot)// No crits by bots
        {
            return false;
        }

        if (interactableHealth.vulnerableToCriticalHits && interactableHealth.lastGunThatCausedDamage != gunThatFiredProjectile)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Requires targetShip, and both callers invoke it only inside a targetShip branch. Bots on the
    /// ship within characterStunDistance of the target point are stunned. Players are checked only
    /// when the ship is the player ship, and empty slots are skipped.
    /// </summary>
    public void StunNearbyCharacters()
    {
        if (targetShip.botController.bots.Count > 0)
        {
            foreach (Bot bot in targetShip.botController.bots)
            {
                if ((targetPosWorldSpace - bot.transform.position).magnitude < characterStunDistance)
                {
                    bot.Stun();
                }
            }
        }

        if (targetShip.shipType == Ship.Type.playerShip)
        {
            for (int i = 0; i < GameController.I.variables.players.Length; i++)
            {
                if (GameController.I.variables.players[i] != null)
                {
                    if ((targetPosWorldSpace - GameController.I.variables.players[i].transform.position).magnitude < characterStunDistance)
                    {
                        GameController.I.variables.players[i].Stun();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Counts hits so the hull is damaged only when nothing else was. The main interactable goes
    /// through the full direct path, including fire and criticals. Every other interactable on the
    /// ship within aoeRange and not shielded gets plain damage plus vulnerability and slow.
    /// Example: with no target interactable and three in range, one of them shielded, there are 2
    /// hits and no hull damage.
    /// </summary>
    private void CalculateAOEDamage()
    {
        int hits = 0;
        if (targetInteractable)
        {
            CalculateDirectDamage();
            hits++;
        }

        if (targetShip)
        {
            for (int i = 0; i < targetShip.interactables.Count; i++)
            {
                if (targetShip.interactables[i].interactableHealth)
                {
                    // Skipped so the main target is not damaged twice.
                    if (targetInteractable && targetShip.interactables[i].interactableHealth == targetInteractable) continue;// Skip the interactable if it has already been hit

                    if (Vector3.Distance(targetShip.interactables[i].transform.position, targetPosWorldSpace) < aoeRange)
                    {
                        if(CheckIfProtectedByShield(targetShip.interactables[i].transform.position) == null)// Check theres no shield
                        {
                            targetShip.interactables[i].interactableHealth.TakeDamage(damage, canCauseCritical, true, gunThatFiredProjectile);

                            if (causesVulnerability && targetShip.interactables[i].interactableHealth.interactableVulnerability)
                            {
                                targetShip.interactables[i].interactableHealth.interactableVulnerability.AddVulnerabilityPoints(vulnerabilityPointsToAddOnHit);
                            }

                            if(causesSlow)
                            {
                                if(targetShip.interactables[i].interactableHealth.interactableSlow)
                                {
                                    targetShip.interactables[i].interactableHealth.interactableSlow.ToggleSlow(true);
                                }
                            }
                            hits++;
                        }
                    }
                }
            }

            // With nothing hit, the hull takes the damage, and unlike the direct path, no
            // characters are stunned.
            if (hits <= 0)
            {
                targetShip.health.TakeShipDamage(damage, damageIsRepairable: false, canShakeCamera: true, gunThatFiredProjectile);
                targetShip.health.ShowDamageNumbers(damage, targetPosWorldSpace, gunThatFiredProjectile);
            }
        }
    }

    /// <summary>
    /// Sets targetReached without targetHit, which switches Update to MovePastTarget. The object is
    /// disabled after four seconds unless the maxDuration timeout fires first.
    /// </summary>
    public virtual void ProjectileMissed()
    {
        missEvent.Invoke();

        targetReached = true;

        if(trail)
        {
            trail.SetActive(false);
        }
        if (launchFX)
        {
            launchFX.SetActive(false);
        }

        Invoke("DisableProjectile", 4f);
    }

    /// <summary>
    /// Resets before deactivating. If ResetProjectile destroys the object instead, the deactivation
    /// still applies this frame, because Destroy takes effect later.
    /// </summary>
    public virtual void DisableProjectile()
    {
        ResetProjectile();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// A projectile that had a parent when enabled is restored for reuse: model, trail and launch
    /// effect on, explosion off, Projectile layer, targeting cleared and original parent restored.
    /// One with no parent is destroyed instead, but only while active in the hierarchy. Position
    /// and rotation are not reset here, and the timer resets on the next enable.
    /// </summary>
    public virtual void ResetProjectile()
    {
        temporarilyCausesFire = false;

        if (parent)
        {
            if(model)
            {
                model.SetActive(true);
            }
            if (trail)
            {
                trail.SetActive(true);
            }
            if (launchFX)
            {
                launchFX.SetActive(true);
            }
            if(explosion)
            {
                explosion.SetActive(false);
            }

            if(changeLayers)
            {
                ChangeProjectileLayer("Projectile");
            }

            targetShip = null;
            targetInteractable = null;
            targetHit = false;
            targetReached = false;
            targetPosWorldSpace = Vector3.zero;
            targetPosRelativeToShip = Vector3.zero;
            willBeIntercepted = false;

            transform.parent = parent;
        }
        else
        {
            if(gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// GetComponentsInChildren returns the object's own transform too, and without includeInactive
    /// it skips inactive children, so a hidden child keeps its old layer.
    /// </summary>
    public virtual void ChangeProjectileLayer(string layerName)
    {
        gameObject.layer = LayerMask.NameToLayer(layerName);
        Transform[] children = GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            child.gameObject.layer = LayerMask.NameToLayer(layerName);
        }
    }

    /// <summary>
    /// Runs on every deactivation, including DisableProjectile and the ricochet re-fire, and stops
    /// the move loop that OnEnable starts again.
    /// </summary>
    private void OnDisable()
    {
        temporarilyCausesFire = false;
        AudioController.I.StopLoop(moveLoopInstance, true);
    }
}
