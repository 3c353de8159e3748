/*
 * On network spawn, it reads instantiation data: element 0 is the mod name and element 1 is a byte
 * landing-point index. It then gives the ModPackage its mod, sends it flying to that child of the
 * upgrade landing point parent, and parents it under the player ship's packages.
 */
using Photon.Pun;
using UnityEngine;

public class ModPackageInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] data = info.photonView.InstantiationData;

        if (data == null)
            return;

        ModPackage package = GetComponent<ModPackage>();

        string modName       = (string)data[0];
        // The element must be boxed as a byte for this unbox; it is then widened to int.
        int    upgradeIndex  = (byte)data[1];

        package.mod = GameController.I.modC.GetModFromName(modName);

        if (upgradeIndex >= 0)
        {
            PackageFlyToDestination flyingPackage = GetComponent<PackageFlyToDestination>();

            Transform upgradeLandingPointParent = GameController.I.variables.upgradeLandingPointParent;
            flyingPackage.targetDestination = upgradeLandingPointParent.GetChild(upgradeIndex); 
            flyingPackage.flyToDestination = true;
        }

        transform.parent = GameController.I.variables.playerShip.packagesParent;
    }
}
