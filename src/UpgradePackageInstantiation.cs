using Photon.Pun;
using UnityEngine;

/// <summary>
/// Fills in a network-spawned upgrade package from its instantiation data, whose layout is the
/// rarity as a byte, the type as a byte, the effect multiplier as a float and, optionally, a
/// landing-point index as a byte.
/// </summary>
public class UpgradePackageInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] data = info.photonView.InstantiationData;

        // With no data the package keeps its own upgrade (or makes a default one in Start).
        if (data == null)
            return;

        UpgradePackage package = GetComponent<UpgradePackage>();

        Upgrade.Rarity rarity           = (Upgrade.Rarity)(byte)data[0];
        Upgrade.Type   type             = (Upgrade.Type)(byte)data[1];
        float          effectMultiplier = (float)data[2];

        // Optional instantiation - index of landing pad upgrade is placed at
        int landingPointIndex = -1;
        if (data.Length > 3)
        {
            landingPointIndex = (byte)data[3];
        }

        // A multiplier of 0 makes the upgrade compute its own stat.
        package.upgrade = Upgrade.CreateUpgradeInstance(rarity, type, effectMultiplier);

        // if an index is specified, then fly this upgrade to its position
        if (landingPointIndex >= 0)
        {
            PackageFlyToDestination flyingPackage = GetComponent<PackageFlyToDestination>();

            Transform upgradeLandingPointParent = GameController.I.variables.upgradeLandingPointParent;
            // The index must be below the landing-point parent's child count.
            flyingPackage.targetDestination = upgradeLandingPointParent.GetChild(landingPointIndex);
            flyingPackage.flyToDestination = true;
        }

        package.ship = GameController.I.variables.playerShip;
        transform.parent = GameController.I.variables.playerShip.packagesParent;
    }
}
