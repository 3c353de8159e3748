/*
 * Runs one of the mothership's child ships, or the exhaust-port ship, through its encounter. On
 * enable it registers in the BossMothership's childShips slot. It waits until the background has
 * scrolled for the mission duration, or for a custom duration, then teleports to a start position
 * and slides along local Z to its fighting position, driving the scroller's speed and slowing near
 * the end. On arrival it stops scrolling, becomes targetable by bots, and starts its bots and any
 * roulette cannon. When it starts dying it advances the mothership's child index and, after a
 * delay, drifts away with accelerating scrolling until the master client destroys it.
 */
using System.Collections;
using Photon.Pun;
using Random = UnityEngine.Random;
using UnityEngine;
using UnityEngine.Events;

public class MothershipChildShip : MonoBehaviourPun
{
    /// <summary>
    /// Slot in mothership.childShips and, for non-exhaust ships, in healthSliders. It is also
    /// compared with currentChildShipIndex to decide whose turn it is.
    /// </summary>
    [SerializeField] private int shipIndex;
    [SerializeField] private bool isExhaustShip;

    [Header("Wait Durations")]
    [SerializeField] private bool useCustomScrollingDuration;
    [Tooltip("How long this ship will wait off screen before scrolling in with the mothership background (will be longer for exhaust port because it has to attach to last trench piece). Defaults to mothership mission duration")]
    [SerializeField] private float customScrollingDurationBeforeEntry;

    [Header("Other")]
    [SerializeField] private RouletteCannon rouletteCannon;
    [SerializeField] private BossCinematic bossCinematicController;

    [Header("Debug")]
    [ReadOnly][SerializeField] private bool movingIntoPosition;
    [ReadOnly][SerializeField] private bool reachedDestination;
    [ReadOnly][SerializeField] private bool flyingAway;
    /// <summary>
    /// Filled lazily by the ship property.
    /// </summary>
    private Ship _ship;
    private BossMothership mothership;
    [Tooltip("The local position the ship moves to when it is about to move towards the player")]
    [SerializeField] private Vector3 startMovingLocalPosition = Vector3.zero;
    [Tooltip("The local position the ship occupies while fighting the player")]
    [SerializeField] private Vector3 targetLocalPosition = Vector3.zero;
    /// <summary>
    /// Within this Z distance of the target, speed is scaled down in proportion to the remaining
    /// distance.
    /// </summary>
    [SerializeField] private float decelerationDistance = 30f;
    [SerializeField] private bool moveIntoPositionImmediately = true;
    [SerializeField] private float deathWaitDuration = 4f;
    /// <summary>
    /// Local Z below which the master destroys a ship that is flying away.
    /// </summary>
    [SerializeField] private float destroyZPosition = -200f;
    [SerializeField] private bool restartSurvivalAsteroidsOnDeath = true;
    
    public Ship ship
    {
        get
        {
            if (_ship == null)
            {
                _ship = GetComponent<Ship>();
            }

            return _ship;
        }
    }

    private void OnEnable()
    {
        mothership = FindObjectOfType<BossMothership>();
        mothership.childShips[shipIndex] = this;

        // The exhaust ship does not take a slot health slider.
        if (!isExhaustShip)
        {
            ShipHealth healthSystem = GetComponent<ShipHealth>();
            healthSystem.customHealthSlider = mothership.healthSliders[shipIndex];
            healthSystem.healthSlider = mothership.healthSliders[shipIndex];
            healthSystem.healthSlider.ResetSliders(healthSystem);
        }

        // Bots cannot target the ship until it reaches its fighting position.
        ship.targetableByBots = false;
        ship.health.shipStartDeath.AddListener(ShipStartDeath);
        ship.health.shipCompleteDeath.AddListener(ShipCompleteDeath);
    }

    private void Update()
    {
        float customDuration = customScrollingDurationBeforeEntry;
        // The mission duration wins unless the custom flag is set. With no current mission, or a
        // zero duration, the custom value is used even when the flag is off. For example, a 120
        // second mission means entry after the scroller has run 120 seconds since its last toggle.
        if (!useCustomScrollingDuration && GameController.I.missionC.currentMission != null && GameController.I.missionC.currentMission.duration > 0f)
        {
            customDuration = GameController.I.missionC.currentMission.duration;
        }
        
        if (mothership && mothership.backgroundScroller.currentScrollingDuration >= customDuration && !movingIntoPosition && !reachedDestination)
        {
            // The exhaust ship enters whatever currentChildShipIndex is.
            if (mothership.currentChildShipIndex == shipIndex || isExhaustShip)
            {
                TeleportToStartingPosition();
            
                // Stops survival asteroids and debris, clears the HUD mode and shows the boss
                // health panel.
                if (!isExhaustShip) ToggleMothershipAsteroids(false);
                if (moveIntoPositionImmediately) ToggleMovingIntoPosition(true);
                
                // When a cinematic is assigned, it is shown and scrolling stops at once without
                // deceleration.
                if (bossCinematicController != null)
                {
                    bossCinematicController.gameObject.SetActive(true);
                    mothership.backgroundScroller.ToggleScrolling(false, false);
                }
            }
        }

        if (movingIntoPosition)
        {
            // Move into position
            Vector3 newPos = transform.localPosition;
            
            // Calculate deceleration
            float currentDistance = Mathf.Abs(transform.localPosition.z - targetLocalPosition.z);
            // For example, with a default speed of 20 and a deceleration distance of 30: at 15
            // units left the speed is 20 × 0.5 = 10. At 6 units left it would be 4, but the clamp
            // holds it at 10, so the approach never drops below 10 units per second.
            float movementSpeed = mothership.backgroundScroller.defaultMoveSpeed;
            if (currentDistance <= decelerationDistance)
            {
                // slow down
                movementSpeed = Mathf.Clamp(movementSpeed * (currentDistance / decelerationDistance), 10f, float.PositiveInfinity);
            }
            
            // The background is given the same speed, so the ship and the trench move in step.
            mothership.backgroundScroller.temporaryMoveSpeed = movementSpeed;
            // The lower clamp stops the ship from passing the target Z.
            newPos.z = Mathf.Clamp(newPos.z - movementSpeed * Time.deltaTime, targetLocalPosition.z, float.PositiveInfinity);

            transform.localPosition = newPos;
            if (transform.localPosition.z <= targetLocalPosition.z) // reached destination
            {
                reachedDestination = true;
                // For the exhaust ship, switching movement off also marks the mission complete.
                ToggleMovingIntoPosition(false);
                mothership.backgroundScroller.ToggleScrolling(false, false);
                ship.targetableByBots = true;
             
                // Each bot ticks once straight away, then pathfinding is switched on.
                ShipBotController botC = GetComponent<ShipBotController>();
                if (botC.bots != null && botC.bots.Count > 0)
                {
                    for (int i = 0; i < botC.bots.Count; i++)
                    {
                        botC.bots[i].tickEnabled = true;
                        botC.bots[i].Tick();
                        botC.bots[i].TogglePathfinding(true);
                    }
                }

                if (rouletteCannon != null)
                {
                    rouletteCannon.StartRouletteCannon();
                }
            }
        }
        else if (flyingAway)
        {
            Vector3 newPos = transform.localPosition;

            // Uses the scroller's current speed, which FlyAway reset to zero with acceleration, so
            // the ship drifts off as the trench speeds up.
            float movementSpeed = mothership.backgroundScroller.temporaryMoveSpeed;
            newPos.z -= movementSpeed * Time.deltaTime;
            transform.localPosition = newPos;

            // Only the master client destroys the networked object. The return skips the rest of
            // the frame once it is destroyed.
            if (PhotonNetwork.IsMasterClient)
            {
                if (transform.localPosition.z <= destroyZPosition)
                {
                    // destroy
                    PhotonNetwork.Destroy(gameObject);
                    return;
                }
            }
        }
    }

    public void TeleportToStartingPosition()
    {
        // Turns off piece recycling so the trench stops wrapping. It then places the ship relative
        // to the piece with the highest world Z, using startMovingLocalPosition as a world-space
        // offset.
        if (isExhaustShip)
        {
            // Move the ship to the back of the mothership trench so it is roughly there right before it attaches via the inevitability cinematic
            mothership.backgroundScroller.movePiecesAtThreshhold = false;
            
            // Get the backgroundpiece with the highest position
            Transform topBackgroundPiece = mothership.backgroundScroller.backgroundPieces[0];
            for (int i = 0; i < mothership.backgroundScroller.backgroundPieces.Length; i++)
            {
                if (mothership.backgroundScroller.backgroundPieces[i].position.z > topBackgroundPiece.position.z)
                {
                    topBackgroundPiece = mothership.backgroundScroller.backgroundPieces[i];
                }
            }
            
            transform.position = topBackgroundPiece.transform.position + startMovingLocalPosition;
            return;
        }
        
        // if this ship is the current active ship, move it
        transform.localPosition = startMovingLocalPosition;
    }

    /// <summary>
    /// Stopping movement while it is the exhaust ship sets missionComplete. That happens on arrival
    /// at the target position.
    /// </summary>
    public void ToggleMovingIntoPosition(bool on)
    {
        movingIntoPosition = on;
        if (!on)
        {
            if (isExhaustShip)
            {
                // mission is complete
                GameController.I.missionC.missionComplete = true;
            }
        }
    }

    public void ToggleMothershipAsteroids(bool on)
    {
        DebrisController debrisC = mothership.survivalSpawner.GetComponentInChildren<DebrisController>();
        
        // True returns to survival play (spawning, debris, survival HUD) and hides the boss health
        // panel. False does the reverse.
        if (on)
        {
            mothership.survivalSpawner.StartSpawningCoroutine();
            debrisC.StartDebrisCoroutine();
            mothership.bossCanvas.ToggleHealthPanel(false);
            GameController.I.variables.hud.ChangeHUDMode(HUDController.HUDMode.survival);
        }
        else
        {
            mothership.survivalSpawner.EndSpawning();
            debrisC.StopDebris();
            GameController.I.variables.hud.ChangeHUDMode(HUDController.HUDMode.none);
            mothership.bossCanvas.ToggleHealthPanel(true);
        }
    }

    private void ShipStartDeath()
    {
        if (rouletteCannon != null)
        {
            rouletteCannon.ToggleRouletteCannon(false);
        }
        
        // The exhaust ship only stops its roulette cannon; it neither advances the index nor flies
        // away.
        if (isExhaustShip)
        {
            return;
        }

        if (shipIndex < mothership.childShips.Length - 1)
        {
            // Advancing the index lets the child ship with the next index begin its entry once the
            // scroller has run long enough again.
            mothership.currentChildShipIndex += 1;
            StartCoroutine(FlyAway());
        }
        else
        {
            mothership.currentChildShipIndex += 1;
            StartCoroutine(FlyAway());
        }
    }
    
    private IEnumerator FlyAway()
    {
        // A zero or negative delay starts the fly-away at once.
        if (deathWaitDuration > 0f)
        {
            yield return new WaitForSeconds(deathWaitDuration);
        }

        flyingAway = true;
        // Restarting scrolling also sets currentScrollingDuration back to zero, so the next ship
        // waits a full duration again.
        mothership.backgroundScroller.ToggleScrolling(true, true);
        yield return null;
    }

    private void ShipCompleteDeath()
    {
        if (restartSurvivalAsteroidsOnDeath)
        {
            // Asteroids resume only after the death finishes, not when it begins.
            ToggleMothershipAsteroids(true);
        }
    }

    private void OnDisable()
    {
        ship.health.shipStartDeath.RemoveListener(ShipStartDeath);
        ship.health.shipCompleteDeath.RemoveListener(ShipCompleteDeath);
    }
}
