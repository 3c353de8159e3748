/*
 * Adds oxygen drain to a bomb explosion. Once the bomb has exploded, each frame it flags the
 * ship's oxygen meter as having an active oxygen bomb and asks the meter to drain, and it clears
 * that flag when the bomb is destroyed. Its impact damages interactables in range once, with no
 * shield check.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
public class BombExplosionOxygen : BombExplosion
{
    [SerializeField] private float oxygenDrainedPerSecond = 2f;

    private void Update()
    {
        // The chain of checks skips any frame in which the ship or any part of its health display
        // is missing.
        if (exploded && ship && ship.health && ship.health.healthSlider && ship.health.healthSlider.oxygenMeter)
        {
            ship.health.healthSlider.oxygenMeter.activeOxygenBombsOnShip = true;
            // The per-second rate is passed as-is on every frame.
            ship.health.healthSlider.oxygenMeter.DrainOxygen(oxygenDrainedPerSecond);
        }
    }

    protected override void ExplosionImpact()
    {
        List<InteractableHealth> interactables = new List<InteractableHealth>();
        //collects the ship's damageable interactables within range
        foreach (Interactable inter in ship.interactables)
        {
            if (inter.interactableHealth && inter.interactableHealth.canTakeDamage)
            {
                if ((inter.transform.position - transform.position).magnitude <= range)
                {
                    interactables.Add(inter.interactableHealth);
                }
            }
        }


        if (interactables.Count > 0)
        {
            foreach (InteractableHealth inter in interactables)
            {
                inter.TakeDamage(explosionDamage, true, true, bombPackage.bombLauncherThatSpawnedPackage);
            }
        }
    }

    private void OnDestroy()
    {
        if (ship && ship.health.healthSlider && ship.health.healthSlider.oxygenMeter)
        {
            ship.health.healthSlider.oxygenMeter.activeOxygenBombsOnShip = false;
        }
    }
}
