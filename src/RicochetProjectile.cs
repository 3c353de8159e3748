/*
 * Extends Projectile so a hit on a ship chains on to further interactables of the same ship. After
 * the base hit logic, ProjectileHit records the target. If no shield was hit and ricochets remain,
 * Ricochet picks the nearest eligible interactable, then resets and reactivates the same object
 * aimed at it, and OnEnable and Update fly it on from the hit point. currentRicochetIndex and
 * targetsHit carry across bounces, because Ricochet calls ResetProjectile rather than
 * DisableProjectile; they are cleared only in DisableProjectile. Damage after the first hit is
 * scaled by ricochetDamagePercent, and fire is applied only on the first hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class RicochetProjectile : Projectile
{
    [Header("Debug")]
    [Tooltip("How many times this projectile has ricocheted")]
    [ReadOnly]
    [SerializeField] private int currentRicochetIndex = 0;

    [Tooltip("How many times the projectile will ricochet after hitting its initial target")]
    [SerializeField] private int numberOfRicochets = 3;
    [Tooltip("How much damage ricochet targets will take relative to the initial target")]
    [SerializeField] private float ricochetDamagePercent = 0.5f;
    [Tooltip("How far the projectile can ricochet from its previous target")]
    [SerializeField] private float ricochetMaxDistance = 15f;
    [Tooltip("Can the projectile ricochet back to a target it has already hit")]
    [SerializeField] private bool ricochetCanHitTargetMultipleTimes = true;
    [Tooltip("Which objects this projectile has already hit")]
    [ReadOnly]
    [SerializeField] private List<InteractableHealth> targetsHit = new List<InteractableHealth>();

    public override void ProjectileHit(ShieldBubble shieldThatWasHit)
    {
        base.ProjectileHit(shieldThatWasHit);

        targetsHit.Add(targetInteractable);

        // With numberOfRicochets at 3, the hits at index 0, 1 and 2 bounce, and the hit at index 3
        // ends the chain.
        bool ricochetToShip = shieldThatWasHit == null && targetShip != null && currentRicochetIndex < numberOfRicochets;
        if(ricochetToShip)
        {
            Ricochet(targetShip);
        }
        else
        {
            Invoke("DisableProjectile", 2f);
        }
    }

    private void Ricochet(Ship ship)
    {
        // Get the next target
        InteractableHealth newTarget = GetNearbyInteractable(ship);

        // Disable
        gameObject.SetActive(false);
        // The next target is chosen before this reset because the reset clears targetInteractable,
        // which GetNearbyInteractable uses to exclude the interactable just hit. Deactivating
        // first runs OnDisable, which stops the move loop.
        ResetProjectile();

        // Set new values
        targetShip = ship;
        // Set after the reset, which nulls both targets. The position is left at the hit point, so
        // the next flight starts there.
        targetInteractable = newTarget;
        if (targetInteractable)
        {
            // Stored relative to the ship so CalculateWorldSpaceTargetPosition follows the ship if
            // it moves.
            targetPosRelativeToShip = targetInteractable.transform.position - ship.transform.position;

            // Activate projectile again
            gameObject.SetActive(true);
            // Reactivation runs OnEnable, which restarts the timer and move loop. The index
            // increments afterwards, so the first bounce already lands with index 1 and scaled
            // damage.
            currentRicochetIndex++;
        }
        else
        {
            // With no eligible target, the object stays deactivated and DisableProjectile is
            // scheduled to finish the reset.
            Invoke("DisableProjectile", 2f);
        }
    }

    /// <summary>
    /// Considers every InteractableHealth under the ship within ricochetMaxDistance of the
    /// projectile's current position. The one just hit is always excluded, and when repeats are
    /// off, so is anything in targetsHit. Returns the closest, or null. Example: distances of 4, 12
    /// and 20 with the default 15 leave 4 and 12, and 4 is chosen; on equal distances the earlier
    /// one wins.
    /// </summary>
    private InteractableHealth GetNearbyInteractable(Ship ship)
    {
        InteractableHealth[] interactables = ship.GetComponentsInChildren<InteractableHealth>();

        List<InteractableHealth> interactablesInRange = new List<InteractableHealth>();
        if (interactables.Length > 0)
        {
            for (int i = 0; i < interactables.Length; i++)
            {
                if (Vector3.Distance(transform.position, interactables[i].transform.position) <= ricochetMaxDistance)
                {
                    if (targetInteractable && interactables[i] == targetInteractable) continue;// Don't attack the interactable you hit the ship with

                    if (!ricochetCanHitTargetMultipleTimes && targetsHit.Contains(interactables[i])) continue;

                    interactablesInRange.Add(interactables[i]);
                }
            }
        }

        if (interactablesInRange.Count > 0)
        {
            // Try and find closest
            float closestDist = Mathf.Infinity;
            InteractableHealth closestInteractable = null;
            for (int i = 0; i < interactablesInRange.Count; i++)
            {
                var dist = Vector3.Distance(transform.position, interactablesInRange[i].transform.position);
                if (dist < closestDist)
                {
                    closestInteractable = interactablesInRange[i];
                    closestDist = dist;
                }
            }

            return closestInteractable;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Follows the base flow, with fire limited to the first hit, damage scaled on bounces, and no
    /// slow applied. Example: damage 14 at percent 0.5 gives 7 on a bounce, and a critical of 15.6
    /// gives 7.8. Hull damage when there is no interactable is never scaled.
    /// </summary>
    public override void CalculateDirectDamage()
    {
        if (targetInteractable)
        {
            // Apply fire
            if (currentRicochetIndex <= 0)// Only do this on the first hit
            {
                if (chanceToCauseFireOnHit > 0 || alwaysCausesFire || temporarilyCausesFire)
                {
                    if (targetInteractable.interactableFire)
                    {
                        if (Random.Range(0, 1f) <= chanceToCauseFireOnHit || alwaysCausesFire || temporarilyCausesFire)
                        {
                            targetInteractable.interactableFire.SetOnFire(fireDPS);
                        }
                    }
                }
            }

            // Apply damage
            if (CheckIfCriticalHit(targetInteractable))// Check for critical hit
            {
                if (criticalHitFX)
                {
                    criticalHitFX.Play();
                }

                if (targetShip != null)
                {
                    AudioController.I.PlayOneShot(criticalHitSound, transform, targetShip.shipType);
                }

                float dmg = criticalHitDamage;
                if (currentRicochetIndex > 0)
                {
                    dmg *= ricochetDamagePercent;
                }
                targetInteractable.TakeDamage(dmg, enableCriticalHitVulnerability: false, blockedByArmor: true, gunThatFiredProjectile);
            }
            else
            {
                float dmg = damage;
                if (currentRicochetIndex > 0)
                {
                    dmg *= ricochetDamagePercent;
                }
                targetInteractable.TakeDamage(dmg, canCauseCritical, true, gunThatFiredProjectile);

                if(targetInteractable is WeakSpotInteractableHealth)
                {
                    if(criticalHitFX)
                    {
                        criticalHitFX.Play();
                    }
                }
            }

            // Apply vulnerability
            if (causesVulnerability && targetInteractable.interactableVulnerability)
            {
                targetInteractable.interactableVulnerability.AddVulnerabilityPoints(vulnerabilityPointsToAddOnHit);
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
    /// Clears the chain state before the base reset, so a reused projectile starts again at index 0
    /// with no recorded targets.
    /// </summary>
    public override void DisableProjectile()
    {
        currentRicochetIndex = 0;
        targetsHit.Clear();
        base.DisableProjectile();
    }
}
