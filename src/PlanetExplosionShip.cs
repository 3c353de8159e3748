/*
 * After Space is pressed and a delay passes, flies the object forward while steering toward the
 * child transforms of a parent in order. It accelerates to a top speed and grows in scale up to a
 * maximum. It stops advancing at the last waypoint and keeps turning toward it.
 */
using UnityEngine;
public class PlanetExplosionShip : MonoBehaviour
{
	[SerializeField] private float startDelay = 1f;
	[SerializeField] private float acceleration = 1f;
	[SerializeField] private float maxMoveSpeed = 10f;
	[SerializeField] private float turnSpeed = 10f;
	[SerializeField] private float waypointAccuracy = 1f;
	[SerializeField] private float sizeIncreaseRate = 1f;
	[SerializeField] private float maxSize = 3f;
	private float currentSize = 1;
	[SerializeField] private Transform waypointParent;
	private int currentWaypointIndex;
	private float currentMoveSpeed;
	/// <summary>
	/// Stays false until StartShip runs; until then Update only watches for the Space key, and the
	/// ship neither moves nor grows.
	/// </summary>
	private bool shipStarted;

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			// Each Space press schedules another StartShip call after startDelay seconds; once
			// started, further calls just set the flag again.
			Invoke("StartShip", startDelay);
		}

		if (shipStarted == false)
		{
			return;
		}
		//increase move speed to max
		currentMoveSpeed = Mathf.Clamp(currentMoveSpeed + acceleration * Time.deltaTime, 0, maxMoveSpeed);
		//move forward
		transform.position += transform.forward * currentMoveSpeed * Time.deltaTime;
		//find direction to  waypoint
		Vector3 directionToWaypoint = waypointParent.GetChild(currentWaypointIndex).position - transform.position;
		//find amount to rotate
		float rotation = turnSpeed * Time.deltaTime;
		//rotate towards waypoint
		Vector3 moveDirection = Vector3.RotateTowards(transform.forward, directionToWaypoint, rotation, 0f);
		//apply rotation
		transform.rotation = Quaternion.LookRotation(moveDirection);

		//if close enough to waypoint
		if (Vector3.Distance(transform.position, waypointParent.GetChild(currentWaypointIndex).position) < waypointAccuracy)
		{
			//if not at last wapoint
			if (currentWaypointIndex < waypointParent.childCount - 1)
			{
				//select next waypoint
				currentWaypointIndex++;
			}
		}
		// Scale grows linearly from 1, so with a rate of 1 and a maximum of 3 full size is reached
		// about two seconds after starting.
		currentSize = Mathf.Clamp(currentSize + sizeIncreaseRate * Time.deltaTime, 1, maxSize);
		transform.localScale = Vector3.one * currentSize;
	}

	void StartShip()
	{
		shipStarted = true;
	}
}
