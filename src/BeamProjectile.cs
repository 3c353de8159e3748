/*
 * A beam projectile that draws a line from the gun's first barrel to itself and deals damage in
 * fixed ticks. Each Update checks for a shield at the target, builds pre-fire on a flammable
 * target, applies a due damage tick to the shield, interactable or ship, then moves and redraws.
 * With repairsInteractables set, each newly targeted interactable is switched to the
 * being-repaired state and the previous one has its health panel re-shown; DisableProjectile does
 * the same for the last target before the base cleanup.
 */
using UnityEngine;
using System.Collections;

public class BeamProjectile : Projectile
{
    [Header("Beam Properties")]
    [SerializeField] LineRenderer lineRenderer;
    [Tooltip("If type == beam and does DPS, how long between each bit of damage is dealt")]
    [SerializeField] float dpsIncrementDuration = 1;
    [SerializeField] bool repairsInteractables;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField] InteractableHealth previousTarget;

    Gun gun;
    IEnumerator repairCo;
    float dpsTimer;

    public override void OnEnable()
    {
        if (!gun)
        {
            gun = GetComponentInParent<Gun>();
        }
        base.OnEnable();
        lineRenderer.SetPosition(0, transform.position);
        // Both ends start at the projectile so no stale segment shows before the first Update.
        lineRenderer.SetPosition(1, transform.position);
    }

    public override void Update()
    {
        ShieldBubble shield = CheckIfProtectedByShield(targetPosWorldSpace);

        //fire
        if ((alwaysCausesFire || temporarilyCausesFire) && shield == null && targetInteractable && targetInteractable.interactableFire && targetInteractable.interactableFire.canCatchFire)
        {
            targetInteractable.interactableFire.IncrementPreFirePercent(this);
        }

        //do dps
        dpsTimer += Time.deltaTime;
        // damage is a per-second rate: each tick deals damage times dpsIncrementDuration, so
        // damage 10 with a 0.5 s increment deals 5 every half second. The timer resets to zero,
        // dropping any overshoot.
        if (dpsTimer >= dpsIncrementDuration && damage > 0)
        {
            // A shield at the target takes the whole tick; otherwise an interactable is damaged in
            // preference to a ship.
            if (!shield)
            {
                if (targetInteractable)
                {
                    targetInteractable.TakeDamage(damage * dpsIncrementDuration, true, true, gunThatFiredProjectile);
                    if (causesVulnerability && targetInteractable.interactableVulnerability != null)
                    {
                        targetInteractable.interactableVulnerability.AddVulnerabilityPoints(vulnerabilityPointsToAddOnHit);
                    }
                }
                else if (targetShip)
                {
                    targetShip.health.TakeShipDamage(damage * dpsIncrementDuration, false, true, gunThatFiredProjectile);
                    targetShip.health.ShowDamageNumbers(damage * dpsIncrementDuration, targetPosWorldSpace, gunThatFiredProjectile);
                }
            }
            else
            {
                shield.TakeDamage(damage * dpsIncrementDuration, targetPosWorldSpace);
            }
            dpsTimer = 0;
        }

        //move
        targetPosWorldSpace = CalculateWorldSpaceTargetPosition();
        MoveTowardsTarget();
        lineRenderer.SetPosition(0, gun.barrels[0].position);
        lineRenderer.SetPosition(1, transform.position);

        //repair interactables
        if (repairsInteractables && targetInteractable && previousTarget != targetInteractable)
        {
            //repair
            if (previousTarget)
            {
                StopRepair(previousTarget);
            }
            // Repair runs only when the target changes: the old target is released first, then the
            // new one is switched to beingRepaired.
            previousTarget = targetInteractable;
            repairCo = StartRepair(targetInteractable);
            StartCoroutine(repairCo);
        }
    }

    IEnumerator StartRepair(InteractableHealth interactable)
    {
        // The state is set at once, since a coroutine's first step runs inside StartCoroutine; a
        // target already being repaired is left alone.
        if (interactable.interactable.state != Interactable.State.beingRepaired)
        {
            interactable.interactable.ChangeInteractableState(null, Interactable.State.beingRepaired);
        }
        repairCo = null;
        yield return null;
    }

    void StopRepair(InteractableHealth interactable)
    {
        if ((repairCo != null))
        {
            StopCoroutine(repairCo);
        }
        interactable.healthPanel.ToggleHealthPanel(true, true);
    }

    public override void DisableProjectile()
    {
        // Releases the last repaired target and forgets it, so a re-enabled beam treats its first
        // target as new.
        if (previousTarget)
        {
            StopRepair(previousTarget);
        }
        previousTarget = null;

        base.DisableProjectile();
    }
}
