using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Master-only check, every 5 functional seconds, that fixes a dispenser's active package count by
/// counting the packages it spawned on the player1 ship.
/// </summary>
public class DispenserSafetyChecks : MonoBehaviour
{
    private float safetyTickInterval = 5;
    private Dispenser dispenser;
    private float timer;

    private void OnEnable()
    {
        dispenser = GetComponent<Dispenser>();
    }

    private void Update()
    {
        // No point in tracking for infinite dispensers
        // Only do for master client, so that only the owner of the dispenser sends the command
        if (!dispenser || dispenser.unlimitedActivePackages || !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        if (dispenser.state == Interactable.State.idle)
        {
            timer += Time.deltaTime;
        }
        else
        {
            // Any non-functional frame restarts the full 5 s interval.
            timer = 0;
        }

        if (timer >= safetyTickInterval)
        {
            SafetyTick();
            timer = 0;
        }
    }

    private void SafetyTick()
    {
        if (GameController.I.variables == null || dispenser.ship == null || dispenser.ship.shipType != Ship.Type.playerShip)
        {
            return;
        }

        // Do not do safety check if we don't think any packages are active
        if (dispenser.activePackageCount <= 0)
        {
            return;
        }

        // Skip if the ship has more than one dispenser of this type
        if (dispenser.packageType == Package.Type.ammo && dispenser.ship.ammoDispensers.Count > 1)
        {
            return;
        }
        if (dispenser.packageType == Package.Type.toolbox && dispenser.ship.toolboxDispensers.Count > 1)
        {
            return;
        }
        if (dispenser.packageType == Package.Type.extinguisher && dispenser.ship.extinguisherDispensers.Count > 1)
        {
            return;
        }

        List<Package> spawnedPackages = new List<Package>();
        foreach (Transform packageTransform in dispenser.ship.packagesParent)
        {
            Package package = packageTransform.GetComponent<Package>();
            if (package.packageType == dispenser.packageType
                && package.dispenserThatSpawnedPackage != null
                && package.dispenserThatSpawnedPackage == dispenser
                && package.canBePickedUp)
            {
                spawnedPackages.Add(package);
            }
        }

        // Correct if there are packages, and we don't think any are active
        // This could catch during spawning / just after used / spawning in slot
        if (spawnedPackages.Count <= 0 && dispenser.activePackageCount > 0)
        {
            Debug.LogWarning("SAFETY: Dispenser thinks packages are active but none found: " + dispenser + ", packageCount: " + dispenser.activePackageCount);
            dispenser.UpdateActivePackageCount(0);
            return;
        }

        // Correct if there are more packages than there should be
        if (spawnedPackages.Count > dispenser.maxActivePackageCount)
        {
            Debug.LogWarning("SAFETY: Dispenser over max package count: " + dispenser + ", packageCount: " + dispenser.activePackageCount);
            // The count is capped at the maximum rather than the found number, which then drives
            // the next tick's check.
            dispenser.UpdateActivePackageCount(dispenser.maxActivePackageCount);
            return;
        }

        // Correct if counted number of packages does not match
        if (spawnedPackages.Count != dispenser.activePackageCount)
        {
            Debug.LogWarning("SAFETY: Dispenser package count inaccurate: " + dispenser + ", packageCount: " + dispenser.activePackageCount + ", actual number: " + spawnedPackages.Count);
            dispenser.UpdateActivePackageCount(spawnedPackages.Count);
            return;
        }
    }
}
