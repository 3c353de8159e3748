/*
 * Drives an effect transform around a closed loop of waypoints each frame. The effect moves
 * forward along its own facing at movementSpeed and is steered toward the current waypoint. Once
 * it is within targetAccuracy, the index advances and wraps, so three waypoints are visited in the
 * order 0, 1, 2, 0.
 */
using UnityEngine;

public class InteractableSlotVisuals : MonoBehaviour
{
    [Header("Waypoints")]
    [SerializeField]
    Transform[] waypoints;

    [SerializeField]
    float movementSpeed = 3f;
    [SerializeField]
    float turningSpeed = 10f;
    [SerializeField]
    float targetAccuracy = 1f;
    [SerializeField]
    float snapTurningAccuracy = 0.5f;

    [Header("Effect Movement")]
    [SerializeField]
    Transform effect;

    int currentWaypointIndex;

    private void Start()
    {
    }

    private void Update()
    {
        float distance = Vector3.Distance(effect.position, waypoints[currentWaypointIndex].position);
        if (distance < targetAccuracy)
        {
            GetNextWaypoint();
        }

        //THIS IS THE FIX FOR EFFECT RUNNING AWAY
        //https://stackoverflow.com/a/49106143
        Quaternion lookRotation = Quaternion.LookRotation(waypoints[currentWaypointIndex].position - effect.position);
        // The snap test uses the distance measured before the index advanced. Within
        // snapTurningAccuracy the effect faces its target at once; otherwise it turns by Slerp,
        // and with turningSpeed 10 at 60 fps it covers about a sixth of the remaining angle per
        // frame.
        if (distance > snapTurningAccuracy)
        {
            effect.rotation = Quaternion.Slerp(effect.rotation, lookRotation, Time.deltaTime * turningSpeed);
        }
        else
        {
            effect.rotation = lookRotation;
        }

        // At the default speed of 3 and 60 fps, the effect moves 0.05 units per frame.
        effect.position += effect.forward * movementSpeed * Time.deltaTime;
    }

    Transform GetNextWaypoint()
    {
        if(currentWaypointIndex < waypoints.Length - 1)
        {
            currentWaypointIndex++;
        }
        else
        {
            currentWaypointIndex = 0;
        }

        return waypoints[currentWaypointIndex];
    }
}
