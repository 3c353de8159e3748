/*
 * Cleans up packages that fall too far along negative Z, and, on the master client, packages not
 * on the player ship when a mission completes. The mission listener is added in Start and again on
 * each later OnEnable, and is removed in OnDisable. The started flag keeps the first OnEnable,
 * which runs before Start, from adding the listener a second time.
 */
using Photon.Pun;
using UnityEngine;

public class PackageSafetyChecks : MonoBehaviour
{
    [SerializeField] private bool selfDestructAfterZPos = true;
    [Tooltip("If package's position goes below this value it will self destruct")] 
    [SerializeField] private float selfDestructZ = -100;
    [SerializeField] private bool destroyOnMissionComplete = true;
    private Package package;
    private bool started;

    private void OnEnable()
    {
        if (!package)
        {
            package = GetComponent<Package>();
        }
        if (started)
        {
            GameController.I.missionC.completeMissionEvent.AddListener(DestroyPackageOnMissionComplete);
        }
    }

    private void Start()
    {
        GameController.I.missionC.completeMissionEvent.AddListener(DestroyPackageOnMissionComplete);
        started = true;
    }

    private void Update()
    {
        // With the default selfDestructZ of -100, any z at or below -100 triggers this; a Package
        // is destroyed only on the master client and only while in space.
        if (selfDestructAfterZPos && transform.position.z <= selfDestructZ)
        {
            SelfDestruct();   
        }
    }

    private void DestroyPackageOnMissionComplete()
    {
        if (!PhotonNetwork.IsMasterClient || !destroyOnMissionComplete) return;
        // Packages on the player ship are kept; ones with no ship or another ship are destroyed.
        if (package != null && (package.ship == null || package.ship.shipType != Ship.Type.playerShip))
        {
            Debug.LogError("SAFETY: Package not destroyed, destroying on mission complete: " + gameObject);
            // When another client owns the view, ownership is moved to the master client before
            // DropAndDestroy.
            if (package.photonView.Owner != PhotonNetwork.MasterClient)
            {
                package.photonView.TransferOwnership(PhotonNetwork.MasterClient);    
            }
            package.DropAndDestroy();
        }
    }

    private void SelfDestruct()
    {
        if (package)
        {
            if (PhotonNetwork.IsMasterClient && package.floorCheck && package.floorCheck.state == FloorCheck.State.inSpace)
            {
                package.DropAndDestroy();
            }
        }
        else
        {
            // Objects without a Package are destroyed over the network by the master client if
            // they have a PhotonView, and destroyed locally otherwise.
            if (GetComponent<PhotonView>() != null && PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.Destroy(gameObject);
            }
            else
            {
                Destroy(gameObject);    
            }
        }
    }

    private void OnDisable()
    {
        GameController.I.missionC.completeMissionEvent.RemoveListener(DestroyPackageOnMissionComplete);
    }
}
