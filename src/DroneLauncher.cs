/*
 * Launches drones from a fixed pool held in projectiles, where an inactive entry is a drone ready
 * to go. Firing needs the base gun checks, a fully charged battery and at least one inactive
 * drone. A finished charge lights the ready indicator. Breaking the launcher explodes its active
 * drones (when destroyDronesOnDisable is set), stops charging and hides the indicator; a completed
 * repair restarts charging. The start of the ship's death breaks every drone, and the firing index
 * is set from outside through GetNextInactiveDrone.
 */
using UnityEngine;
using UnityEngine.Events;
public class DroneLauncher : Gun
{
    [Header("Drone Launcher")]
    [Tooltip("Should the gun destroy its drone projectiles (if any) when disabled?")]
    [SerializeField]
    bool destroyDronesOnDisable = true;
    [Tooltip("The transform used to set a drone's starting position for bots using a drone launcher")]
    public Transform botDroneAimPosition;
    [Tooltip("The gameobject that is enabled when the drone launcher is ready to fire")]
    [SerializeField]
    private GameObject readyIndicator;
    [HideInInspector]
    public InteractableBattery interactableBattery;

    public override void OnEnable()
    {
        base.OnEnable();
        interactableBattery = GetComponent<InteractableBattery>();
        if (interactableBattery)
        {
            interactableBattery.chargeCompleteEvent.AddListener(EnableReadyIndicator);
        }
        ship.health.shipStartDeath.AddListener(ShipDied);
    }

    public override bool CheckIfCanFireOrCharge()
    {
        bool canFire = base.CheckIfCanFireOrCharge();
        // Anything short of a full charge blocks firing; for example, 0.99 is not enough.
        if (interactableBattery.currentChargePercent < 1f)
        {
            canFire = false;
        }
        // Check if there are any inactive drones ready to be released
        if (canFire)
        {
            canFire = false;
            // With every drone already out, the launcher cannot fire even at full charge.
            foreach (GameObject fx in projectiles)
            {
                if (!fx.activeInHierarchy)
                {
                    canFire = true;
                    break;
                }
            }

        }
        return canFire;
    }

    public override void BreakInteractable()
    {
        base.BreakInteractable();
        // Explode or break drones that are still active?
        if (destroyDronesOnDisable)
        {
            foreach (GameObject fx in projectiles)
            {
                // Inactive drones are already back in the pool, so only active ones are exploded.
                if (fx.activeInHierarchy)
                {
                    fx.GetComponent<DroneGun>().BreakInteractable();
                }
            }
        }
        interactableBattery.ToggleCharging(false, true);
        readyIndicator.SetActive(false);
    }

    public override void CompleteRepair()
    {
        base.CompleteRepair();
        if (!interactableBattery)
        {
            interactableBattery = GetComponent<InteractableBattery>();
        }
        // The battery is looked up here as well, in case repair completes before OnEnable has
        // cached it.
        interactableBattery.ToggleCharging(true, false);
    }

    private void EnableReadyIndicator()
    {
        readyIndicator.SetActive(true);
    }

    // Don't want drones to cycle 
    public override void IncrementProjectileIndex()
    {

    }

    // Attack drones that are off are sent out
    public int GetNextInactiveDrone()
    {
        // Returns the lowest index of an inactive drone.
        for (int i = 0; i < projectiles.Length; i++)
        {
            if (!projectiles[i].activeInHierarchy)
            {
                return i;
            }
        }
        // Shouldn't be reached
        return 0;
    }

    // Called in this object's inherited onEnable function so that the listener isn't added multiple times
    private void ShipDied()
    {
        if (destroyDronesOnDisable)
        {
            foreach (GameObject fx in projectiles)
            {
                // Every drone is broken, active or not; DroneGun only starts an explosion on
                // drones that are active.
                fx.GetComponent<DroneGun>().BreakInteractable();
            }
        }
    }
}
