/*
 * Gives a launched drone its weapon behaviour. Once DroneMovement reports arrival and calls
 * StartAutoFiring, a self-restarting coroutine waits for the upgrade cooldown, picks a random
 * nearby interactable on the target ship, fires at it, and repeats. The filter flags pick whether
 * any interactable, only damaged ones (repair) or only flammable ones (fire) count. Breaking is
 * turned into an explosion: the model is hidden and the particles shown, and after
 * explosionDuration the drone's movement, state, health and projectile are reset and the object is
 * deactivated so the launcher can use it again. The target ship comes from the Projectile
 * component on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;


public class DroneGun : Gun
{
    [Header("Drone Gun Targeting")]
    [Tooltip("What layers should the drone consider when raycasting from its position to ship center to determine the edges of the ship")]
    public LayerMask hitLayerMask;
    [Tooltip("How far away can the drone look to find a target interactable to shoot at")]
    [SerializeField]
    private float maxTargetDistance = 10f;
    [Tooltip("Whether the gun targets damaged interactables (for healing drone)")]
    [SerializeField]
    private bool onlytargetDamagedInteractables = false;
    [Tooltip("Whether the gun only targets things that can be set on fire")]
    [SerializeField]
    private bool onlytargetFlammableInteractable = false;

    [Tooltip("Model that is disabled when drone explodes")]
    [SerializeField]
    private GameObject model;
    [Tooltip("Explosion particle effect parent")]
    [SerializeField]
    private GameObject explosion;
    [Header("Drone Explosion")]
    [Tooltip("How long to play the explosion before resetting the drone")]
    [SerializeField]
    private float explosionDuration = 2f;

    [Header("Drone Debug")]
    [ReadOnly]
    public InteractableHealth targetInteractable;
    [ReadOnly]
    [Tooltip("An interactable not to target, if any (e.g. javelin doesn't target interactable it's attached to)")]
    public InteractableHealth interactableTargetExclusion;

    [HideInInspector]
    public DroneMovement droneMovement;
    /// <summary>
    /// Non-null while an explosion is running; it stops a second break from starting another one.
    /// </summary>
    private IEnumerator destructionCoroutine;

    private IEnumerator autoFireCoroutine;
    /// <summary>
    /// Guards the broken-state redirect so the nested call from BreakInteractable goes to the base
    /// class.
    /// </summary>
    private bool breaking;
    [HideInInspector]
    public Projectile projectileComponent;

    public override void OnEnable()
    {
        base.OnEnable();
        projectileComponent = GetComponent<Projectile>();
        if (!droneMovement)
        {
            droneMovement = GetComponentInParent<DroneMovement>();
        }
        // The drone explodes when its target ship starts dying, but only if the target ship is
        // already set when the drone is enabled.
        if (projectileComponent.targetShip)
        {
            projectileComponent.targetShip.health.shipStartDeath.AddListener(BreakInteractable);
        }
    }

    // For healing/repair drone - wants to be constantly firing at its target interactable until target is fully repaired
    public void StartAutoFiring()
    {
        // The enumerator is kept so DestroyDrone can stop the running cycle.
        autoFireCoroutine = AutoFiringCoroutine();
        StartCoroutine(autoFireCoroutine);
    }

    private IEnumerator AutoFiringCoroutine()
    {
        if (interactableUpgrade.cooldown > 0)
        {
            yield return new WaitForSeconds(interactableUpgrade.cooldown);
        }
        targetInteractable = CalculateTargetInteractable();
        if (targetInteractable != null)
        {
            // Fire comes from the base gun. projectiles[0] is the projectile that is retargeted
            // every frame during continuous fire.
            Fire();
            Projectile projectile = projectiles[0].GetComponent<Projectile>();
            // For repair drones
            if (continuousFire)
            {
                float timer = 0;
                while (timer < 1f)
                {
                    SetTargetPosition(projectile);
                    // timer counts fractions of autoFireDuration; with a duration of 2 s it
                    // reaches 1 after about 2 s, so the target is refreshed every frame for that
                    // long.
                    timer += Time.deltaTime / continuousFire.autoFireDuration;
                    yield return null;
                }
                continuousFire.DisableContinuousFire();
            }
        }
        // Each cycle starts a fresh copy of itself and replaces the stored enumerator, so the
        // field always holds the cycle that is running; the loop ends only when stopped.
        autoFireCoroutine = AutoFiringCoroutine();
        StartCoroutine(autoFireCoroutine);
        yield return null;
    }

    private InteractableHealth CalculateTargetInteractable()
    {
        if (projectileComponent.targetShip)
        {
            List<InteractableHealth> interactables = new List<InteractableHealth>();
            foreach (Interactable interactable in projectileComponent.targetShip.interactables)
            {
                // Only focus on interactables that are within a max distance from itself
                if (Vector3.Distance(interactable.transform.position, transform.position) < maxTargetDistance)
                {
                    if (interactable.interactableHealth
                        && interactable.interactableHealth.canTakeDamage
                        && interactable.interactableHealth != interactableTargetExclusion)
                    {
                        if (!onlytargetDamagedInteractables && !onlytargetFlammableInteractable)
                        {
                            interactables.Add(interactable.interactableHealth);
                        }
                        else if (onlytargetDamagedInteractables)
                        {
                            // Damaged means current health is below the max health of the
                            // interactable's upgrade.
                            if (interactable.interactableHealth.currentHealth < interactable.interactableUpgrade.maxHealth)
                            {
                                interactables.Add(interactable.interactableHealth);
                            }
                        }
                        else if (onlytargetFlammableInteractable)
                        {
                            if (interactable.interactableHealth.interactableFire.canCatchFire)
                            {
                                interactables.Add(interactable.interactableHealth);
                            }
                        }
                    }
                }
            }
            if (interactables.Count > 0)
            {
                // The integer Random.Range excludes its upper bound, so each candidate from 0 to
                // Count-1 is equally likely.
                int interactableToTarget = Random.Range(0, interactables.Count);
                return interactables[interactableToTarget];
            }
            return null;
        }
        Debug.LogError("Drone/javelin has no target ship");
        return null;
    }
    // Our own overhaul version, given we're using different logic for aiming drones while still using other gun functionality
    public override void SetTargetPosition(Projectile projectile)
    {
        projectile.targetShip = projectileComponent.targetShip;
        projectile.targetInteractable = targetInteractable;
        // The offset is kept in world axes from the ship's position. The caller must have a
        // non-null targetInteractable; AutoFiringCoroutine only calls this after its null check.
        projectile.targetPosRelativeToShip = targetInteractable.transform.position - projectile.targetShip.transform.position;
    }

    // A version that allows drones to explode instead of going straight to op/servicing(when health gets to 0)
    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        // Broken is turned into an explosion; all other states use the base behaviour. The base
        // BreakInteractable comes back here with broken, and that inner call takes the base path.
        if (toStateIndex == (byte)Interactable.State.broken && !breaking)
        {
            breaking = true;
            BreakInteractable();
            breaking = false;
        }
        else
        {
            base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);
        }
    }

    // Also explodes
    public override void BreakInteractable()
    {
        base.BreakInteractable();
        // Coroutines cannot start on an inactive object, and the null check keeps a second break
        // from restarting an explosion already in progress.
        if (gameObject.activeInHierarchy && destructionCoroutine == null)
        {
            destructionCoroutine = DestroyDrone();
            StartCoroutine(destructionCoroutine);
        }
    }

    private IEnumerator DestroyDrone()
    {
        if (model.activeInHierarchy)
        {
            model.SetActive(false);
        }
        if (!explosion.activeInHierarchy)
        {
            explosion.SetActive(true);
        }
        // One frame passes with the explosion visible before the health panel is hidden and
        // auto-firing is stopped.
        yield return null;

        if (interactableHealth)
        {
            interactableHealth.healthPanel.ToggleHealthPanel(false, false);
        }
        if (autoFireCoroutine != null)
        {
            StopCoroutine(autoFireCoroutine);
        }
        yield return new WaitForSeconds(explosionDuration);
        // Reset everything so that the drone can be reused
        if (droneMovement)
        {
            droneMovement.ResetDrone();
        }
        // Returning to idle, with no character, makes the drone reusable after it broke.
        ChangeInteractableState(null, Interactable.State.idle);
        if (interactableHealth)
        {
            // Health is refilled from the upgrade's max health for the next launch.
            interactableHealth.currentHealth = interactableHealth.interactable.interactableUpgrade.maxHealth;
        }
        targetInteractable = null;
        model.SetActive(true);
        explosion.SetActive(false);

        // Reset projectile positions in case they're not setting the drone up
        Projectile thisProjectile = GetComponent<Projectile>();
        if (thisProjectile)
        {
            thisProjectile.ResetProjectile();
        }

        // Deactivation returns the drone to the launcher's pool, since DroneLauncher looks for
        // inactive projectiles to fire.
        gameObject.SetActive(false);
        destructionCoroutine = null;
        yield return null;
    }

    private void OnDisable()
    {
        StopCoroutine(AutoFiringCoroutine());
        interactableTargetExclusion = null;
    }
}
