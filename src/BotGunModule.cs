using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Bot))]
public class BotGunModule : MonoBehaviourPun
{
    [Header("Gun Aiming Prioritization")]
    [Tooltip("Whether the bot uses the list of target priorities, or just fires randomly at the player ship")]
    [SerializeField]
    private bool targetRandomInteractables = true;

    [Tooltip("Whether the bot prioritizes drones that are attacking it before selecting interactables on the player ship")]
    [SerializeField]
    private bool prioritizeDrones = true;

    [Tooltip("If bot is prioritizing its targets, should it rule out interactables that are already broken")]
    [SerializeField]
    private bool deprioritizeBrokenInteractables = true;

    [Tooltip("If bot is prioritizing its targets, should it rule out interactables that are covered by a shield")]
    [SerializeField]
    private bool deprioritizeShieldedInteractables = true;

    [Tooltip("If bot is prioritizing its targets, should it rule out interactables that are armored enough to rule out gun's damage")]
    [SerializeField]
    private bool deprioritizeArmoredInteractables = true;

    [Tooltip("How much randomness is added to the bot's prioritisation (0 = always targets most important, 1 = completely random)")]
    [SerializeField, Range(0, 1)]
    private float prioritizationVariability;

    [Header("Drone Aiming")]
    [Tooltip("How far away from the target ship's center point should drones be aimed at")]
    [SerializeField]
    private float droneDistanceToCenter = 40f;

    [Header("Reloading")]
    [Tooltip("What % of ammo capacity should the gun fall under before bot considers it requiring reload")]
    [Range(0, 1)]
    [SerializeField]
    private float ammoReloadThreshhold = 0.5f;

    [Header("Debug")]
    [Tooltip("The ship the bot is currently aiming at")]
    [ReadOnly]
    public Ship targetShip;

    [Tooltip("Whether the bot can see other ships to aim at")]
    [ReadOnly]
    public bool canSeachForTargetShips = true;

    [Tooltip("Should the bot always shoot at a specific target? E.g. bot in tutorial battle")]
    [ReadOnly]
    public InteractableHealth alwaysShootAtInteractable;

    private Bot bot;

    private void OnEnable()
    {
        bot = GetComponent<Bot>();
    }

    /// <summary>
    /// Runs on every client, so aim rotation and charge progress look the same everywhere; firing
    /// itself is left to the master client in Tick.
    /// </summary>
    private void Update()
    {
        if (bot.characterState == Character.State.usingInteractable)
        {
            if (bot.interactableBeingUsed is Gun gun)
            {
                //Aim at sub-target immediately if it exists
                if (gun && gun.botAimTarget != null && gun.gameObjectToRotate != null)
                {
                    // The aim point takes the bot's own height, so the gun only turns around the
                    // vertical axis.
                    Quaternion lookRotation = Quaternion.LookRotation(new Vector3(gun.botAimTarget.transform.position.x, transform.position.y, gun.botAimTarget.transform.position.z) - gun.gameObjectToRotate.position);
                    gun.gameObjectToRotate.rotation = lookRotation;
                }

                //If charge-to-fire gun, charge it up until it's ready to fire and then let master client rpc fire
                if (gun && gun.chargeToFire && gun.CheckIfCanFireOrCharge())
                {
                    if (gun.chargeToFire.state == GunChargeToFire.State.idle)
                    {
                        gun.chargeToFire.ChangeChargeState(GunChargeToFire.State.charging);
                    }
                    else if (gun.chargeToFire.state == GunChargeToFire.State.charging)
                    {
                        if (gun.chargeToFire.currentChargePercent < 1)
                        {
                            // Charge rises by deltaTime / chargeDuration, e.g. a 2 s charge adds
                            // 0.5 per second and is ready after 2 s.
                            gun.chargeToFire.currentChargePercent += Time.deltaTime / gun.interactableUpgrade.chargeDuration;
                        }
                        else
                        {
                            gun.chargeToFire.ChangeChargeState(GunChargeToFire.State.readyToFire);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Master client only; decides whether to fire, pick a new aim, or leave the gun.
    /// </summary>
    public void Tick()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        if (bot.characterState == Character.State.usingInteractable)
        {
            Gun gun = bot.interactableBeingUsed as Gun;
            if (gun == null)
                return;

            //Ignore aiming if bot has a target set (repair/move functionality)
            if (gun.botAimTarget)
            {
                // A continuous-fire gun that is already firing counts as able to fire, even if the
                // ammo check fails.
                if (gun.CheckIfCanFireOrCharge() || (gun.continuousFire && gun.continuousFire.continuousFireCoroutine != null))
                {
                    if (!gun.chargeToFire)
                    {
                        //Fire as regular gun
                        gun.Fire();
                    }
                    else
                    {
                        //Wait for charge-to-fire ready state before firing
                        if (gun.chargeToFire.state == GunChargeToFire.State.readyToFire)
                        {
                            gun.Fire();
                        }
                    }
                }
                else
                {
                    //If a continuous fire (e.g. Laser), do not try to kick off the bot, it'll get kicked off when ammo runs out and gun deactivates
                    if (gun.continuousFire)
                    {
                        // Leaves the bot seated while a firing or continuous-fire coroutine is
                        // still running.
                        if (gun.firingCoroutine != null || gun.continuousFire.continuousFireCoroutine != null)
                            return;
                    }

                    KickOffGun();
                }
            }
            else
            {
                //If reload not required, see if we have anything to aim at
                if (gun.CheckIfCanFireOrCharge())
                {
                    if (HasSomethingToAimAt())
                    {
                        if (gun.type == Gun.GunType.drone)
                        {
                            AimDrone();
                        }
                        else if (gun.type == Gun.GunType.bomb)
                        {
                            AimBombLauncher();
                        }
                        else
                        {
                            AimGun();
                        }
                    }
                    else
                    {
                        //If nothing to aim at right now
                        KickOffGun();
                    }
                }
                else
                {
                    KickOffGun();
                }
            }
        }
    }


    //If a bot is deactivating a gun (could be because it's switching to a different one)
    private void KickOffGun()
    {
        if (bot.interactableBeingUsed && bot.interactableBeingUsed is Gun)
        {
            bot.interactableBeingUsed.Deactivate();
        }
    }

    /// <summary>
    /// Hostile drones come before ship interactables when prioritizeDrones is on; with nothing to
    /// shoot the bot leaves the gun.
    /// </summary>
    private void AimGun()
    {
        //Drones
        DroneGun hostileDrone = GetHostileDrone();
        if (hostileDrone != null && prioritizeDrones)
        {
            AimGunAtTarget(hostileDrone, true);
            return;
        }

        InteractableHealth targetInteractableHealth = GetTargetInteractable();

        //Interactable targets
        if (targetInteractableHealth != null)
        {
            AimGunAtTarget(targetInteractableHealth.interactable, true);
            return;
        }
        

        KickOffGun();
    }

    /// <summary>
    /// Returns the first match: an attack or fire drone targeting this bot's ship, or a repair
    /// drone serving the player ship.
    /// </summary>
    DroneGun GetHostileDrone()
    {
        DroneGun[] drones = GameController.I.variables.projectilesParent.GetComponentsInChildren<DroneGun>();

        if (drones.Length > 0)
        {
            //Find a valid hostile drone
            for (int i = 0; i < drones.Length; i++)
            {
                // A drone without interactable health is still loading and is skipped.
                if (drones[i].interactableHealth) //If not loading
                {
                    DroneMovement droneMovement = drones[i].droneMovement;

                    //Return the hostile drone
                    if (droneMovement)
                    {
                        //Return the drone if it has a connection to this bot's ship
                        if (droneMovement.droneType == DroneMovement.Type.attackDrone || droneMovement.droneType == DroneMovement.Type.fireDrone)
                        {
                            if (droneMovement.targetShip == bot.ship)
                            {
                                return drones[i];
                            }
                        }
                    }

                    //Return the repair drone with a default connection to player ship
                    if (droneMovement && droneMovement.droneType == DroneMovement.Type.repairDrone)
                    {
                        if (droneMovement.targetShip == GameController.I.variables.playerShip)
                        {
                            return drones[i];
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Also sets targetShip as a side effect. Order: forced target, then any delegation aim target,
    /// then filtered candidates.
    /// </summary>
    public InteractableHealth GetTargetInteractable()
    {
        //Get best target ship
        targetShip = GetTargetShip();

        if (targetShip)
        {
            if (alwaysShootAtInteractable != null)
            {
                return alwaysShootAtInteractable;
            }

            //Get interactables, and prioritize what should be aimed at
            InteractableHealth[] shipInteractables = targetShip.GetComponentsInChildren<InteractableHealth>();
            List<InteractableHealth> viableTargetInteractables = new List<InteractableHealth>();
            for (int i = 0; i < shipInteractables.Length; i++)
            {
                //Override for micro gun in first boss
                if (shipInteractables[i].isDelegationAimTarget)
                {
                    // A delegation aim target is returned at once, before any filter is applied.
                    return shipInteractables[i];
                }

                bool potentialTarget = true;

                if (deprioritizeBrokenInteractables)
                {
                    if (shipInteractables[i].interactable)
                    {
                        if (shipInteractables[i].interactable.state == Interactable.State.broken)
                        {
                            potentialTarget = false;
                        }
                    }
                }

                if (deprioritizeShieldedInteractables)
                {
                    if (CheckIfProtectedByShield(shipInteractables[i].transform.position))
                    {
                        potentialTarget = false;
                    }
                }

                if (deprioritizeArmoredInteractables)
                {
                    if (shipInteractables[i].interactable && CheckIfArmorWillBlockAllDamage(shipInteractables[i].interactable.interactableUpgrade))
                    {
                        //Ignore this interactable
                        potentialTarget = false;
                    }
                }

                if (!shipInteractables[i].canBeTargetedByBots)
                {
                    potentialTarget = false;
                }

                if (!shipInteractables[i].canTakeDamage)
                {
                    potentialTarget = false;
                }

                if (potentialTarget)
                {
                    viableTargetInteractables.Add(shipInteractables[i]);
                }
            }

            if (viableTargetInteractables.Count > 0)
            {
                //Simply return a random target
                if (targetRandomInteractables || prioritizationVariability >= 1)
                {
                    int randomInt = Random.Range(0, viableTargetInteractables.Count);
                    return viableTargetInteractables[randomInt];
                }

                //Shuffle before sorting so that we don't have to worry about several with the same value every time being in the same order
                for (int i = 0; i < viableTargetInteractables.Count; i++)
                {
                    InteractableHealth temp = viableTargetInteractables[i];
                    int randomIndex = Random.Range(i, viableTargetInteractables.Count);
                    viableTargetInteractables[i] = viableTargetInteractables[randomIndex];
                    viableTargetInteractables[randomIndex] = temp;
                }

                //Prioritize interactable with highest priority
                viableTargetInteractables.Sort((item1, item2) => item2.botTargetingPriority.CompareTo(item1.botTargetingPriority));

                //Gravitate toward the highest priority interactable most of the time, using prioritizationVariability - a random position in the sorted list - to determine how often to veer towards a random target
                for (int i = 0; i < viableTargetInteractables.Count; i++)
                {
                    //If variability is 0, always return highest priority (0)
                    if (prioritizationVariability <= 0)
                    {
                        return viableTargetInteractables[0];
                    }
                    else
                    {
                        // Picks among the top share of the list, e.g. 10 targets at 0.3 gives
                        // indices 0 to 2. A small variability can round to 0, which makes
                        // Random.Range return 0, so the top target is taken.
                        int potentialMaxRange = Mathf.RoundToInt(viableTargetInteractables.Count * prioritizationVariability);
                        int targetIndex = Random.Range(0, potentialMaxRange);

                        return viableTargetInteractables[targetIndex];
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Checks the shield controllers on targetShip; a boss flipped for shields counts as covering
    /// every point.
    /// </summary>
    private bool CheckIfProtectedByShield(Vector3 position)
    {
        if (targetShip)
        {
            if (targetShip.shieldControllers.Count > 0)
            {
                for (int i = 0; i < targetShip.shieldControllers.Count; i++)
                {
                    if (targetShip.shieldControllers[i])
                    {
                        if (targetShip.shieldControllers[i].CheckIfWithinShield(position))
                        {
                            return true;
                        }
                    }
                }
            }

            BossFlip bossFlip = targetShip.GetComponent<BossFlip>();
            if (bossFlip && bossFlip.currentFlipState == BossFlip.FlipState.shielded)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check to see if the target interactable upgrade has enough armor to block all damage from the currently aimed gun
    /// </summary>
    private bool CheckIfArmorWillBlockAllDamage(InteractableUpgrade targetInteractableUpgrade)
    {
        // A target is ruled out when its armor is at least the damage of the gun in use, e.g.
        // armor 5 against damage 5.
        if (targetInteractableUpgrade && targetInteractableUpgrade.armor > 0 && bot.interactableBeingUsed)
        {
            if (bot.interactableBeingUsed is Gun gun && gun.interactableUpgrade && targetInteractableUpgrade.armor >= gun.interactableUpgrade.damage)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Enemy bots always target the player ship. Friendly bots choose at random among enemy ships
    /// bots may target, and get none in survival missions.
    /// </summary>
    Ship GetTargetShip()
    {
        if (canSeachForTargetShips)
        {
            if (bot.ship.shipType == Ship.Type.enemyShip)
            {
                return GameController.I.variables.playerShip;
            }
            else
            {
                //If this is a mission with no enemy ships, like survival, leave return null
                if (GameController.I.missionC.currentMission != null && GameController.I.missionC.currentMission.type == Mission.Type.survival)
                    return null;

                List<Ship> validTargetShips = new List<Ship>();
                if (GameController.I.variables.activeEnemyShips.Count > 0)
                {
                    for (int i = 0; i < GameController.I.variables.activeEnemyShips.Count; i++)
                    {
                        if (GameController.I.variables.activeEnemyShips[i] != null && GameController.I.variables.activeEnemyShips[i].targetableByBots)
                        {
                            validTargetShips.Add(GameController.I.variables.activeEnemyShips[i]);
                        }
                    }
                }

                if (validTargetShips.Count > 0)
                {
                    int targetShipInt = Random.Range(0, validTargetShips.Count);
                    return validTargetShips[targetShipInt];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Calls GetTargetShip twice, since GetTargetInteractable looks the ship up again at random, so
    /// the two checks can see different ships.
    /// </summary>
    public bool HasSomethingToAimAt()
    {
        if (GetTargetShip() && GetTargetInteractable())
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Only the owner sends this; a view ID of -1 means no target.
    /// </summary>
    private void AimGunAtTarget(Interactable interactableTarget, bool enableBeingTargetedIndicator)
    {
        if (!photonView.IsMine)
            return;

        int interactablePhotonViewID = -1;

        if (interactableTarget)
            interactablePhotonViewID = interactableTarget.photonView.ViewID;

        // The RPC goes to all clients so each one updates botAimTarget and the targeted indicator.
        photonView.RPC("AimGunAtTargetSynced", RpcTarget.All, interactablePhotonViewID, enableBeingTargetedIndicator);
    }

    [PunRPC]
    void AimGunAtTargetSynced(int interactableTargetID, bool enableBeingTargetedIndicator)
    {
        //Get interactable being used
        Gun gunBeingUsed = null;
        if (bot.interactableBeingUsed)
        {
            if (bot.interactableBeingUsed is Gun gun)
            {
                gunBeingUsed = gun;
            }
        }

        //If already targeting something, stop targeting it and release interactable health
        if (gunBeingUsed && gunBeingUsed.botAimTarget)
        {
            InteractableHealth currentInteractableHealth = gunBeingUsed.botAimTarget.GetComponentInChildren<InteractableHealth>();
            if (currentInteractableHealth)
            {
                currentInteractableHealth.ToggleBotTargetedIndicator(false, bot);
            }
        }

        //Search for interactable and its health, assign gun to aim towards it
        Interactable interactableTarget = null;

        if (interactableTargetID >= 0)
            interactableTarget = PhotonView.Find(interactableTargetID).GetComponent<Interactable>();
        
        if (gunBeingUsed && interactableTarget)
        {
            if (!targetShip)
            {
                targetShip = interactableTarget.ship;
            }

            gunBeingUsed.botAimTarget = interactableTarget.transform;

            if (enableBeingTargetedIndicator)
            {
                if (interactableTarget.interactableHealth)
                {
                    interactableTarget.interactableHealth.ToggleBotTargetedIndicator(true, bot);
                }
            }
        }
        else
        {
            Debug.LogError("Bot trying to aim gun without a target");
        }
    }

    void AimBombLauncher()
    {
        //Get the target ship, if needed
        targetShip = GetTargetShip();

        //If we have a valid target ship, see if any floors on that target ship aren't covered by shields
        if (targetShip)
        {
            // Chooses a random interior floor point that no shield covers; if there is none, the
            // bot leaves the gun.
            if (targetShip.interiorFloorPointsParent)
            {
                if (targetShip.interiorFloorPointsParent.childCount > 0)
                {
                    List<Transform> floorsNotProtectedByShield = new List<Transform>();

                    for (int i = 0; i < targetShip.interiorFloorPointsParent.childCount; i++)
                    {
                        if (!CheckIfProtectedByShield(targetShip.interiorFloorPointsParent.GetChild(i).position))
                        {
                            floorsNotProtectedByShield.Add(targetShip.interiorFloorPointsParent.GetChild(i));
                        }
                    }

                    if (floorsNotProtectedByShield.Count > 0)
                    {
                        BombLauncher bombLauncher = null;
                        if (bot.interactableBeingUsed)
                        {
                            if (bot.interactableBeingUsed is BombLauncher bombLauncherCast)
                            {
                                bombLauncher = bombLauncherCast;
                            }
                        }

                        bombLauncher.botAimTarget = floorsNotProtectedByShield[Random.Range(0, floorsNotProtectedByShield.Count)];
                        return;
                    }
                }
            }

            
        }
        
        KickOffGun();
    }

    void AimDrone()
    {
        DroneLauncher droneLauncher = null;
        if (bot.interactableBeingUsed)
        {
            if (bot.interactableBeingUsed is DroneLauncher droneLauncherCast)
            {
                droneLauncher = droneLauncherCast;
            }
        }

        // Only chooses when there is no aim yet, so a drone target stays until it is cleared.
        if (droneLauncher && droneLauncher.botAimTarget == null)
        {
            //Find inactive drone
            droneLauncher.currentProjectileIndex = droneLauncher.GetNextInactiveDrone();

            //Get this drone's components
            DroneMovement chosenDroneMovement = droneLauncher.projectiles[droneLauncher.currentProjectileIndex].GetComponent<DroneMovement>();
            DroneGun chosenDroneGun = chosenDroneMovement.GetComponent<DroneGun>();

            //Gun has 3 target options, the bot's own ship, the player's ship, or a target enemy ship for repair - two attack circumstances and a repair circumstance
            //If the choosen drone has a drone gun component, it is used to attack, so set the target to the player ship
            if (chosenDroneGun)
            {
                if (bot.ship.shipType == Ship.Type.enemyShip)
                {
                    targetShip = GameController.I.variables.playerShip;
                }
                else
                {
                    //Otherwise, it's a friendly ship's helper bot looking to attack an enemy ship
                    int activeEnemyShipInt = Random.Range(0, GameController.I.variables.activeEnemyShips.Count);

                    if (GameController.I.variables.activeEnemyShips.Count > 0)
                    {
                        targetShip = GameController.I.variables.activeEnemyShips[activeEnemyShipInt];
                    }
                }

            }
            //Otherwise, the chosen drone is a repair drone, if the target ship is null, set it to helper bot's ship (repair attack)
            else
            {
                targetShip = bot.ship;
            }

            //Reference the used target ship to other relevant target-related elements
            if (targetShip)
            {
                //Reference the ship to the drone's movement script
                chosenDroneMovement.targetShip = targetShip;

                //Reference the ship to the projectile script
                if (chosenDroneGun)
                {
                    if (!chosenDroneGun.projectileComponent)
                    {
                        chosenDroneGun.projectileComponent = chosenDroneGun.GetComponent<Projectile>();
                    }
                    chosenDroneGun.projectileComponent.targetShip = targetShip;
                }

                //Set the target to a random position around the center of the ship - we do this so that drones don't all hover on top of each other
                Vector2 randomPosition = Random.insideUnitCircle.normalized * droneDistanceToCenter;
                droneLauncher.botDroneAimPosition.transform.position = targetShip.transform.position + new Vector3(randomPosition.x, 0, randomPosition.y);

                droneLauncher.botAimTarget = droneLauncher.botDroneAimPosition;
            }
            else
            {
                KickOffGun();
            }
        }
    }

    /// <summary>
    /// Check whether only if the interactable gun requires reload
    /// </summary>
    public bool RequiresAmmo(Interactable target)
    {
        //If instantly reload gun (e.g. laser) or not active, ignore, otherwise check for manual reload
        if (target.state != Interactable.State.idle && target.state != Interactable.State.inUse)
        {
            return false;
        }

        if (target is Gun gun && gun.manualReload && gun.manualReload.currentBulletCount <= gun.interactableUpgrade.capacity * ammoReloadThreshhold)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reloads from a carried ammo package if there is one. Then the bot goes idle if the gun is in
    /// use, or if it is off and there is nothing to aim at; otherwise it takes the gun.
    /// </summary>
    public void ReloadOrActivate(BotTarget gunTarget)
    {
        if (gunTarget == null || gunTarget.interactable == null)
            return;

        if (!(gunTarget.interactable is Gun gun))
        {
            return;
        }

        if (bot.packageModule.IsCarrying(Package.Type.ammo))
        {
            //Reload
            if (gun.manualReload)
            {
                //Transfer carried ammo to the gun
                gun.manualReload.Reload(bot.packageBeingCarried, bot, true);
            }
        }

        //Decide what to do after everything has been reloaded
        if (gun.state == Interactable.State.inUse)
        {
            bot.ChangeCharacterState(Character.State.idle, false);
            return;
        }

        //If there's nothing to needing to aim at, don't move to shoot it
        if (gun.state == Interactable.State.idle && !HasSomethingToAimAt())
        {
            bot.ChangeCharacterState(Character.State.idle, false);
            return;
        }

        //Otherwise move over and shoot
        gun.ChangeInteractableState(bot, Interactable.State.inUse);
    }
}
