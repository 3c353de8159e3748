/*
 * Moves the object through the child transforms of a parent in order, facing each one and looping
 * back to the first after the last. The children are collected when the component is enabled. Each
 * frame it either steps toward the current waypoint or, once within accuracy, advances the index.
 */
using System.Collections.Generic;
using UnityEngine;
public class FollowWaypoints : MonoBehaviour
{
	[SerializeField] private float speed = 30f;
	[SerializeField] private float accuracy = 0.2f;
	[SerializeField] private Transform waypointParent;
	[Header("Debug")]
	[ReadOnly, SerializeField] private int currentWaypointIndex;
	private List<Transform> waypoints = new List<Transform>();
	
    private void OnEnable() {
		foreach (Transform go in waypointParent) {
			waypoints.Add(go);
		}
    }
	
	private void Update()
	{
		if (waypoints.Count > 0)
		{
			Vector3 direction = waypoints[currentWaypointIndex].position - transform.position;
			if (direction.magnitude <= accuracy)
			{
				ReachedDestinationWaypoint();
			}
			else
			{
				Move(direction);
			}
		}
	}

	void Move(Vector3 direction)
    {
		transform.forward = direction;
		// Clamping the step to the remaining distance stops the object overshooting the waypoint
		// on a long frame.
		transform.position += Vector3.ClampMagnitude(transform.forward * speed * Time.deltaTime, direction.magnitude);
	}
	

	void ReachedDestinationWaypoint()
    {
        if (currentWaypointIndex < waypoints.Count-1)
		{
			currentWaypointIndex++;
		}
		else
		{
			currentWaypointIndex = 0;
		}
	}
}
