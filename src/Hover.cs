using System.Collections;
using UnityEngine;

/// <summary>
/// Moves an object along a sine wave around a fixed point and spins it, either continuously or back
/// and forth.
/// </summary>
public class Hover : MonoBehaviour {
  
    // True when object hovers at scene start
    [Tooltip("Whether the object will begin hovering when it is enabled")]
    [SerializeField]
    private bool hoverOnStart = true;

    // True when the hover should respect the shipHover setting before hovering
    [Header("Settings")]
    [Tooltip("Whether the hover checks the shipHover variable in the Settings Controller before hovering")]
    [SerializeField]
    private bool shipHoverCheck;

    // True when object is currently in hover state
    [Header("Debug")]
    [ReadOnly]
    public bool currentlyHovering;

    // The position the object is currently hovered around
    [Tooltip("The position the object is currently hovering around")]
    [SerializeField]
    private Vector3 hoverAroundPosition;

    // How frames should pass between each movement/rotation update (higher = more jerky, better performance)
    [Tooltip("How frames should pass between each movement/rotation update (higher =  more jerky, better performance)")]
    [SerializeField]
    [Range(1, 20)]
    private int framesBetweenUpdates = 4;

    [Header("Movement")]

    // Now far in either direction object will move at rest (in sumx y or z)
    [Tooltip("How far in either direction the object will move")]
    [SerializeField]
    private Vector3 movementDistance = Vector3.zero;

    // How accurate movement is to movementDistance (0 = perfectly accurate)
    [Tooltip("How accurate movement is to movementDistance (0 = perfectly accurate)")]
    [SerializeField]
    private Vector3 movementDistanceVariance = Vector3.zero;


    // How fast the object will move (will underhill horiztonal and overshoot on diagonals)
    [SerializeField]
    private Vector3 movementSpeed = Vector3.zero;

    // Should the object wait a random time before hovering to avoid moving in sync with other objects spawned at the same time
    [Tooltip("Should the object wait a random time before hovering to avoid moving in sync with other objects spawned at the same time")]
    [SerializeField]
    private float hoverStartOffsetMax;

    [Header("Rotation")]

    // How fast object will rotate at rest (recommend only using one rotation axis per object)
    [Tooltip("How fast object will rotate (recommend only using one rotation axis per object)")]
    [SerializeField]
    private Vector3 rotationSpeed = Vector3.zero;

    // How accurate rotation is to rotation speed (0 = perfectly accurate)
    [Tooltip("How accurate rotation is to rotationSpeed (0 = perfectly accurate)")]
    [SerializeField]
    private Vector3 rotationSpeedVariance = Vector3.zero;

    // How frequently rotation will flip direction
    [Tooltip("How frequently rotation will flip direction (also impacts object's rotation speed). Leave at 0 for continual rotation in one direction")]
    [SerializeField]
    private Vector3 rotationReversalSpeed = Vector3.zero;

    private IEnumerator movementCoroutine;

    private float timeSinceEnabled;

    private float timeSinceStartedHover;

    // Count the number of frames since object's last movement
    private int frameCount;

    [Tooltip("The movement the object, after variance has been applied")]
    [SerializeField]
    [ReadOnly]
    private Vector3 movement = Vector3.zero;

    [Tooltip("The rotation the object, after variance has been applied")]
    [SerializeField]
    [ReadOnly]
    private Vector3 rotation = Vector3.zero;

    private Quaternion startingRotation = Quaternion.identity;

    private Ship ship;

    private float hoverStartOffset;

    private void OnEnable() {
        ship = GetComponent<Ship>();
        // A random delay per instance keeps objects spawned together from moving in step.
        hoverStartOffset = Random.Range(0, hoverStartOffsetMax);
        startingRotation = transform.localRotation;
        ResetHover();
        if (hoverOnStart) {
            ToggleHovering(true, false);
        }
    }

    void Update() {
        // The delay timer and the frame counter only advance while the setting allows hovering.
        if (shipHoverCheck && !SettingsController.I.shipHover)
            return;

        if (timeSinceEnabled < hoverStartOffset) {
            timeSinceEnabled += Time.deltaTime;
            return;
        }
        if (currentlyHovering) {
            // The object moves once every framesBetweenUpdates + 1 frames, because the counter
            // must reach the limit and then resets to zero.
            if (frameCount >= framesBetweenUpdates) {
                Move();
                frameCount = 0;
            } else {
                frameCount++;
            }
        }
    }

    public void ToggleHovering(bool on, bool resetHover = false) {
        if (on == true && currentlyHovering == false) {
            // Resetting recentres the hover on the current position and rerolls the random
            // distance and speed.
            if (resetHover) {
                ResetHover();
            }
            currentlyHovering = true;
        } else if (on == false) {
            currentlyHovering = false;
        }
    }

    private void ResetHover() {
        hoverAroundPosition = transform.localPosition;
        timeSinceStartedHover = 0;
        movement = RandomizeMovementDistance();
        rotation = RandomizeRotationSpeed();
    }

    private void Move() {
        // On a networked ship, only the owning client moves it, so remote copies are not driven
        // from two places.
        if (ship && !ship.photonView.IsMine) {
            return;
        }
        // Movement (uses sine to move back and forth within movement distance)
        Vector3 pos = hoverAroundPosition;
        // The phase is multiplied by framesBetweenUpdates so that fewer updates still give about
        // the same wave speed.
        pos.x = hoverAroundPosition.x + Mathf.Sin(movementSpeed.x * framesBetweenUpdates * timeSinceStartedHover) * movement.x;
        pos.y = hoverAroundPosition.y + Mathf.Sin(movementSpeed.y * framesBetweenUpdates * timeSinceStartedHover) * movement.y;
        pos.z = hoverAroundPosition.z + Mathf.Sin(movementSpeed.z * framesBetweenUpdates * timeSinceStartedHover) * movement.z;

        transform.localPosition = pos;

        // A reversal speed on any axis switches every axis to the back-and-forth mode, where the
        // rotation field holds the peak angle in degrees.
        if (rotationReversalSpeed.x > 0 || rotationReversalSpeed.y > 0 || rotationReversalSpeed.z > 0) {
            // Rotation (uses sine to flip rotation direction)
            Vector3 rotation = transform.localRotation.eulerAngles;
            rotation.x = Mathf.Sin(timeSinceStartedHover * rotationReversalSpeed.x * framesBetweenUpdates) * this.rotation.x;
            rotation.y = Mathf.Sin(timeSinceStartedHover * rotationReversalSpeed.y * framesBetweenUpdates) * this.rotation.y;
            rotation.z = Mathf.Sin(timeSinceStartedHover * rotationReversalSpeed.z * framesBetweenUpdates) * this.rotation.z;

            transform.localRotation = startingRotation * Quaternion.Euler(rotation);
        } else {
            // Continuous spin uses the inspector rotationSpeed directly, not the randomized value,
            // and only one frame's deltaTime is applied per update, so skipped frames slow the
            // spin.
            transform.Rotate(rotationSpeed * Time.deltaTime, Space.Self);
        }

        // Only one frame's deltaTime is added per update, so the hover clock runs slower than real
        // time when frames are skipped.
        timeSinceStartedHover += Time.deltaTime;
    }

    // Returns a hover distance using a variance range to add some randomness
    private Vector3 RandomizeMovementDistance() {
        Vector3 result = Vector3.zero;
        // For example, a distance of 1 and a variance of 0.4 give a random value from 0.8 to 1.2.
        result.x = Random.Range(movementDistance.x - (movementDistanceVariance.x / 2), movementDistance.x + (movementDistanceVariance.x / 2));
        result.y = Random.Range(movementDistance.y - (movementDistanceVariance.y / 2), movementDistance.y + (movementDistanceVariance.y / 2));
        result.z = Random.Range(movementDistance.z - (movementDistanceVariance.z / 2), movementDistance.z + (movementDistanceVariance.z / 2));
        return result;
    }

    // Returns a rotation speed using a variance range to add some randomness
    private Vector3 RandomizeRotationSpeed() {
        Vector3 result = Vector3.zero;
        result.x = Random.Range(rotationSpeed.x - (rotationSpeedVariance.x / 2), rotationSpeed.x + (rotationSpeedVariance.x / 2));
        result.y = Random.Range(rotationSpeed.y - (rotationSpeedVariance.y / 2), rotationSpeed.y + (rotationSpeedVariance.y / 2));
        result.z = Random.Range(rotationSpeed.z - (rotationSpeedVariance.z / 2), rotationSpeed.z + (rotationSpeedVariance.z / 2));
        return result;
    }
}
