/*
 * Lets a ship send an incoming bomb back at the ship whose launcher fired it. A networked flag
 * arms the bounce, and BounceBomb picks a landing spot on that launcher's ship and broadcasts it.
 * Every client then retargets the bomb's missile and package and disarms the flag.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class BombBounceController : MonoBehaviourPun
{
    [Tooltip("Sound played when a bomb bounces"), FMODUnity.EventRef]
    public string bounceSound;

    [Header("Debug")]
    [SerializeField] private bool _nextBombShouldBounce;
    public bool nextBombShouldBounce
    {
        get { return _nextBombShouldBounce; }
    }

    public void ToggleBombBounce(bool on)
    {
        // Sent to all clients, including this one, so every copy of the flag changes together.
        photonView.RPC("ToggleBombBounceSynced", RpcTarget.All, on);
    }

    [PunRPC]
    private void ToggleBombBounceSynced(bool on)
    {
        _nextBombShouldBounce = on;
    }

    public void BounceBomb(BombPackage bomb)
    {
        if (bomb == null)
        {
            return;
        }

        // The bomb, ship and target point travel as view IDs and vectors because component
        // references cannot be sent over the network; -1 marks no ship.
        int bombID = bomb.photonView.ViewID;
        int targetShipID = -1;
        Vector3 targetPosWorldSpace = Vector3.zero;
        Vector3 targetPosRelativeToShip = Vector3.zero;
        BombLauncher launcher = bomb.bombLauncherThatSpawnedPackage;

        if (launcher != null && launcher.ship != null)
        {
            targetShipID = launcher.ship.photonView.ViewID;

            if (launcher.ship.interiorFloorPointsParent && launcher.ship.interiorFloorPointsParent.childCount > 0)
            {
                // The integer Random.Range excludes its upper bound, so with 4 floor points the
                // index is 0 to 3. Without floor points both targets stay Vector3.zero.
                int index = Random.Range(0, launcher.ship.interiorFloorPointsParent.childCount);
                targetPosRelativeToShip = launcher.ship.interiorFloorPointsParent.GetChild(index).localPosition;
                targetPosWorldSpace = launcher.ship.interiorFloorPointsParent.GetChild(index).position;
            }

            photonView.RPC("BounceBombSynced", RpcTarget.All, bombID, targetShipID, targetPosRelativeToShip, targetPosWorldSpace);
        }
    }

    [PunRPC]
    private void BounceBombSynced(int bombID, int targetShipID, Vector3 targetPosRelativeToShip, Vector3 targetPosWorldSpace)
    {
        ToggleBombBounce(false);

        GameController.I.variables.hud.modsPanel.ModTriggered(GameController.I.modC.bombMod);

        PhotonView photonView = PhotonView.Find(bombID);
        if (photonView == null)
        {
            return;
        }

        Missile projectile = photonView.GetComponent<Missile>();
        BombPackage package = photonView.GetComponent<BombPackage>();
        Ship targetShip = null;
        if (targetShipID >= 0)
        {
            targetShip = PhotonView.Find(targetShipID).GetComponent<Ship>();
        }

        if (targetShip == null)
        {
            return;
        }

        // Clearing hasReachedCamera, targetReached and targetHit resets the missile's flight state
        // so it travels again toward the new ship, and the package is moved under that ship's
        // packagesParent.
        projectile.hasReachedCamera = false;
        projectile.targetShip = targetShip;
        projectile.targetPosRelativeToShip = targetPosRelativeToShip;
        projectile.targetPosWorldSpace = targetPosWorldSpace;
        package.ship = targetShip;
        package.transform.parent = targetShip.packagesParent;
        projectile.targetReached = false;
        projectile.targetHit = false;

        AudioController.I.PlayOneShot(bounceSound, projectile.transform, Ship.Type.playerShip);
    }
}
