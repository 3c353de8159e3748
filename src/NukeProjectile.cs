using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Missile that, on arrival, damages every ship of the target side by a fixed share of its maximum
/// hull.
/// </summary>
public class NukeProjectile : Missile {
    
    [Header("Nuke")]
    [Range(0f, 1f)]
    [Tooltip("As a percent of the target ship's total health, how much damage should the nuke do")]
    [SerializeField] private float hullDamagePercent = 0.25f;

    [Header("Debug")] 
    [ReadOnly] [SerializeField] private Ship.Type targetShipType = Ship.Type.enemyShip; //Set this at start so that the ship doesn't appear to explode on the wrong screen while in transit
        
    //--
    
    public override void OnEnable() {
        base.OnEnable();
        
        if (targetShip == true) { //Immediately set the target ship type
            targetShipType = targetShip.shipType;
        }
    }

    
    public override void Update() {
        if (targetReached == false) { //Move missile to its target
            targetPosWorldSpace = CalculateWorldSpaceTargetPosition(); //Recalculate target position if it's tracking
            MoveTowardsTarget();

            //Check if target is about to be reached
            if (((targetPosWorldSpace - transform.position).magnitude) < targetReachedDistance && targetHit == false) {
                ProjectileHit(null);
            }
        }
        
        //Check if projectile should time out
        timer += Time.deltaTime;
        if (maxDuration > 0f && timer >= maxDuration) {
            DisableProjectile();
        }
    }
    
    public override void ProjectileHit (ShieldBubble shieldThatWasHit) {
        targetReached = true;
        targetHit = true;

        AudioController.I.PlayOneShot(hitSound, transform, targetShipType);
        
        List<Ship> targetShips = new List<Ship>();
        // The player ship is hit only if it still exists and is active in the hierarchy.
        if (targetShipType == Ship.Type.playerShip) {
            if (GameController.I.variables.playerShip && GameController.I.variables.playerShip.gameObject.activeInHierarchy) {
                targetShips.Add(GameController.I.variables.playerShip);
            }
        } else if (targetShipType == Ship.Type.enemyShip) {
            foreach (Ship s in GameController.I.variables.activeEnemyShips) {
                targetShips.Add(s);
            }
        }

        if (targetShips.Count > 0) {
            foreach (Ship t in targetShips) {
                // With hullDamagePercent 0.25 and a max hull of 400, each ship takes 100.
                t.health.TakeShipDamage(t.health.maxHullHealth * hullDamagePercent, false, true, gunThatFiredProjectile); //Damage each ship for a percentage of their total hull health
            }
            
            //Disable all missile visuals
            if (trail != null) {
                trail.SetActive(false);
            }
            if (launchFX != null) {
                launchFX.SetActive(false);
            }

            AudioController.I.StopLoop(moveLoopInstance);
            
            //Enable explosion visuals
            if (explosion != null) {
                explosion.SetActive(true);
            }
            if (model != null) {
                model.SetActive(false);
            }

            //Disable self after a delay
            if (disableOnHit == true) {
                Invoke(nameof(DisableProjectile), 2f);
            }
        } else {
            // No surviving targets on that side means the shot counts as a miss, with no
            // explosion.
            ProjectileMissed();
        }
    }
}
