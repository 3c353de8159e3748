/*
 * Shows a marker where a launched drone would start circling the ship the player's drone launcher
 * is aimed at, and picks which drone that will be. Each physics tick with a target and a launcher
 * able to fire: a newly seen ship first gets a circle (center and radius in the ship's local x/z
 * plane), and on later ticks the marker sits on that circle on the side facing the player. Without
 * a target, or when the launcher cannot fire, the remembered ship is cleared and the marker is
 * hidden. The marker is added to the camera's targets while shown and removed when hidden.
 */
using UnityEngine;

public class DroneAimingIndicator : AimingIndicator
{
    [Header("Drone Aiming")]
    public MeshRenderer droneAimIndicator;

    [Header("Drone Aim Debug")]
    [SerializeField]
    private Ship previousTargetShip;
    [SerializeField]
    private Vector3 targetShipCenter = Vector3.zero;
    [SerializeField]
    private float targetShipRadius;

    private CameraController camController;
    private DroneLauncher droneLauncher;

    public override void OnEnable()
    {
        base.OnEnable();
        if (!camController)
        {
            // Both lookups are cached on the first enable; Camera.main must carry a
            // CameraController.
            camController = Camera.main.GetComponent<CameraController>();
        }
        if (!droneLauncher)
        {
            // gun comes from the base class; the indicator only works when that gun also has a
            // DroneLauncher.
            droneLauncher = gun.GetComponent<DroneLauncher>();
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (currentTargetShip && gun.CheckIfCanFireOrCharge())
        {
            // Create a circle around the ship and select next drone to launch
            if (currentTargetShip != previousTargetShip)
            {
                // On the tick a new ship is seen, only the circle is built; the marker is first
                // placed and shown on the following tick, once previousTargetShip matches.
                CreateCircleAroundShip();
            }
            else
            {
                PositionDroneAimIndicator();
                if (!droneAimIndicator.gameObject.activeInHierarchy)
                {
                    ToggleDroneAimIndicator(true);
                }
            }
        }
        else
        {
            previousTargetShip = null;
            if (droneAimIndicator.gameObject.activeInHierarchy)
            {
                ToggleDroneAimIndicator(false);
            }
        }
    }

    public override void ToggleIndicator(bool on, PlayerController player)
    {
        base.ToggleIndicator(on, player);
        if (!on)
        {
            // Turning the whole indicator off also hides the drone marker and drops it from the
            // camera targets.
            ToggleDroneAimIndicator(false);
        }
    }

    private void CreateCircleAroundShip()
    {
        // Enclose the ship in a box w/ maxandMin point for x and z, find center, get the longest side for the 'radius'
        Vector3 maxPoint = new Vector3(float.NegativeInfinity, 0, float.NegativeInfinity);
        Vector3 minPoint = new Vector3(float.PositiveInfinity, 0, float.PositiveInfinity);
        for (int i = 0; i < currentTargetShip.interactables.Count; i++)
        {
            // localPosition is relative to each interactable's parent, and the result is later
            // used as the ship's local space through InverseTransformPoint and TransformPoint.
            float interactableX = currentTargetShip.interactables[i].transform.localPosition.x;
            float interactableZ = currentTargetShip.interactables[i].transform.localPosition.z;
            if (interactableX > maxPoint.x)
            {
                maxPoint.x = interactableX;
            }
            if (interactableX < minPoint.x)
            {
                minPoint.x = interactableX;
            }
            if (interactableZ > maxPoint.z)
            {
                maxPoint.z = interactableZ;
            }
            if (interactableZ < minPoint.z)
            {
                minPoint.z = interactableZ;
            }

        }
        Vector3 scale = maxPoint - minPoint;
        // Example: x from -2 to 4 and z from -6 to 2 give scale (6,0,8) and center (1,0,-2);
        // scale.magnitude is 10, so with distanceToShipExterior 5 the radius is 10/2 + 5 = 10.
        targetShipCenter = maxPoint - scale / 2;
        // DroneLauncher does not advance its index on its own, so the drone chosen here is the one
        // the launcher fires next.
        droneLauncher.currentProjectileIndex = droneLauncher.GetNextInactiveDrone();
        DroneMovement drone = droneLauncher.projectiles[droneLauncher.currentProjectileIndex].GetComponent<DroneMovement>();
        targetShipRadius = scale.magnitude / 2f + drone.distanceToShipExterior;
        previousTargetShip = currentTargetShip;
        drone.targetShip = currentTargetShip;

    }

    private void PositionDroneAimIndicator()
    {
        // Get player's transform position in target ship's localspace
        Vector3 playerPosApp = currentTargetShip.transform.InverseTransformPoint(transform.position);
        // Flattening y keeps the marker on the ship's horizontal plane, whatever the player's
        // height.
        playerPosApp.y = 0f;
        Vector3 posToCenter = playerPosApp - targetShipCenter;
        // Moves from the center toward the player by exactly the radius. Example: center (1,0,-2)
        // and player (4,0,2) give (3,0,4), which normalizes to (0.6,0,0.8); times 10 plus the
        // center gives (7,0,6).
        Vector3 newPos = targetShipCenter + posToCenter.normalized * targetShipRadius;
        droneAimIndicator.transform.position = currentTargetShip.transform.TransformPoint(newPos);
        // The marker takes the color of the player using the gun, indexed by playerId.
        droneAimIndicator.sharedMaterial = playerInteractableTargetColors[playerUsingGun.playerId];
    }

    private void ToggleDroneAimIndicator(bool on)
    {
        if (on)
        {
            droneAimIndicator.gameObject.SetActive(true);
            // The Contains check keeps the marker from being added to the camera targets more than
            // once.
            if (!camController.targets.Contains(droneAimIndicator.transform))
            {
                camController.targets.Add(droneAimIndicator.transform);
            }
        }
        else
        {
            // Removal happens only while the marker is active, so repeated off calls leave the
            // camera targets alone.
            if (droneAimIndicator.gameObject.activeInHierarchy)
            {
                camController.targets.Remove(droneAimIndicator.transform);
                droneAimIndicator.gameObject.SetActive(false);
            }
        }

    }
}
