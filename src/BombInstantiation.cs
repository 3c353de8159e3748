/*
 * On every client, reads the data a networked bomb was spawned with and wires up its projectile
 * and package: the target ship, the target point in ship and world space, and the firing launcher.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class BombInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] objectData = info.photonView.InstantiationData;
        if (objectData == null)
        {
            Debug.LogError("Bomb spawned with no instantiation data");
            return;
        }

        // The order and types match the launchData array built in
        // BombLauncher.InstantiateBombSynced: ship view ID, local point, world point, then
        // launcher view ID.
        int targetShipID = (int)objectData[0];
        Vector3 targetPosRelativeToShip = (Vector3)objectData[1];
        Vector3 targetPosWorldSpace = (Vector3)objectData[2];
        int launcherID = (int)objectData[3];

        Package package = GetComponent<Package>();
        Projectile projectile = GetComponent<Projectile>();
        // A value of -1 means no ship or launcher was sent, and that part of the wiring is
        // skipped.
        if (targetShipID >= 0)
        {
            Ship targetShip = PhotonView.Find(targetShipID).GetComponent<Ship>();
            projectile.targetShip = targetShip;
            package.ship = targetShip;
            transform.parent = targetShip.packagesParent;
        }
        else
        {
            Debug.LogError("Spawning bomb without target ship");
        }
        projectile.targetPosRelativeToShip = targetPosRelativeToShip;
        projectile.targetPosWorldSpace = targetPosWorldSpace;
        if (launcherID >= 0)
        {
            PhotonView launcherView = PhotonView.Find(launcherID);
            projectile.gunThatFiredProjectile = launcherView.GetComponent<Gun>();
            package.bombLauncherThatSpawnedPackage = launcherView.GetComponent<BombLauncher>();
        }
    }
}
