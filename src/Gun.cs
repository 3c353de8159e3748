/*
 * Drives a ship-mounted gun that a player or bot operates. Each physics tick it reads the
 * operator's input, checks whether a shot is allowed and turns the gun model toward the aiming
 * indicator. A shot starts locally in Fire and is sent over Photon to every client through
 * FireSynced. FireCo then prepares the next pooled projectile at a barrel, plays effects,
 * activates it and waits out the cooldown. Optional sibling components found in OnEnable (charge,
 * manual reload, continuous fire, recoil, rumble, overheating) each change this path when present.
 * State changes, aim direction, bot targets and beam aim points are kept in step between clients.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using UnityEngine.Events;
using FMODUnity;

public class Gun : Interactable, IPunObservable
{
    public enum GunType
    {
        lazer,
        physical,
        drone,
        javelin,
        beam,
        booster,
        bomb
    }
    [Header("Gun")]
    [Header("Attributes")]
    public GunType type;

    [Tooltip("Reference to the elements of the interactable that rotate")]
    public Transform gameObjectToRotate;
    /// <summary>
    /// Local rotation captured in OnEnable; the rotating part eases back to it whenever the gun is
    /// not in use.
    /// </summary>
    Quaternion startingRotation = Quaternion.identity;

    [Tooltip("Reference to the gun wall which can be disabled for custom gun layouts on bosses")]
    public GameObject gunWallGameObject;

    [Tooltip("Reference to animator that controls the gun's firing")]
    public Animator anim;

    [Tooltip("Location(s) at which projectiles are enabled")]
    public Transform[] barrels;

    [Header("Reloading")]
    [Tooltip("Missile models that sit in the barrels and are disabled when fired")]
    public MeshRenderer[] missilesInBarrels;

    [Tooltip("How long after the gun is activated before it can fire/charge")]
    public float activationDelay;

    [Header("Firing")]
    [Tooltip("Duration between firing and projectile being activated")]
    [SerializeField]
    private float firingAnimationDelay = 0.5f;

    [Tooltip("Particle effect that is triggered when the gun is fired")]
    public ParticleSystem firingParticles;

    [Tooltip("How long after being fired before the gun can be charged up again or starts auto-reloading")]
    [SerializeField]
    float firingCooldown;

    [Tooltip("Whether the interactable is deactivated immediately after it fires")]
    [SerializeField]
    public bool deactivateOnFire;

    [Tooltip("How fast the gun model rotates to catch up with aiming indicator (does not impact aiming speed)")]
    [SerializeField]
    float aimRotationSpeed = 5f;

    [Header("Aiming")]
    [Tooltip("Reference to the aiming indicator for this gun")]
    public AimingIndicator aimingIndicator;

    [Tooltip("Whether the player can hold down the fire button to fire, or needs to press it each time")]
    [SerializeField]
    public bool releaseToFire = true;

    [Header("Projectiles")]
    [Tooltip("Pool of projectiles this gun can fire")]
    public GameObject[] projectiles;

    [Header("SFX")]
    [Tooltip("Sound played when a gun is fired")]
    [EventRef]
    public string firingSound;

    [Header("Debug")]
    [Tooltip("Index of the currently active projectile")]
    [ReadOnly]
    public int currentProjectileIndex;

    [Tooltip("Index barrel that the next projectile will come out of")]
    [ReadOnly]
    public int currentBarrelIndex;

    [Tooltip("Target this gun is aiming at when in use by a bot")]
    [ReadOnly]
    public Transform botAimTarget;

    /// <summary>
    /// When set, FireCo marks the next projectile with temporarilyCausesFire and clears this flag,
    /// so it affects one shot only.
    /// </summary>
    public bool nextShotCausesFire;

    /// <summary>
    /// Holds the running FireCo. While it is non-null, CheckIfCanFireOrCharge returns false, so no
    /// new shot starts until the animation delay and cooldown have passed.
    /// </summary>
    public IEnumerator firingCoroutine;

    [HideInInspector]
    public GunChargeToFire chargeToFire;

    [HideInInspector]
    public GunManualReload manualReload;

    [HideInInspector]
    public GunContinuousFire continuousFire;

    [HideInInspector]
    public GunRecoil recoil;

    [HideInInspector]
    public GunRumbleOnFire rumble;

    [HideInInspector]
    public GunOverheating overheat;

    [HideInInspector]
    public Camera cam;

    /// <summary>
    /// Horizontal aim direction. The owning client computes it from the aiming indicator, and other
    /// clients receive it through OnPhotonSerializeView.
    /// </summary>
    Vector3 targetDirection = Vector3.zero;

    [HideInInspector]
    public UnityEvent firingEvent;

    /// <summary>
    /// Reused result for the camera rays in SetTargetPosition and SetDelegateAimTarget; botHit is
    /// the separate result for the downward bot ray.
    /// </summary>
    RaycastHit hit;

    RaycastHit botHit;


    /// <summary>
    /// Caches the optional gun components; any that are missing stay null, and the rest of the
    /// class treats null as that feature being off. Also links the aiming indicator back to this
    /// gun and records the model's resting rotation.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        chargeToFire = GetComponent<GunChargeToFire>();
        manualReload = GetComponent<GunManualReload>();
        continuousFire = GetComponent<GunContinuousFire>();
        recoil = GetComponent<GunRecoil>();
        rumble = GetComponent<GunRumbleOnFire>();
        overheat = GetComponent<GunOverheating>();
        if (aimingIndicator)
        {
            aimingIndicator.gun = this;
        }

        cam = Camera.main;

        if (gameObjectToRotate)
        {
            startingRotation = gameObjectToRotate.localRotation;
        }
    }

    /// <summary>
    /// Handles input only while the gun is in use and has player input, then updates the model's
    /// rotation every tick whatever the state.
    /// </summary>
    private void FixedUpdate()
    {
        if (state == State.inUse)
        {
            if (playerInput != null)
            {
                if (playerInput.delegateButtonSingleTap)
                {
                    // Send crew member to assist with target
                    SetDelegateAimTarget();
                }

                // Which input fires depends on setup. With releaseToFire, a shot happens when the
                // button is not held and the charge component reports readyToFire. Otherwise a gun
                // without a charge component fires on the press, and a charged one fires while the
                // button is held once ready.
                if (CheckIfCanFireOrCharge())
                {
                    if (releaseToFire)
                    {
                        if (!PlayerHoldingFire() && chargeToFire && chargeToFire.state == GunChargeToFire.State.readyToFire)
                        {

                            // released fire button
                            Fire();
                        }
                    }
                    else if (PlayerFireButtonDown() && !chargeToFire)
                    {
                        // pressed fire button
                        Fire();
                    }
                    else if (PlayerHoldingFire() && chargeToFire && chargeToFire.state == GunChargeToFire.State.readyToFire)
                    {
                        // holding fire button
                        Fire();
                    }
                }
            }
        }

        if (gameObjectToRotate)
        {
            // Only the owning client derives the direction from the indicator; other clients keep
            // the value received from the stream.
            if (photonView.IsMine && aimingIndicator && aimingIndicator.gameObject.activeInHierarchy)
            {
                targetDirection = aimingIndicator.transform.position - gameObjectToRotate.position;
            }
            // Zeroing y limits the turn to yaw, so the model rotates horizontally even when the
            // indicator sits above or below the gun.
            targetDirection.y = 0.0f;
            // Rotate the gun to look at the target direction
            if (state == State.inUse && characterUsingObject != null && characterUsingObject is PlayerController && targetDirection != Vector3.zero)
            {
                // The model follows the aim only for a player. Slerp by deltaTime times
                // aimRotationSpeed closes a fraction of the gap each tick; with a 0.02 second step
                // that is 0.02 * 5 = 10 percent, so the model trails the indicator smoothly.
                gameObjectToRotate.rotation = Quaternion.Slerp(gameObjectToRotate.rotation, Quaternion.LookRotation(targetDirection), Time.deltaTime * aimRotationSpeed);
            }
            else if (state != State.inUse)
            {
                // While a continuous-fire coroutine is still running, the model holds its aim
                // instead of easing back to its resting rotation.
                if (!continuousFire || continuousFire.continuousFireCoroutine == null)
                {
                    gameObjectToRotate.localRotation = Quaternion.Slerp(gameObjectToRotate.localRotation, startingRotation, Time.deltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Scenario and sector values multiply, while ammo, experience and buff modifiers each add only
    /// their difference from 1. On a player ship with playerDamage 1.2, special ammo 1.5 and
    /// experience 1.1, the result is 1.2 + 0.5 + 0.1 = 1.8.
    /// </summary>
    public float damageMultiplier
    {
        get
        {
            float totalDamageMultiplier = 1f;
            if (ship)
            {
                if (ship.shipType == Ship.Type.playerShip)
                {
                    totalDamageMultiplier *= ScenarioController.I.currentScenario.playerDamage;
                }
                else
                {
                    // Enemy guns multiply the scenario's enemy damage by the sector's damage
                    // modifier, e.g. 0.8 * 1.25 = 1.0, before any additive bonuses.
                    totalDamageMultiplier *= ScenarioController.I.currentScenario.enemyDamage;
                    totalDamageMultiplier *= GameController.I.sectorC.list.damageMod.GetModifierPercent();
                }
            }
            if (manualReload)
            {
                if (manualReload.specialAmmoDamageModifier != 1f)
                {
                    totalDamageMultiplier += manualReload.specialAmmoDamageModifier - 1f;
                }
            }
            // Experience and buff bonuses are read from the last character to use the gun rather
            // than from the current operator.
            if (lastCharacterToUseObject)
            {
                if (lastCharacterToUseObject is PlayerController)
                {
                    PlayerController player = lastCharacterToUseObject as PlayerController;
                    if (player.playerExperience)
                    {
                        totalDamageMultiplier += player.playerExperience.gunModifier - 1f;
                    }
                }
                else if (lastCharacterToUseObject is Bot)
                {
                    Bot bot = lastCharacterToUseObject as Bot;
                    if (bot.experience)
                    {
                        totalDamageMultiplier += bot.experience.gunModifier - 1f;
                    }
                }
                if (lastCharacterToUseObject.buff)
                {
                    totalDamageMultiplier += lastCharacterToUseObject.buff.currentDamageBuffModifier - 1f;
                }
            }
            return totalDamageMultiplier;
        }
    }

    /// <summary>
    /// True only while the player input reports the interact button held; false when no player
    /// input is set.
    /// </summary>
    public bool PlayerHoldingFire()
    {
        if (playerInput && playerInput.interactHold)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Like PlayerHoldingFire, but reports the press itself through interactButtonDown.
    /// </summary>
    public bool PlayerFireButtonDown()
    {
        if (playerInput && playerInput.interactButtonDown)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// A player who is reloading this gun may interact even when the base checks refuse.
    /// </summary>
    public override bool PlayerCanInteract(PlayerController player)
    {
        bool canInteract = base.PlayerCanInteract(player);
        if (manualReload)
        {
            if(manualReload.CheckIfBeingReloaded(player))
            {
                canInteract = true;
            }
        }
        return canInteract;
    }

    /// <summary>
    /// Runs on every client when the gun changes state. The character is resolved from its Photon
    /// view id, and a negative id means no character.
    /// </summary>
    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        State toState = (State)(toStateIndex);
        Character characterRef = null;
        if (characterPhotonViewId >= 0)
        {
            PhotonView characterPhotonView = PhotonView.Find(characterPhotonViewId);
            if (characterPhotonView != null)
            {
                characterRef = characterPhotonView.GetComponent<Character>();
            }
        }
        // On the owning client, a bot operator is sent back to idle when a different character
        // takes the gun, unless that character is reloading it.
        if (photonView.IsMine)
        {
            if (characterUsingObject != null)
            {
                if (characterUsingObject is Bot)
                {
                    if (characterUsingObject != characterRef)
                    {
                        if (!manualReload || !manualReload.CheckIfBeingReloaded(characterRef))
                        {
                            characterUsingObject.ChangeCharacterState(Character.State.idle, false);
                        }
                    }
                }
            }
        }
        // Entering inUse while reloading starts the reload on the reloading character's own
        // client, passing in the package that character carries.
        if (toState == State.inUse)
        {
            // Bot reloads via events
            if (characterRef != null)
            {
                if (characterRef.photonView.IsMine)
                {
                    if (manualReload && manualReload.CheckIfBeingReloaded(characterRef))
                    {
                        manualReload.Reload(characterRef.packageBeingCarried, characterRef, true);
                    }
                }
            }
        }
        else if (toState == State.idle || toState == State.broken || toState == State.unusable)
        {
            // Leaving use turns off the bot-targeted marker on the target's health and clears the
            // bot's aim target.
            if (botAimTarget)
            {
                InteractableHealth health = botAimTarget.GetComponentInChildren<InteractableHealth>();
                if (health)
                {
                    health.ToggleBotTargetedIndicator(false, (characterUsingObject as Bot));
                }
            }
            botAimTarget = null;
        }
        // The checks above use the values from before the base state change; those below run after
        // it.
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);
        if (toState == State.inUse && characterRef != null && characterUsingObject == characterRef)
        {
            PlayerController pc = characterRef.GetComponent<PlayerController>();
            // The aiming indicator is shown only on the client that owns the player now using the
            // gun.
            if (pc && playerInput && pc.photonView.IsMine)
            {
                aimingIndicator.ToggleIndicator(true, pc);
            }
        }
        else if (toState == State.idle || toState == State.broken || toState == State.unusable)
        {
            if (aimingIndicator)
            {
                aimingIndicator.ToggleIndicator(false, null);
            }
            // A beam set to always fire for its full duration keeps firing after the operator
            // leaves, unless the gun is now broken.
            if (continuousFire)
            {
                if (!continuousFire.alwaysFireForFullDuration)
                {
                    continuousFire.DisableContinuousFire();
                }
                else if (state == State.broken)
                {
                    continuousFire.DisableContinuousFire();
                }
            }
            // A gun left while charged plays its uncharge sound through the charge component.
            if (chargeToFire)
            {
                chargeToFire.PlayUnchargedSoundIfCharged();
            }
        }
    }

    /// <summary>
    /// Keeps the character's package while they are reloading this gun, so
    /// ChangeInteractableStateSynced can hand it to Reload.
    /// </summary>
    public override bool ShouldDropPackage(Character character)
    {
        bool drop = base.ShouldDropPackage(character);
        if (manualReload && manualReload.CheckIfBeingReloaded(character))
        {
            drop = false;
        }
        return drop;
    }

    /// <summary>
    /// Stops a player's continuous rumble first if continuous fire is still running, then runs the
    /// base deactivation.
    /// </summary>
    public override void Deactivate()
    {
        if (rumble && continuousFire && continuousFire.continuousFireCoroutine != null && characterUsingObject != null)
        {
            if (characterUsingObject is PlayerController)
            {
                PlayerController player = characterUsingObject as PlayerController;
                rumble.ToggleContinuousRumble(false, player);
            }
        }
        base.Deactivate();
    }

    /// <summary>
    /// Breaking resets the charge to idle, hides every missile model in the barrels and resets
    /// overheating. AutoReload can show the missiles again, one per call.
    /// </summary>
    public override void BreakInteractable()
    {
        base.BreakInteractable();

        if (chargeToFire)
        {
            GunChargeToFire charge = GetComponent<GunChargeToFire>();
            charge.ResetChargePercent();
            charge.ChangeChargeState(GunChargeToFire.State.idle);
        }
        foreach (MeshRenderer missile in missilesInBarrels)
        {
            missile.gameObject.SetActive(false);
        }
        if (overheat)
        {
            overheat.ResetOverheating();
        }
    }

    /// <summary>
    /// After repair, the manual-reload component refreshes its bullet-count objects.
    /// </summary>
    public override void CompleteRepair()
    {
        base.CompleteRepair();

        if (manualReload)
        {
            manualReload.UpdateBulletCountGOs();
        }
    }

    /// <summary>
    /// Returns false on any blocking condition: an empty magazine or charge, continuous fire or a
    /// shot already running, overheating, a broken, unusable or being-repaired state, or the
    /// activation delay not yet over.
    /// </summary>
    public virtual bool CheckIfCanFireOrCharge()
    {
        // A gun with exactly one pooled projectile waits until that projectile is inactive again,
        // unless it uses continuous fire. A drone gun used by a player also needs the indicator to
        // have a target ship.
        if (
            (manualReload && manualReload.currentBulletCount <= 0)
            || (continuousFire && continuousFire.currentChargePercent <= 0)
            || (continuousFire && continuousFire.continuousFireCoroutine != null)
            || (overheat && overheat.isOverheated)
            || (state == State.broken || state == State.unusable || state == State.beingRepaired)
            || (projectiles.Length <= 1 && projectiles.Length != 0 && projectiles[0].activeInHierarchy && !continuousFire)
            || (type == GunType.drone && !aimingIndicator.currentTargetShip && characterUsingObject is PlayerController)
            || firingCoroutine != null || timeSinceActivated < activationDelay
        )
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Takes the aim point from this client's indicator and sends it to every client, this one
    /// included, so all of them fire at the same position.
    /// </summary>
    public virtual void Fire()
    {
        Vector3 aimingIndicatorPos = aimingIndicator.projectileTargetLocation.position;
        photonView.RPC("FireSynced", RpcTarget.All, aimingIndicatorPos);
    }

    /// <summary>
    /// Moves the indicator to the sent point and zeroes the target's local offset, so
    /// projectileTargetLocation matches that point on every client before FireCo reads it.
    /// </summary>
    [PunRPC]
    public void FireSynced(Vector3 aimingIndicatorPos)
    {
        aimingIndicator.transform.position = aimingIndicatorPos;
        aimingIndicator.projectileTargetLocation.localPosition = Vector3.zero;
        firingCoroutine = FireCo();
        StartCoroutine(firingCoroutine);
    }

    /// <summary>
    /// Runs one shot. It triggers the event and animation, prepares the pooled projectile, waits
    /// firingAnimationDelay and plays effects. It then starts continuous fire or activates the
    /// projectile, waits firingCooldown and clears firingCoroutine.
    /// </summary>
    IEnumerator FireCo()
    {
        firingEvent.Invoke();

        // Beams skip the Fire animation trigger.
        if (!continuousFire || continuousFire.firingType != GunContinuousFire.ContinuousFireType.beam)
        {
            if (anim != null)
            {
                anim.SetTrigger("Fire");
            }
        }
        // The projectile is placed and aimed before the animation delay, using the barrel and
        // target in effect when the shot began.
        GameObject projectileGO = projectiles[currentProjectileIndex];
        Projectile projectile = projectileGO.GetComponent<Projectile>();
        if (nextShotCausesFire)
        {
            projectile.temporarilyCausesFire = true;
            nextShotCausesFire = false;
        }
        SetStartingPosition(projectile);
        SetTargetPosition(projectile);
        SetOriginGun(projectile);
        if (firingAnimationDelay > 0f)
        {
            yield return new WaitForSeconds(firingAnimationDelay);
        }
        // The firing sound needs a ship, whose type is passed to the audio controller.
        if (ship)
        {
            AudioController.I.PlayOneShot(firingSound, transform, ship.shipType);
        }
        if (recoil)
        {
            // Beams hold recoil on for their duration; other guns get a single recoil kick.
            if (continuousFire && continuousFire.firingType == GunContinuousFire.ContinuousFireType.beam)
            {
                recoil.ToggleContinuousRecoil(true);
            }
            else
            {
                recoil.Recoil();
            }
        }
        if (rumble)
        {
            rumble.ShakeAndRumble();
        }
        // Continuous-fire guns hand over to their own component instead of activating the pooled
        // projectile here, so the barrel and projectile indices do not advance for them.
        if (continuousFire)
        {
            continuousFire.StartContinuousFire();
        }
        else
        {
            SetProjectileActive(projectileGO);
        }
        if (chargeToFire)
        {
            chargeToFire.ResetChargePercent();
        }
        if (overheat)
        {
            overheat.Fire();
        }
        if (firingCooldown > 0f)
        {
            yield return new WaitForSeconds(firingCooldown);
        }
        // Clearing this lets CheckIfCanFireOrCharge allow the next shot once the cooldown is over.
        firingCoroutine = null;
        if (deactivateOnFire)
        {
            Deactivate();
        }
        yield return null;
    }

    /// <summary>
    /// Places the projectile at the current barrel's position and rotation; currentBarrelIndex must
    /// be within barrels.
    /// </summary>
    public virtual void SetStartingPosition(Projectile projectile)
    {
        projectile.transform.position = barrels[currentBarrelIndex].transform.position;
        projectile.transform.rotation = barrels[currentBarrelIndex].transform.rotation;
    }

    /// <summary>
    /// Sets the projectile's target only while the gun is in use. In other states the projectile
    /// keeps whatever target fields it held before.
    /// </summary>
    public virtual void SetTargetPosition(Projectile projectile)
    {
        if (state == State.inUse)
        {
            if (characterUsingObject is PlayerController)
            {
                // Casts from the camera through the indicator's target point. It tests trigger
                // colliders on the trigger mask first, then solid colliders on the collider mask
                // if that misses.
                bool success = false;
                success = Physics.Raycast(cam.transform.position, (aimingIndicator.projectileTargetLocation.position - cam.transform.position), out hit, Mathf.Infinity, GameController.I.damageLayerMaskTriggers, QueryTriggerInteraction.Collide);
                if (!success) success = Physics.Raycast(cam.transform.position, (aimingIndicator.projectileTargetLocation.position - cam.transform.position), out hit, Mathf.Infinity, GameController.I.damageLayerMaskColliders, QueryTriggerInteraction.Ignore);

                if (success)
                {
                    Ship hitShip = hit.collider.GetComponentInParent<Ship>();
                    Interactable interactable = hit.collider.GetComponentInParent<Interactable>();
                    if (interactable && interactable.interactableHealth)
                    {
                        projectile.targetInteractable = interactable.interactableHealth;
                    }
                    else
                    {
                        projectile.targetInteractable = null;
                    }
                    // A hit on a ship stores the aim point as an offset from the ship's position;
                    // otherwise the point is kept in world space.
                    if (hitShip)
                    {
                        projectile.targetShip = hitShip;
                        projectile.targetPosRelativeToShip = aimingIndicator.projectileTargetLocation.position - hitShip.transform.position;
                    }
                    else
                    {
                        projectile.targetShip = null;
                        projectile.targetPosWorldSpace = aimingIndicator.projectileTargetLocation.position;
                    }
                }
                else
                {
                    // With no hit, the aim point is kept in world space with no ship or
                    // interactable target.
                    projectile.targetShip = null;
                    projectile.targetInteractable = null;
                    projectile.targetPosWorldSpace = aimingIndicator.projectileTargetLocation.position;
                }
            }
            else if (characterUsingObject)
            {
                // For a bot, the target ship comes from its gun module and the aim point from
                // botAimTarget.
                Bot bot = (Bot)(characterUsingObject);
                if (bot && botAimTarget)
                {
                    projectile.targetShip = bot.GetComponent<BotGunModule>().targetShip;
                    if (projectile.targetShip)
                    {
                        projectile.targetPosRelativeToShip = botAimTarget.transform.position - projectile.targetShip.transform.position;
                    }
                    else
                    {
                        if (botAimTarget)
                        {
                            projectile.targetPosWorldSpace = botAimTarget.transform.position;
                        }
                        else
                        {
                            Deactivate();
                        }
                    }

                    // Casts straight down from 20 units above the bot's target to find the
                    // interactable whose health the projectile should aim at.
                    bool success = false;
                    success = Physics.Raycast(botAimTarget.transform.position + (Vector3.up * 20f), -Vector3.up, out botHit, Mathf.Infinity, GameController.I.damageLayerMaskTriggers, QueryTriggerInteraction.Collide);
                    if (!success) success = Physics.Raycast(botAimTarget.transform.position + (Vector3.up * 20f), -Vector3.up, out botHit, Mathf.Infinity, GameController.I.damageLayerMaskColliders, QueryTriggerInteraction.Ignore);

                    if (success)
                    {
                        Interactable interactable = botHit.collider.GetComponentInParent<Interactable>();
                        if (interactable && interactable.interactableHealth)
                        {
                            projectile.targetInteractable = interactable.interactableHealth;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Set a reference to the gun on the projectile, which will be spawned and fired
    /// </summary>
    public void SetOriginGun(Projectile projectile)
    {
        projectile.gunThatFiredProjectile = this;
    }

    /// <summary>
    /// Shows the projectile and hides the missile model in the barrel it left. It plays particles
    /// and spends a manual-reload round unless the gun is a beam, then moves to the next barrel and
    /// projectile.
    /// </summary>
    public virtual void SetProjectileActive(GameObject projectileGO)
    {
        projectileGO.SetActive(true);
        if (missilesInBarrels.Length > 0 && missilesInBarrels[currentBarrelIndex])
        {
            missilesInBarrels[currentBarrelIndex].gameObject.SetActive(false);
        }

        if (firingParticles != null)
        {
            firingParticles.Play();
        }
        if (manualReload)
        {
            if (!continuousFire || continuousFire.firingType != GunContinuousFire.ContinuousFireType.beam)
            {
                manualReload.Fire();
            }
        }
        // Barrels cycle in order and wrap: with three barrels the index goes 0, 1, 2, 0.
        if (currentBarrelIndex != barrels.Length - 1)
        {
            currentBarrelIndex++;
        }
        else
        {
            currentBarrelIndex = 0;
        }
        
        IncrementProjectileIndex();
    }

    /// <summary>
    /// Cycles the projectile pool the same way, so with four projectiles the fifth shot reuses the
    /// first one.
    /// </summary>
    public virtual void IncrementProjectileIndex()
    {
        if (currentProjectileIndex != projectiles.Length - 1)
        {
            currentProjectileIndex++;
        }
        else
        {
            currentProjectileIndex = 0;
        }
    }

    /// <summary>
    /// Shows only the first hidden missile model, so each call refills one barrel.
    /// </summary>
    public virtual void AutoReload()
    {
        if (missilesInBarrels.Length > 0)
        {
            foreach (MeshRenderer renderer in missilesInBarrels)
            {
                if (!renderer.gameObject.activeSelf)
                {
                    renderer.gameObject.SetActive(true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs on a single tap of the delegate button. A camera ray through the aim point picks an
    /// interactable on another ship that has a bot target and health. Tapping such a target toggles
    /// it as the delegation target for the active crew member.
    /// </summary>
    private void SetDelegateAimTarget()
    {
        if (characterUsingObject != null)
        {
            if (characterUsingObject is PlayerController)
            {
                PlayerController player = characterUsingObject as PlayerController;
                BotTarget target = null;
                bool success = false;
                success = Physics.Raycast(cam.transform.position, (aimingIndicator.projectileTargetLocation.position - cam.transform.position), out hit, Mathf.Infinity, GameController.I.damageLayerMaskTriggers, QueryTriggerInteraction.Collide);
                if (!success) success = Physics.Raycast(cam.transform.position, (aimingIndicator.projectileTargetLocation.position - cam.transform.position), out hit, Mathf.Infinity, GameController.I.damageLayerMaskColliders, QueryTriggerInteraction.Ignore);

                if (success)
                {
                    Interactable interactable = hit.collider.GetComponentInParent<Interactable>();
                    if (interactable && interactable.botTarget && interactable.interactableHealth && interactable.ship && interactable.ship != ship)
                    {
                        target = interactable.botTarget;
                    }

                    if (target != null)
                    {
                        if (target.interactable.interactableHealth.isDelegationAimTarget)
                        {
                            player.botDelegation.ToggleDelegationTarget(false, target, player.botDelegation.crewController.currentlyActiveCrewMember);
                        }
                        else
                        {
                            player.botDelegation.ToggleDelegationTarget(true, target, player.botDelegation.crewController.currentlyActiveCrewMember);
                        }
                    }
                    else
                    {
                        // When the ray hits something that cannot be delegated, every delegation
                        // target on all active enemy ships is cleared; a complete miss changes
                        // nothing.
                        if (GameController.I.variables.activeEnemyShips.Count > 0)
                        {
                            for (int i = 0; i < GameController.I.variables.activeEnemyShips.Count; i++)
                            {
                                Ship ship = GameController.I.variables.activeEnemyShips[i];
                                if (ship.interactables.Count > 0)
                                {
                                    for (int k = 0; k < ship.interactables.Count; k++)
                                    {
                                        if (ship.interactables[k].interactableHealth)
                                        {
                                            if (ship.interactables[k].interactableHealth.isDelegationAimTarget)
                                            {
                                                ship.interactables[k].interactableHealth.ToggleBotDelegationTarget(false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }               
            }
        }
    }

    /// <summary>
    /// Removes the bot-targeted marker from the current target's health, the same cleanup done when
    /// the gun leaves use.
    /// </summary>
    private void OnDisable()
    {
        if (botAimTarget)
        {
            InteractableHealth health = botAimTarget.GetComponentInChildren<InteractableHealth>();
            if (health)
            {
                health.ToggleBotTargetedIndicator(false, (characterUsingObject as Bot));
            }
        }
    }

    /// <summary>
    /// Same cleanup as OnDisable, for when the gun is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (botAimTarget)
        {
            InteractableHealth health = botAimTarget.GetComponentInChildren<InteractableHealth>();
            if (health)
            {
                health.ToggleBotTargetedIndicator(false, (characterUsingObject as Bot));
            }
        }
    }

    /// <summary>
    /// Writes three values in a fixed order that the reading side must match. They are the aim
    /// direction, the Photon view id of the bot target's interactable (-1 for none) and the beam
    /// aim point.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            Vector3 dir = targetDirection;
            stream.SendNext(dir);
            int targetId = -1;
            Vector3 aimingPos;
            if (botAimTarget)
            {
                Interactable target = botAimTarget.GetComponent<Interactable>();
                if (target)
                {
                    targetId = target.photonView.ViewID;
                }
            }
            stream.SendNext(targetId);
            // Zero means no continuous fire is running; the reader then leaves its own aim point
            // untouched.
            aimingPos = Vector3.zero;
            if (continuousFire && continuousFire.continuousFireCoroutine != null)
            {
                aimingPos = aimingIndicator.projectileTargetLocation.position;
            }
            stream.SendNext(aimingPos);
        }
        else if (stream.IsReading)
        {
            targetDirection = (Vector3)stream.ReceiveNext();
            int targetId = (int)stream.ReceiveNext();
            // A target id whose view cannot be found clears botAimTarget.
            if (targetId >= 0)
            {
                PhotonView targetView = PhotonView.Find(targetId);
                botAimTarget = targetView != null ? targetView.transform : null;
            }
            else
            {
                botAimTarget = null;
            }
            Vector3 receivedAimingPos = (Vector3)stream.ReceiveNext();
            if (receivedAimingPos != Vector3.zero)
            {
                aimingIndicator.projectileTargetLocation.position = receivedAimingPos;
            }
        }
    }
}
