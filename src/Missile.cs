/*
 * Steers a spinning missile toward its target with a turn rate that ramps up from zero after each
 * enable. With flyByCamera set, it first climbs toward a point near the camera, then switches to
 * the end target once it rises above that point's height. Close to the target it stops easing and
 * aims straight at it, and after passing the target it tumbles on all axes. ResetProjectile clears
 * the camera flag, so a reused missile flies the camera leg again.
 */
using UnityEngine;
using UnityEngine.Events;

public class Missile : Projectile
{
	[Header("Missile")]
	[Tooltip("How fast should the missile spin around while travelling")]
	[SerializeField]
	private float rotationSpeed = 200f;
	[Tooltip("How fast should the missile rotate aimlessly having passed its target")]
	[SerializeField]
	private float missRotationSpeed = 200f;

	[Header("Shot Flight Variables")]
	[SerializeField]
	private float turnSpeed = 5f;
	[Tooltip("How quickly we accelerate towards maximum turn speed")]
	[SerializeField]
	private float turnSpeedRamp;
	/// <summary>
	/// Reset to zero on enable and raised by turnSpeedRamp per second while below turnSpeed. It can
	/// overshoot turnSpeed by one frame's increment.
	/// </summary>
	private float currentTurnSpeed;
	[Tooltip("How close to target before turnspeed is ignored and missile just snaps to correct rotation")]
	[SerializeField]
	private float turnSnapDistance = 10f;

	[Header("Pathing")]
	[Tooltip("Should the projectile fly by the camera")]
	[SerializeField]
	private bool flyByCamera;
	[Tooltip("If flying by camera, how close should the projectile aim to come to the camera's position")]
	[SerializeField]
	private float targetDistanceToCamera = 10f;

	private Vector3 cameraTargetPoint = Vector3.zero;
	private Vector3 originPoint = Vector3.zero;
	[ReadOnly]
	public bool hasReachedCamera;

	public override void OnEnable()
	{
		base.OnEnable();
		currentTurnSpeed = 0f;
		model.transform.localRotation = Quaternion.identity;

		// Captured at launch, so MoveTowardsCamera aims relative to this fixed origin rather than
		// the current position.
		originPoint = transform.position;
	}

	public override void MoveTowardsTarget()
	{
		if(!flyByCamera)
		{
			MoveTowardsEndTarget();
		}
		else
		{
			if(hasReachedCamera) MoveTowardsEndTarget();
			else MoveTowardsCamera();
		}
	}

	private void MoveTowardsCamera()
	{
		Vector3 vectorToEndTarget = targetPosWorldSpace - originPoint;
		// The vector from the camera to the point a quarter of the way from origin to target. With
		// origin (0,0,0), target (100,0,0) and camera (25,10,-30), it comes to (0,-10,30).
		Vector3 vectorOriginPointToCamera = originPoint + vectorToEndTarget / 4 - cam.transform.position;

		// We get a point that this would reach if it flew straight, but it won't fly straight, it will arc up at first then come down towards this point
		cameraTargetPoint = cam.transform.position + vectorOriginPointToCamera.normalized * targetDistanceToCamera;

		// In that example, with targetDistanceToCamera 10, the point is the camera plus
		// (0,-0.316,0.949)*10, about (25,6.84,-20.51), giving a switch height of 6.84.
		float cameraPointHeight = cameraTargetPoint.y;

		// Check current position: if higher than camera point, switch to the end target, otherwise keep moving towards this camera target point
		if(transform.position.y > cameraPointHeight)
		{
			// Stays true until ResetProjectile, so the missile never returns to the camera leg
			// during this flight.
			hasReachedCamera = true;
			MoveTowardsEndTarget();
			return;
		}
		Quaternion rotationToTarget = Quaternion.LookRotation(cameraTargetPoint - transform.position);
		if(currentTurnSpeed < turnSpeed)
		{
			currentTurnSpeed += Time.deltaTime * turnSpeedRamp;
		}
		// Slerping by deltaTime times currentTurnSpeed eases toward the heading. Early frames turn
		// slowly because currentTurnSpeed starts at zero.
		transform.rotation = Quaternion.Slerp(transform.rotation, rotationToTarget, Time.deltaTime * currentTurnSpeed);
		// Spin goes only to the model, around the flight axis, so it never changes the heading of
		// the root transform.
		model.transform.RotateAround(transform.position, transform.forward, Time.deltaTime * rotationSpeed);
		// The missile always moves along its current facing, so its path comes only from the
		// rotation above.
		transform.position += transform.forward * Time.deltaTime * speed;
	}

	private void MoveTowardsEndTarget()
	{
		Quaternion rotationToTarget = Quaternion.LookRotation(targetPosWorldSpace - transform.position);
		if(currentTurnSpeed < turnSpeed)
		{
			currentTurnSpeed += Time.deltaTime * turnSpeedRamp;
		}
		// Check if within certain distance to the target, snap its rotation directly to adjust if necessary
		if(Vector3.Distance(targetPosWorldSpace, transform.position) > turnSnapDistance)
		{
			transform.rotation = Quaternion.Slerp(transform.rotation, rotationToTarget, Time.deltaTime * currentTurnSpeed);
		}
		else
		{
			// Inside turnSnapDistance the missile faces the target exactly, so a slow turn rate
			// doesn't leave it circling near the target.
			transform.LookAt(targetPosWorldSpace, Vector3.up);
		}
		model.transform.RotateAround(transform.position, transform.forward, Time.deltaTime * rotationSpeed);
		transform.position += transform.forward * Time.deltaTime * speed;
	}

	public override void MovePastTarget()
	{
		base.MovePastTarget();
		// Adds a tumble of missRotationSpeed degrees per second on each local axis, on top of the
		// base movement past the target.
		model.transform.Rotate((missRotationSpeed * Time.deltaTime), (missRotationSpeed * Time.deltaTime), (missRotationSpeed * Time.deltaTime), Space.Self);
	}
	public override void ResetProjectile()
	{
		base.ResetProjectile();
		// Clearing the flag is needed because MoveTowardsTarget would otherwise skip the camera
		// leg on the next flight.
		hasReachedCamera = false;
	}
}
