/*
 * Runs when Photon creates a package. It reads the spawner's view ID from the instantiation data
 * and records the package in that spawner's list, which the spawner uses for its package cap.
 * Doubloon packages are also given the spawner. Every package is then parented under the player
 * ship. OnDestroy removes the package from the list so the spawner can spawn again.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class SpacePackageInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    SpacePackageSpawner spawner;
    Package package;
    
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] instantiationData = info.photonView.InstantiationData;
        // A package created without data skips all setup, including the ship parenting below.
        if (instantiationData == null)
        {
            return;
        }
        int spawnerPhotonID = (int)instantiationData[0];

        package = GetComponent<Package>();

        // Index 0 is the spawner's view ID, matching the order in
        // SpacePackageSpawner.SpawnPackage.
        PhotonView spawnerPhotonView = PhotonView.Find(spawnerPhotonID);
        if (spawnerPhotonView != null)
        {
            spawner = spawnerPhotonView.GetComponent<SpacePackageSpawner>();
            spawner.packagesSpawned.Add(package);

            DoubloonPackage doubloonPackage = GetComponent<DoubloonPackage>();
            if (doubloonPackage)
            {
                doubloonPackage.spawner = spawner;
            }
        }

        if (GameController.I.variables.playerShip != null)
        {
            // Parenting under the ship keeps the package moving with the ship.
            transform.parent = GameController.I.variables.playerShip.packagesParent;
            package.ship = GameController.I.variables.playerShip;
        }
    }

    private void OnDestroy()
    {
        // Removing the entry lowers the spawner's count below maxPackagesToSpawn, which lets the
        // spawner spawn again.
        if (spawner && spawner.packagesSpawned.Contains(package))
        {
            spawner.packagesSpawned.Remove(package);
        }
    }
}
