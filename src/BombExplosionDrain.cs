/*
 * Replaces the one-off explosion hit with damage repeated every second. The master client's impact
 * starts a coroutine that damages each damageable interactable within range by explosionDamage,
 * without the base class's shield check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class BombExplosionDrain : BombExplosion
{
    IEnumerator drainCoroutine;

    protected override void ExplosionImpact()
    {
        // Stopping the previous drain keeps a second impact from running two damage loops at once.
        if (drainCoroutine != null)
        {
            StopCoroutine(drainCoroutine);
        }
        drainCoroutine = DamageOverTime();
        StartCoroutine(drainCoroutine);
    }

    IEnumerator DamageOverTime()
    {
        WaitForSeconds wait = new WaitForSeconds(1f);
        // The loop repeats while drainCoroutine is set, so it continues once per second until the
        // coroutine is stopped or the object is deactivated or destroyed.
        while (drainCoroutine != null)
        {
            DamageNearbyInteractables(explosionDamage);
            yield return wait;
        }

        //end of coroutine
        drainCoroutine = null;
        yield return null;
    }

    void DamageNearbyInteractables(float damage)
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
                inter.TakeDamage(damage, true, true, bombPackage.bombLauncherThatSpawnedPackage);
            }
        }
    }
}
