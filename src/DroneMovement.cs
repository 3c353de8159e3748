/*
 * Flies a drone around its target ship after launch. Until Projectile reports the target reached,
 * this does nothing but watch for the ship vanishing. On arrival it activates the DroneGun, starts
 * the random direction flips and the auto-fire, and then each physics tick steers toward a point
 * set back from where a ray from the barrel hits the ship, nudged one unit sideways so the drone
 * orbits, and held level in the ship's plane. If the ship disappears at any stage, the drone
 * breaks through its DroneGun, whose explosion ends by calling ResetDrone.
 */
using System.Collections;
using UnityEngine;

public class DroneMovement : MonoBehaviour
{
    public enum Type
    {
        attackDrone,
        fireDrone,
        repairDrone
    }

    public Type droneType;

    [Header("Movement")]
    [Tooltip("How fast does the drone move around the ship")]
    [SerializeField]
    private float moveSpeed = 5f;
    [Tooltip("How far away from the ship's exterior should the drone aim to be at")]
    public float distanceToShipExterior = 5f;
    [Tooltip("How long between drone switching direction")]
    [SerializeField]
    private float switchDirectionDuration = 8f;
    [Tooltip("How much randomisation should be added/subtracted from switchDirectionDuration")]
    [SerializeField]
    private float switchDirectionVariance = 5f;

    [Header("Debug")]
    [Tooltip("Whether the drone has reached its target ship and therefore should take over movement control from Projectile class")]
    [ReadOnly]
    [SerializeField]
    private bool reachedTargetShip;
    [SerializeField]
    [ReadOnly]
    private Vector3 targetPosition = Vector3.zero;
    [ReadOnly]
    public Ship targetShip;
    [Tooltip("Whether the drone is circling the target ship anti-clockwise or clockwise")]
    [SerializeField]
    [ReadOnly]
    private bool movingRight = true;
    [Tooltip("Debug control for testing on a player's ship so can drone prefab will work without having to be fired from a launcher")]
    [SerializeField]
    private bool testOnPlayerShip;

    private DroneGun droneGun;
    private CameraController cam;
    private Projectile projectile;

    private void OnEnable()
    {
        if (!droneGun)
        {
            droneGun = GetComponent<DroneGun>();
        }
        if (!projectile)
        {
            projectile = GetComponent<Projectile>();
        }
        if (!cam)
        {
            cam = Camera.main.GetComponent<CameraController>();
        }
        // The starting orbit direction is a coin flip, chosen again each time the drone is
        // enabled.
        movingRight = Random.value > .5f;
        // Added without a Contains check on every enable and removed in OnDisable.
        cam.targets.Add(this.transform);
        if (testOnPlayerShip)
        {
            projectile.enabled = false;
            targetShip = GameController.I.variables.playerShip;
            reachedTargetShip = true;
        }
    }


    private void FixedUpdate()
    {
        if (!reachedTargetShip)
        {
            if (projectile.targetReached)
            {
                reachedTargetShip = true;
                droneGun.gameObject.SetActive(true);
                // Direction flipping and auto-fire both start only once, at the moment of arrival.
                StartCoroutine(SwitchDirection());
                droneGun.StartAutoFiring();
            }
            else if (!targetShip)
            {
                // Target disappeared, usually because it exploded out of existence, drone should also be shown exploding in particles
                droneGun.BreakInteractable();
            }
        }
        else if (!targetShip)
        {
            // Target disappeared while circling, drone breaks the same way as before arrival
            droneGun.BreakInteractable();
        }
        else
        {
            Move();
        }
    }

    private void Move()
    {
        targetPosition = CalculateTargetPos();
        Vector3 directionToMove = targetPosition - transform.position;
        // Moves moveSpeed units per second toward the target point; in FixedUpdate, Time.deltaTime
        // is the fixed step.
        transform.position += directionToMove.normalized * moveSpeed * Time.deltaTime;
        transform.LookAt(targetShip.transform.position, Vector3.up);
    }

    private Vector3 CalculateTargetPos()
    {
        RaycastHit hit;
        // Get target direction from this position to target ship
        Vector3 towardTargetShip = targetShip.transform.position - transform.position;
        // Get cross product = vector perpendicular to direction to ship
        Vector3 crossProduct = Vector3.Cross(towardTargetShip, Vector3.up);
        // Cast ray at target ship and find point where it intersects with target ship (relative to drone's position) + a fixed distance
        if (!Physics.Raycast(droneGun.barrels[0].position, towardTargetShip, out hit, Mathf.Infinity, droneGun.hitLayerMask, QueryTriggerInteraction.Collide))
        {
            Debug.LogWarning("Drone couldn't find ship exterior, ship may have been destroyed");
        }
        Vector3 hitPoint = hit.point;
        Vector3 targetPos = Vector3.zero;
        if (movingRight)
        {
            // Example: a hit at (0,0,10), the direction (0,0,1) and distance 5 give (0,0,5);
            // adding the cross vector (-1,0,0) gives (-1,0,5).
            targetPos = hitPoint - towardTargetShip.normalized * distanceToShipExterior + crossProduct.normalized;
        }
        else
        {
            targetPos = hitPoint - towardTargetShip.normalized * distanceToShipExterior - crossProduct.normalized;
        }
        // Make sure drone keeps a similar y height less some variation from waves rocking
        Vector3 localTargetPos = targetShip.transform.InverseTransformPoint(targetPos);
        // Setting local y to 0 puts the target on the ship's own horizontal plane, so the drone's
        // height follows the ship as it rocks.
        localTargetPos.y = 0;
        targetPos = targetShip.transform.TransformPoint(localTargetPos);
        return targetPos;

    }

    private IEnumerator SwitchDirection()
    {
        float randomNum = Random.Range(-switchDirectionVariance, switchDirectionVariance);
        yield return new WaitForSeconds(switchDirectionDuration + randomNum);
        movingRight = !movingRight;
        // Each flip schedules the next one with a new random interval, so it runs until stopped.
        StartCoroutine(SwitchDirection());
        yield return null;
    }

    public void ResetDrone()
    {
        // Clearing these makes the next launch wait for Projectile again; the orbit direction is
        // picked again in OnEnable.
        reachedTargetShip = false;
        targetShip = null;
        targetPosition = Vector3.zero;
    }

    private void OnDisable()
    {
        StopCoroutine(SwitchDirection());
        cam.targets.Remove(this.transform);
    }
}
