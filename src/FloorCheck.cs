/*
 * Tracks whether a networked character or package is on the ship floor or floating in space, using
 * downward raycasts against the ShipFloor layer each physics step. Only the owning client
 * raycasts, and it sends any new state by RPC to every client. Each client then attaches or
 * detaches the object, swaps the Rigidbody between ship and space drag values, and may start a
 * coroutine that drifts the object out along the nearest ship ejection point. With step climbing
 * on, six extra rays lift the object onto raised floor, and while in space its local height is
 * pinned to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class FloorCheck : MonoBehaviourPun
{
    public enum State { onFloor, beingCarried, inSpace }

    // Floor Check Properties
    [Header("Steps")]
    [SerializeField] private bool canGoUpSteps;
    /// <summary>
    /// This is also the height above the pivot where the six step rays start, so floor higher than
    /// this above the object is never found as a step.
    /// </summary>
    [SerializeField] private float maxStepHeight = 1.5f;
    [SerializeField] private float stepCheckRadius = 1f;
    /// <summary>
    /// Dead zone for step correction. It is compared against the absolute local height of the
    /// nearest floor hit in FixedUpdate.
    /// </summary>
    [SerializeField] private float minStepChange = 0.1f;
    [Header("Floor Checking")]
    [SerializeField] private float floorCheckerDistance = 8f;
    [Header("Debug")]
    [SerializeField] private bool showGizmos;
    [Header("RB Properties In Space")]
    [SerializeField] private float massInSpace = 0.2f;
    [SerializeField] private float dragInSpace = 0.2f;
    [SerializeField] private float angularDragInSpace = 0.2f;
    [SerializeField] private bool pushAwayFromShipOnDetach = true;

    // Components
    private Character character;
    private Package package;
    private Ship ship;
    private Rigidbody rb;

    // Settings and Coroutines
    [ReadOnly]
    public bool shouldCheckFloor = true;
    [ReadOnly]
    [SerializeField]
    private State _state;
    public State state
    {
        get
        {
            return _state;
        }
    }
    /// <summary>
    /// Handle of the running push, kept so a new detach can stop the old push before starting
    /// another; it is set back to null when a push finishes.
    /// </summary>
    public IEnumerator pushCoroutine;

    // Internal variable
    private float massOnShip = 1f;
    /// <summary>
    /// The on-ship values start from these defaults and are replaced in OnEnable by the Rigidbody's
    /// own settings when a Package is present, so that returning to the floor can restore them.
    /// </summary>
    private float dragOnShip = 10f;
    private float angularDragOnShip = 10f;
    private RaycastHit groundedHit;
    /// <summary>
    /// Reused buffers for the six step rays, indexed the same way as the probe points built in
    /// CheckSteps.
    /// </summary>
    private RaycastHit[] stepChecks = new RaycastHit[6];
    private bool[] stepHits = new bool[6];
    private PhotonTransformView photonTV;

    private void OnEnable()
    {
        // Enabling resets the state locally without an RPC, so the first grounding check decides
        // whether a change must be synced.
        _state = State.onFloor;

        if (!character)
        {
            character = GetComponent<Character>();
        }
        if (!package)
        {
            package = GetComponent<Package>();
        }
        if (!rb)
        {
            rb = GetComponent<Rigidbody>();
        }
        if (!photonTV)
        {
            photonTV = GetComponent<PhotonTransformView>();
        }

        if (rb && package)
        {
            massOnShip = rb.mass;
            dragOnShip = rb.drag;
            angularDragOnShip = rb.angularDrag;
        }
    }

    private void FixedUpdate()
    {
        if (shouldCheckFloor)
        {
            // CheckIfGrounded returns at once on non-owners, but the step climbing below still
            // runs on every client.
            CheckIfGrounded();
            if (canGoUpSteps)
            {
                // CheckSteps returns a world point, and converting it to local space makes its y
                // the floor height relative to the pivot. When no ray hits, the object's own
                // position comes back, which maps to local y 0 and causes no move.
                Vector3 floorPoint = transform.InverseTransformPoint(CheckSteps());
                // With the default 0.1, a floor point 0.05 below the pivot is ignored, while one
                // 0.3 above raises the local y by 0.3.
                if (Mathf.Abs(floorPoint.y) > minStepChange)
                {
                    Vector3 updatedLocalPos = transform.localPosition;
                    updatedLocalPos.y += floorPoint.y;
                    transform.localPosition = updatedLocalPos;
                }
            }
        }

        // if off the floor, force y to 0
        if (state == State.inSpace)
        {
            // Pinning local y keeps a floating object in the ship's plane. This runs on every
            // client regardless of shouldCheckFloor.
            Vector3 updatedLocalPos = transform.localPosition;
            updatedLocalPos.y = 0f;
            transform.localPosition = updatedLocalPos;
        }
    }

    // Called to change the state and RPC other connected clients to do corresponding changes.
    public void ChangeState(State toState)
    {
        if (photonView.IsMine)
        {
            // RpcTarget.All includes the sender, so the owner applies the change through the same
            // path as remote clients. The enum travels as a byte.
            photonView.RPC("ChangeStateSynced", RpcTarget.All, (byte)toState);
        }
    }

    // Does the state change for all players when RPCed by the mine player.
    [PunRPC]
    private void ChangeStateSynced(byte toStateByte)
    { 
        // The equality guard below drops repeated requests, so attach, detach and the Rigidbody
        // swap happen once per transition.
        State toState = (State)toStateByte;

        // Standard state checking. We don't care if object is already being carried...
        if (_state == toState) { return; }
        _state = toState;

        if (toState == State.onFloor)
        {
            if (character) 
            { 
                // A Character takes precedence, so an object with both components only has the
                // character attached.
                character.AttachToShip(); 
            } 
            else if (package) 
            {
                package.AttachToShip(); 
            }
            
            if (rb) 
            {
                rb.mass = massOnShip;
                rb.drag = dragOnShip;
                rb.angularDrag = angularDragOnShip;
            }
        }
        else if (toState == State.inSpace)
        {
            if (character)
            {
                character.DetachFromShip();
                // Characters in a spacesuit are detached without being pushed.
                if (!character.isWearingSpacesuit)
                {
                    if (pushAwayFromShipOnDetach) { PushAwayFromShip(); }
                }
            }
            // Only detach the package if it's not being carried by a character
            else if (package && !package.characterHoldingPackage) 
            {
                package.DetachFromShip();

                // Push object out of ship if the object is not being carried
                if (pushAwayFromShipOnDetach)
                {
                    PushAwayFromShip();
                }
            }

            // This check does not look at the holder, so space physics also apply to a package
            // that a character is carrying.
            if (rb && package)
            {
                rb.mass = massInSpace;
                rb.drag = dragInSpace;
                rb.angularDrag = angularDragInSpace;
            }

        }
    }

    // Check if off the floor
    public void CheckIfGrounded()
    {
        if(!photonView.IsMine){ return; }

        // The ray starts 3 units above the pivot and reaches floorCheckerDistance downward. With
        // the default 8, it finds ShipFloor colliders, triggers included, down to 5 units below
        // the pivot, and any hit counts as grounded.
        if (Physics.Raycast(transform.position + transform.up * 3f, -transform.up, out groundedHit, floorCheckerDistance, 1 << LayerMask.NameToLayer("ShipFloor"), QueryTriggerInteraction.Collide))
        {
            // The state guards keep the owner from sending an RPC every physics step while nothing
            // changes.
            if (state != State.onFloor)
            {
                ChangeState(State.onFloor);
            }
        }
        else
        {
            if (state != State.inSpace)
            {
                ChangeState(State.inSpace);
            }
        }
    }

    /// <summary>
    /// Pushes the character away from the ship until a distance away from the clostest ejection point on the ship or something collides with the character
    /// </summary>
    private void PushAwayFromShip()
    {
        if (!pushAwayFromShipOnDetach) { return; }
        if (pushCoroutine != null) 
        {
            // Stopping the old push first means two coroutines never move the object at once.
            StopCoroutine(pushCoroutine);
        }
        pushCoroutine = PushAwayFromShipCoroutine();
        StartCoroutine(pushCoroutine);
    }

    private IEnumerator PushAwayFromShipCoroutine()
    {
        // Get the ship if the ship reference doesn't exist
        if (!ship)
        {
            // The ship is found among the parents once and then cached. With no Ship above, the
            // push is skipped and only the handle is cleared.
            ship = GetComponentInParent<Ship>();
        }

        if (ship)
        {
            float closestEjectPointDistance = Mathf.Infinity;
            Transform nearestEjectionPoint = null;

            // Find nearest ejection point
            for (int i = 0; i < ship.ejectionPoints.Count; i++)
            {
                // The nearest point is chosen by straight-line distance. An empty list leaves it
                // null, and no push happens.
                float dist = Vector3.Distance(transform.position, ship.ejectionPoints[i].position);
                if (dist < closestEjectPointDistance)
                {
                    nearestEjectionPoint = ship.ejectionPoints[i];
                    closestEjectPointDistance = dist;
                }
            }

            // Only if a nearest ejection point exist
            if (nearestEjectionPoint)
            {
                // Get a random vector between the acceptable angle range
                float angle = UnityEngine.Random.Range(-ship.ejectionAngleVariance, ship.ejectionAngleVariance);
                Vector3 direction = nearestEjectionPoint.forward;
                // The direction is the point's forward axis turned about the world Y axis by a
                // random angle of up to ejectionAngleVariance degrees either way.
                direction = Quaternion.Euler(0, angle, 0) * direction;

                float distanceFromPoint = Vector3.Distance(transform.position, nearestEjectionPoint.position);

                // Push until it's the ejection distance away from the ship.
                while (distanceFromPoint < ship.ejectionDistance)
                {
                    // Speed falls off as 1 / (distance + 1). With ejectionSpeed 4, the object
                    // moves 4 units per second at the point and 1 unit per second at 3 units away.
                    // The move is applied to the transform once per frame, not through the
                    // Rigidbody.
                    transform.position += direction.normalized * ship.ejectionSpeed * Time.deltaTime / ((distanceFromPoint+1));
                    distanceFromPoint = Vector3.Distance(transform.position, nearestEjectionPoint.position);

                    yield return null;
                }
            }
        }
        pushCoroutine = null;
        yield return null;
    }

    // Checks if robot is on step to lift up the robot.
    private Vector3 CheckSteps()
    {
        for (int i = 0; i < stepHits.Length; i++)
        {
            stepHits[i] = false;
        }

        // Check steps around the character
        var checks = new Vector3[6];
        // The probe points sit on a ring of radius stepCheckRadius raised by maxStepHeight: front,
        // front-left, front-right, back, left and right. The diagonals are normalised so they stay
        // on the same radius.
        checks[0] = transform.position + (transform.forward * stepCheckRadius) + (transform.up * maxStepHeight);
        checks[1] = transform.position + (transform.forward + -transform.right).normalized * stepCheckRadius + (transform.up * maxStepHeight);
        checks[2] = transform.position + (transform.forward + transform.right).normalized * stepCheckRadius + (transform.up * maxStepHeight);
        checks[3] = transform.position + (-transform.forward * stepCheckRadius) + (transform.up * maxStepHeight);
        checks[4] = transform.position + (-transform.right * stepCheckRadius) + (transform.up * maxStepHeight);
        checks[5] = transform.position + (transform.right * stepCheckRadius) + (transform.up * maxStepHeight);
        stepHits[0] = Physics.Raycast(checks[0], -transform.up, out stepChecks[0], floorCheckerDistance, 1 << LayerMask.NameToLayer("ShipFloor"), QueryTriggerInteraction.Collide);
        stepHits[1] = Physics.Raycast(checks[1], -transform.up, out stepChecks[1], floorCheckerDistance, 1 << LayerMask.NameToLayer("ShipFloor"), QueryTriggerInteraction.Collide);
        stepHits[2] = Physics.Raycast(checks[2], -transform.up, out stepChecks[2], floorCheckerDistance, 1 << LayerMask.NameToLayer("ShipFloor"), QueryTriggerInteraction.Collide);
        stepHits[3] = Physics.Raycast(checks[3], -transform.up, out stepChecks[3], floorCheckerDistance, 1 << LayerMask.NameToLayer("ShipFloor"), QueryTriggerInteraction.Collide);
        stepHits[4] = Physics.Raycast(checks[4], -transform.up, out stepChecks[4], floorCheckerDistance, 1 << LayerMask.NameToLayer("ShipFloor"), QueryTriggerInteraction.Collide);
        stepHits[5] = Physics.Raycast(checks[5], -transform.up, out stepChecks[5], floorCheckerDistance, 1 << LayerMask.NameToLayer("ShipFloor"), QueryTriggerInteraction.Collide);
        if (stepHits[0] || stepHits[1] || stepHits[2] || stepHits[3] || stepHits[4] || stepHits[5])
        {
            // Every ray starts at the same height, so the shortest hit distance marks the highest
            // floor point around the object.
            float closestDist = Mathf.Infinity;
            Vector3 closestHitPoint = Vector3.zero;
            for (int i = 0; i < stepChecks.Length; i++)
            {
                if (stepHits[i])
                {
                    float dist = stepChecks[i].distance;
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closestHitPoint = stepChecks[i].point;
                    }
                }
            }
            return closestHitPoint;
        }
        else
        {
            return transform.position;
        }
    }

    private void OnDisable()
    {

    }
}
