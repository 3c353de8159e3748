/*
 * Runs on every client when a trubble package is network-instantiated. It reads the spawner's view
 * ID and a landing point index that TrubblePackage.Multiply writes into the instantiation data. It
 * registers the package with its SpacePackageSpawner and links the package back to it. The master
 * client then sets the package flying to the landing point child at that index. On every client
 * the package is parented under the player ship's packagesParent.
 */
using UnityEngine;
using Photon.Pun;

public class TrubbleInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] data = info.photonView.InstantiationData;

        if(data == null)
        {
            Debug.LogError("Trubble spawned with no instantiation data");
            return;
        }

        int spawnerPhotonViewID = (int)data[0];
        // Sent as a byte to match the (byte) cast in Multiply, so only indices 0 to 255 can be
        // addressed.
        byte targetIndex = (byte)data[1];

        PhotonView spawnerPhotonView = PhotonView.Find(spawnerPhotonViewID);

        if(spawnerPhotonView != null)
        {
            SpacePackageSpawner spawnerComponent = spawnerPhotonView.GetComponent<SpacePackageSpawner>();;
            TrubblePackage thisPackage = GetComponent<TrubblePackage>();;

            // Added without a Contains check. TrubblePackage.OnDisable removes the package again.
            spawnerComponent.packagesSpawned.Add(thisPackage);
            thisPackage.spawner = spawnerComponent;
        }

        // Only the master client sets the flight target and starts the flight.
        if(PhotonNetwork.IsMasterClient)
        {
            PackageFlyToDestination flyToDestinationComponent = GetComponent<PackageFlyToDestination>();

            Transform targetTransform = GameController.I.variables.upgradeLandingPointParent.GetChild(targetIndex);;
                
            flyToDestinationComponent.targetDestination = targetTransform;
            flyToDestinationComponent.flyToDestination = true;
        }

        // This parenting runs on every client, whether or not the spawner was found.
        transform.parent = GameController.I.variables.playerShip.packagesParent;  
    }
}
