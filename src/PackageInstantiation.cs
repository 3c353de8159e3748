/*
 * Handles Photon instantiation of ordinary packages by reading the spawning ship's PhotonView ID
 * from the first instantiation data entry and attaching the package to that ship. Packages with a
 * loot box, upgrade, mod or space instantiation component are skipped, and so are bombs.
 * Characters and spacesuits get the ship reference but are not parented under the ship's packages
 * parent.
 */
using Photon.Pun;
using UnityEngine;

public class PackageInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        Package package = GetComponent<Package>();

        LootBoxInstantiation isLootBox = GetComponent<LootBoxInstantiation>();
        UpgradePackageInstantiation isReparableUpgrade = GetComponent<UpgradePackageInstantiation>();
        SpacePackageInstantiation isAlreadyParented = GetComponent<SpacePackageInstantiation>();
        ModPackageInstantiation isModPackage = GetComponent<ModPackageInstantiation>();
        
        if (isLootBox || isReparableUpgrade || isModPackage || isAlreadyParented)
        {
            return;
        }

        if (package.packageType == Package.Type.bomb)
        {
            return;
        }
        
        object[] instantiationData = info.photonView.InstantiationData;
        if (instantiationData == null)
        {
            Debug.LogError("Package spawned with no instantiation data");
            return;
        }

        // The first entry is cast directly to an int view ID; if no matching Ship is found, ship
        // stays null and an error is logged.
        int playerShipPhotonID = (int) instantiationData[0];
        PhotonView shipView = PhotonView.Find(playerShipPhotonID);
        Ship ship = shipView != null ? shipView.GetComponent<Ship>() : null;
        if (ship)
        {
            package.ship = ship;
            if (package.packageType != Package.Type.character && package.packageType != Package.Type.spacesuit)
            {
                transform.parent = ship.packagesParent;
            }
        }
        else
        {
            Debug.LogError("Spawning package with incorrect ship photon ID");
        }
    }
}
