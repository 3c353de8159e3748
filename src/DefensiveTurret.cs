using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turret that charges to full, turns toward the nearest enemy projectile of one type aimed at its
/// own ship, and destroys it. Each full charge allows interactableUpgrade.capacity shots before
/// recharging from zero.
/// </summary>
public class DefensiveTurret : Interactable
{
    [Header("Defensive Turret")]
    [SerializeField] private Projectile.ProjectileType projectileTypeToShoot;
    /// <summary>
    /// Fraction of a projectile's flight, from gun to target, that must pass before the turret
    /// fires; 0.5 waits until it is halfway.
    /// </summary>
    [SerializeField] [Range(0, 1)] private float projectileTargetDistancePercent = 0.5f;
    [Header("Rotation")]
    [SerializeField] private Transform gameObjectToRotate;
    [SerializeField] private float rotationSpeed = 3f;
    [Header("Charging")]
    [SerializeField] private Image chargingRadial;
    [SerializeField] private MeshRenderer barrelRingsMesh;
    [Tooltip("The default material the rings on the barrel will use when not fully charged")]
    [SerializeField] private Material defaultRingMat;
    [Tooltip("The material the rings on the barrel will use when fully charged")]
    [SerializeField] private Material chargedRingMat;
    [Header("Firing")]
    [SerializeField] private Transform barrel;
    [Tooltip("The line that is displayed when the turret fires at a projectile")]
    [SerializeField] private LineRenderer firingLineRenderer;
    [Tooltip("How long the line will appear before disappearing completely")]
    [SerializeField] private float lineDuration = 1.5f;
    [Header("Turret Debug")]
    [Tooltip("How many shots the turret has fired since its last charge (limited by capacity)")]
    [ReadOnly] [SerializeField] private int currentShotsFiredThisCharge;
    private List<Projectile> activeProjectilesToShoot = new List<Projectile>();
    [ReadOnly] [SerializeField] private Projectile targetProjectile;
    private IEnumerator lineCoroutine;
    public bool barrelsAreIlluminated;

    // Cached material for the defensive turret rings
    private Material[] defaultMats;
    private Material[] chargedMats;

    public override void OnEnable()
    {
        base.OnEnable();

        // Store the default material for the defensive turret rings
        // This gets the "shared material" which is the one the editor uses, since any others are instances that get created at runtime
        defaultMats = barrelRingsMesh.sharedMaterials;
        // sharedMaterials returns a new array, so replacing slot 1 here leaves the renderer
        // unchanged until the array is assigned back. Slot 1 must be the ring material, so the
        // mesh needs at least two materials.
        defaultMats[1] = defaultRingMat;

        // Store the charged material for the defensive turret rings
        chargedMats = barrelRingsMesh.sharedMaterials;
        // A second read gives a separate array, so the charged and default sets never share slot
        // 1.
        chargedMats[1] = chargedRingMat;
    }

    public override void Update()
    {
        base.Update();
        // Store whether the turret is rotating towards a target
        bool rotatingTowardsTarget = false;
        // Turret needs to be on, but will continue to track even after max capacity
        if (state == State.idle || state == State.unusable)
        {
            // Continue to aim at target projectile, if there is one and the last shot has finished displaying
            if (currentChargePercent >= 1 && lineCoroutine == null)
            {
                // Look for new projectile target if
                // - No current target
                // - Current target is not within the scene
                if (!targetProjectile || !targetProjectile.gameObject.activeInHierarchy)
                {
                    // Reacquire only when the old target is gone or inactive, so the turret keeps
                    // tracking one projectile rather than switching every frame.
                    targetProjectile = GetHostileProjectile();
                }

                if (targetProjectile)
                {
                    // Marking the target stops other turrets from choosing it, because
                    // GetHostileProjectile skips projectiles with willBeIntercepted set.
                    targetProjectile.willBeIntercepted = true;

                    Vector3 distanceToTarget = targetProjectile.transform.position - gameObjectToRotate.position;
                    // The height difference is dropped so the turret only turns about the vertical
                    // axis.
                    distanceToTarget.y = 0;

                    // Slerp with a per-frame fraction eases toward the target and never quite
                    // reaches it. Firing depends on the projectile's travel, not on the aim.
                    gameObjectToRotate.rotation = Quaternion.Slerp(gameObjectToRotate.rotation, Quaternion.LookRotation(distanceToTarget), Time.deltaTime * rotationSpeed);
                    rotatingTowardsTarget = true;

                    // Check if active projectile is within range
                    if (GetTravelPercent(targetProjectile) >= projectileTargetDistancePercent)
                    {
                        ShootAtProjectile(targetProjectile);
                    }
                }

                // Emmision lights on the barrel
                if (!barrelsAreIlluminated)
                {
                    // The flag ensures the material array is assigned only when the state changes,
                    // not every frame.
                    barrelRingsMesh.sharedMaterials = chargedMats;
                    barrelsAreIlluminated = true;
                }
            }
            // Count down to firing active projectile
            else
            {
                // Normalise charge rate according to the charge cooldown
                float deltaCharge = Time.deltaTime / interactableUpgrade.cooldown;
                // Charge fills linearly over interactableUpgrade.cooldown seconds; with a 4 s
                // cooldown that adds 0.25 per second. A cooldown of zero would divide by zero.
                currentChargePercent = Mathf.Clamp(currentChargePercent + deltaCharge, 0, 1);
                chargingRadial.fillAmount = currentChargePercent;

                // Emmision lights on the barrel
                if (barrelsAreIlluminated)
                {
                    barrelRingsMesh.sharedMaterials = defaultMats;
                    barrelsAreIlluminated = false;
                }
            }

        }

        // Rotate barrel back to default position
        if (!rotatingTowardsTarget)
        {
            // Only reached when not tracking this frame, including when broken, so an idle turret
            // drifts back to its rest rotation.
            gameObjectToRotate.localRotation = Quaternion.Slerp(gameObjectToRotate.localRotation, Quaternion.identity, Time.deltaTime);
        }
    }

    // Returns the first valid projectile that can be shot at
    private Projectile GetHostileProjectile()
    {
        Transform projectilesParent = GameController.I.variables.projectilesParent;
        activeProjectilesToShoot.Clear();
        if (projectilesParent.childCount > 0)
        {
            for (int i = 0; i < projectilesParent.childCount; i++)
            {
                if (projectilesParent.GetChild(i).gameObject.activeInHierarchy)
                {
                    Projectile projectile = projectilesParent.GetChild(i).GetComponent<Projectile>();

                    // Candidates must match the configured type, be aimed at this turret's ship,
                    // still be in flight and not already be claimed by another turret.
                    if (projectile.type == projectileTypeToShoot && projectile.targetShip && projectile.targetShip == ship && !projectile.targetReached && !projectile.willBeIntercepted)
                    {
                        activeProjectilesToShoot.Add(projectile);
                    }
                }
            }
        }

        if (activeProjectilesToShoot.Count > 0)
        {
            // No need to do shortest distance check
            if (activeProjectilesToShoot.Count == 1)
            {
                return activeProjectilesToShoot[0];
            }
            // Look for closest projectile that is here
            else
            {
                float shortestDistance = Mathf.Infinity;
                // Starts at the first entry, so a projectile is still returned even if every
                // distance were infinite.
                Projectile closestProjectile = activeProjectilesToShoot[0];
                for (int i = 0; i < activeProjectilesToShoot.Count; i++)
                {
                    // Distance is measured from the turret's own transform, not from the rotating
                    // part.
                    float distance = Vector3.Distance(this.transform.position, activeProjectilesToShoot[i].transform.position);

                    if (distance < shortestDistance)
                    {
                        closestProjectile = activeProjectilesToShoot[i];
                        shortestDistance = distance;
                    }
                }
                return closestProjectile;
            }
        }
        else
        {
            return null;
        }
    }

    // Returns percentage in decimal from 0-1, where 0 is fired and 1 is at target
    private float GetTravelPercent(Projectile projectile)
    {
        if (!projectile)
        {
            Debug.LogError("Trying to get travel percent for non-existent projectile.");
            // Returning 1 treats a missing projectile as in range, so the caller fires and reaches
            // ShootAtProjectile's own null check.
            return 1; // Default to within range
        }
        if (!projectile.gunThatFiredProjectile)
        {
            Debug.LogError("Trying to defend against projectile without a source gun");
            return 1; // Default to within range
        }

        Vector3 sourcePos = projectile.gunThatFiredProjectile.transform.position;
        Vector3 destinationPos = projectile.targetPosWorldSpace;

        float distanceToTarget = Vector3.Distance(projectile.transform.position, destinationPos);
        float totalDistance = Vector3.Distance(sourcePos, destinationPos);

        // Example: total 20, remaining 5 gives 0.75. A source gun sitting on the target makes the
        // total 0 and the result not a number, so that projectile is never fired at.
        return 1 - (distanceToTarget / totalDistance);
    }

    private void ShootAtProjectile(Projectile targetProjectileToShoot)
    {
        if (!targetProjectileToShoot)
        {
            Debug.LogError("Turret trying to shoot at projectile that doesn't exist");
            return;
        }

        // The projectile is destroyed at once; the drawn line is only visual.
        targetProjectileToShoot.ProjectileHit(null);

        // If drone, break the drone
        if (targetProjectileToShoot.type == Projectile.ProjectileType.drone)
        {
            DroneGun droneGun = targetProjectileToShoot.GetComponent<DroneGun>();
            // Drone projectiles also carry a DroneGun, which has to be broken separately.
            droneGun.BreakInteractable();
        }

        // Stop currently active coroutine
        if (lineCoroutine != null)
        {
            StopCoroutine(lineCoroutine);
        }

        // The line's far end is fixed at the hit point, because the projectile is gone after
        // ProjectileHit.
        lineCoroutine = DisableLineOverTime(targetProjectileToShoot.transform.position);
        StartCoroutine(lineCoroutine);

        currentShotsFiredThisCharge++;
        // The charge is reset only after the last shot of the capacity. Until then the turret
        // stays charged and can fire again once the line finishes.
        if (currentShotsFiredThisCharge >= interactableUpgrade.capacity)
        {
            currentShotsFiredThisCharge = 0;
            currentChargePercent = 0;
            chargingRadial.fillAmount = currentChargePercent;
        }
        // Cleared so the next frame picks a new target, after the line coroutine has ended.
        targetProjectile = null;
    }

    private IEnumerator DisableLineOverTime(Vector3 target)
    {
        firingLineRenderer.SetPosition(0, barrel.position);
        firingLineRenderer.SetPosition(1, target);
        firingLineRenderer.gameObject.SetActive(true);

        Vector3 distanceToTarget = target - barrel.position;
        float timer = 0;

        int safetyCheck = 0;
        // The loop ends when timer reaches 1, after lineDuration seconds. The cap of about 1000
        // frames also ends it, about 16 s at 60 fps.
        while (timer < 1 && safetyCheck <= 1000)
        {
            // The start point moves from the barrel toward the target, so the line shrinks toward
            // the hit point.
            firingLineRenderer.SetPosition(0, barrel.position + (distanceToTarget * timer));
            timer += Time.deltaTime / lineDuration;

            safetyCheck++;
            if (safetyCheck > 999)
            {
                Debug.LogError("Defensive turret loop error");
            }

            yield return null;
        }
        firingLineRenderer.gameObject.SetActive(false);
        // Clearing this lets Update aim and fire again. It runs only if the coroutine finishes;
        // ShootAtProjectile stops any earlier one first.
        lineCoroutine = null;
        yield return null;
    }

    public override void BreakInteractable()
    {
        base.BreakInteractable();
        // A broken turret loses its charge, so it has to recharge fully after repair.
        currentChargePercent = 0;
        chargingRadial.fillAmount = currentChargePercent;
        targetProjectile = null;
    }
}
