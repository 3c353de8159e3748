/*
 * Flies a package to a landing point when flyToDestination is set, picking a random child of the
 * upgrade landing point parent if no target was assigned. While flying, the physics collider is
 * off and the package turns toward the target at a turn speed that ramps up. Within
 * turnSnapDistance it snaps to face the target, and it moves forward without overshooting. Arrival
 * or being carried calls ReachDestination, where only the master client broadcasts
 * ReachDestinationSynced; that fires arrivedEvent and re-enables the collider and pickup on every
 * client.
 */
using System;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class PackageFlyToDestination : MonoBehaviourPun
{
    public bool flyToDestination;
    [Header("Upgrade Movement To Target")]
    [SerializeField] private float speed = 50;
    [SerializeField] private float turnSpeed = 10;

    [SerializeField] private float turnSpeedRamp = 4;
    //how close package has to get before it starts snapping to look at future parent's rotation
    [SerializeField] private float turnSnapDistance = 10;
    [Header("Debug")]
    [ReadOnly] public Transform targetDestination;

    [ReadOnly] public bool destinationReached;

    [HideInInspector] public UnityEvent arrivedEvent;

    private Package package;
    private float currentTurnSpeed;

    private void OnEnable()
    {
        destinationReached = false;
        if (!package)
        {
            package = GetComponent<Package>();
        }
    }

    private void Start()
    {
        if (!flyToDestination) return;
        if (!targetDestination)
        {
            Transform upgradeLandingPointParent = GameController.I.variables.upgradeLandingPointParent;
            // Random.Range with ints excludes the upper bound, so any child index from 0 to
            // childCount-1 can be chosen.
            int randomDestinationIndex = UnityEngine.Random.Range(0, upgradeLandingPointParent.childCount);
            targetDestination = upgradeLandingPointParent.GetChild(randomDestinationIndex);
        }
    }

    private void Update()
    {
        if (!flyToDestination) return;
        if (!destinationReached && targetDestination)
        {
            MoveToDestination();
            package.colliderForPhysics.enabled = false;
            //if distance is less than 0.1, reach destination for those that clients that predict incorrectly and whose packages wont move to destination
            if (Vector3.Distance(targetDestination.position, transform.position) < 0.1f)
            {
                ReachDestination();
            }
        }

        if (package.floorCheck.state == FloorCheck.State.beingCarried)
        {
            ReachDestination();
        }
    }

    private void MoveToDestination()
    {
        Quaternion targetRot = Quaternion.LookRotation(targetDestination.position - transform.position);
        if (currentTurnSpeed < turnSpeed)
        {
            // Ramp example: with turnSpeedRamp 4, the turn speed climbs from 0 to the default 10
            // in about 2.5 seconds.
            currentTurnSpeed += Time.deltaTime * turnSpeedRamp;
        }
        float distanceFromTarget = Vector3.Distance(targetDestination.position, transform.position);
        if (distanceFromTarget > turnSnapDistance)
        {
            transform.rotation =
                Quaternion.Slerp(transform.rotation, 
                    targetRot, 
                    Time.deltaTime * currentTurnSpeed);    
        }
        else
        {
            transform.LookAt(targetDestination.position, Vector3.up);
        }

        // Clamping the step to the remaining distance keeps the package from passing the target in
        // a single frame.
        transform.position += 
            Vector3.ClampMagnitude(transform.forward * Time.deltaTime * speed, distanceFromTarget);
    }

    private void ReachDestination()
    {
        // Once the destination is reached, repeated calls from the carried check do nothing.
        if (destinationReached) return;
        if (PhotonNetwork.LocalPlayer == PhotonNetwork.MasterClient)
        {
            photonView.RPC("ReachDestinationSynced", RpcTarget.All);
        }
    }

    [PunRPC]
    private void ReachDestinationSynced()
    {
        arrivedEvent.Invoke();
        destinationReached = true;
        package.colliderForPhysics.enabled = true;
        package.canBePickedUp = true;
        targetDestination = null;
    }
}
