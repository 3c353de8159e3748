/*
 * Animates recoil by sliding a set of transforms backwards along the gun's aiming axis and then
 * returning them to their starting local positions. Starting positions are captured on enable and
 * used to reset the objects before and after each animation. Recoil plays one full kick, wait and
 * return cycle per shot, and restarts if it is called again mid-cycle. ToggleContinuousRecoil
 * instead pushes the objects back and holds them while on, then returns them when turned off. Each
 * movement loop is bounded by a frame counter that only advances while time is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GunRecoil : MonoBehaviour
{
	[SerializeField]
	private bool recoils = true;

	[Header("Animation")]
	[Tooltip("Which gameobjects move when the gun recoils")]
	[SerializeField]
	private Transform[] recoilObjects;
	[Tooltip("How far the gun recoils when fired")]
	[SerializeField]
	private float recoilDistance = 4f;
	[Tooltip("How long the gun takes to recoil backwards")]
	[SerializeField]
	private float recoilDuration = 0.1f;
	[Tooltip("Having recoiled, how long does the gun wait before starting to move back to original position")]
	[SerializeField]
	private float recoilWaitDuration = 0.1f;
	[Tooltip("Having recoiled, how long the gun takes to move back to original position")]
	[SerializeField]
	private float recoilReturnDuration = 0.4f;

	private Gun gun;
	/// <summary>
	/// Index-matched to recoilObjects and filled in OnEnable. The coroutines snap objects back to
	/// these values.
	/// </summary>
	private List<Vector3> recoilStartingLocalPositions = new List<Vector3>();
	private IEnumerator recoilCoroutine;
	/// <summary>
	/// A handle separate from recoilCoroutine, so continuous recoil can be restarted or stopped
	/// without touching a single-shot cycle.
	/// </summary>
	private IEnumerator continuousRecoilCo;

	private void OnEnable()
	{
		gun = gameObject.GetComponent<Gun>();
		foreach(Transform recoilObject in recoilObjects)
		{
			recoilStartingLocalPositions.Add(recoilObject.localPosition);
		}
	}

	public void Recoil()
	{
		if(!recoils) return;

		// With zero distance or no objects there is nothing to animate, so no coroutine starts.
		if(recoilDistance <= 0 || recoilObjects.Length == 0) return;
		// Stopping the running cycle, and resetting positions at the start of RecoilGunCo, lets
		// rapid shots restart the kick cleanly instead of stacking offsets.
		if(recoilCoroutine != null) StopCoroutine(recoilCoroutine);
		recoilCoroutine = RecoilGunCo();
		StartCoroutine(recoilCoroutine);
	}
	private IEnumerator RecoilGunCo()
	{
		for(int i = 0; i < recoilObjects.Length; i++)
		{
			recoilObjects[i].localPosition = recoilStartingLocalPositions[i];
		}
		float currentRecoilDistance = 0f;
		int safetyCheck = 0;
		while(currentRecoilDistance < recoilDistance && safetyCheck <= 1000)
		{
			// The step is recoilDistance scaled by frame time over duration. With recoilDistance 4
			// and recoilDuration 0.1, a 0.02 s frame moves 0.8 units, so the push takes about 5
			// frames.
			float maxDistToMove = recoilDistance * (Time.deltaTime / recoilDuration);
			// Move recoil objects backwards
			for(int i = 0; i < recoilObjects.Length; i++)
			{
				// Moves in world space along the forward axis of the gun's rotating part, or along
				// this object's forward when there is no Gun. ClampMagnitude caps one long frame
				// at the full recoil distance.
				if(gun) recoilObjects[i].position -= Vector3.ClampMagnitude(gun.gameObjectToRotate.forward.normalized * maxDistToMove, recoilDistance);
				else recoilObjects[i].position -= Vector3.ClampMagnitude(transform.forward.normalized * maxDistToMove, recoilDistance);
			}
			currentRecoilDistance += maxDistToMove;

			// Counting only while timeScale is above zero means a paused game doesn't use up the
			// 1000-frame limit.
			if(Time.timeScale > 0) safetyCheck++;
			if(safetyCheck > 999) Debug.LogError("Gun recoil coroutine error");
			yield return null;
		}
		// The last frame's overshoot is dropped, so the return measures a full recoilDistance. The
		// final snap to the stored positions absorbs any mismatch.
		currentRecoilDistance = recoilDistance;

		if(recoilWaitDuration > 0) yield return new WaitForSeconds(recoilWaitDuration);

		safetyCheck = 0;
		while(currentRecoilDistance > 0 && safetyCheck <= 1000)
		{
			// Move recoil objects back to original position
			float maxDistToMove = recoilDistance * (Time.deltaTime / recoilReturnDuration);
			for(int i = 0; i < recoilObjects.Length; i++)
			{
				if(gun) recoilObjects[i].position += Vector3.ClampMagnitude(gun.gameObjectToRotate.forward.normalized * maxDistToMove, recoilDistance);
				else recoilObjects[i].position += Vector3.ClampMagnitude(transform.forward.normalized * maxDistToMove, recoilDistance);
			}
			currentRecoilDistance -= maxDistToMove;

			if(Time.timeScale > 0) safetyCheck++;
			if(safetyCheck > 999) Debug.LogError("Gun recoil coroutine error 2");

			yield return null;
		}

		// Snapping to the stored local positions removes drift left by the per-frame steps.
		for(int i = 0; i < recoilObjects.Length; i++)
		{
			recoilObjects[i].localPosition = recoilStartingLocalPositions[i];
		}
		recoilCoroutine = null;
		yield return null;
	}

	public void ToggleContinuousRecoil(bool on)
	{
		if(!recoils) return;

		if(recoilDistance <= 0 || recoilObjects.Length == 0) return;
		if(continuousRecoilCo != null) StopCoroutine(continuousRecoilCo);
		continuousRecoilCo = ContinuousRecoilCoroutine(on);
		StartCoroutine(continuousRecoilCo);
	}
	private IEnumerator ContinuousRecoilCoroutine(bool on)
	{
		float currentRecoilDistance = 0f;
		int safetyCheck;

		// The on branch has no return phase, so the objects stay pushed back until the toggle is
		// called with false.
		if(on)
		{
			for(int i = 0; i < recoilObjects.Length; i++)
			{
				recoilObjects[i].localPosition = recoilStartingLocalPositions[i];
			}
			safetyCheck = 0;
			while(currentRecoilDistance < recoilDistance && safetyCheck <= 1000)
			{
				float maxDistToMove = recoilDistance * (Time.deltaTime / recoilDuration);
				// Move recoil objects backwards
				for(int i = 0; i < recoilObjects.Length; i++)
				{
					if(gun) recoilObjects[i].position -= Vector3.ClampMagnitude(gun.gameObjectToRotate.forward.normalized * maxDistToMove, recoilDistance);
					else recoilObjects[i].position -= Vector3.ClampMagnitude(transform.forward.normalized * maxDistToMove, recoilDistance);
				}
				currentRecoilDistance += maxDistToMove;

				if(Time.timeScale > 0) safetyCheck++;
				if(safetyCheck > 999) Debug.LogError("Gun recoil coroutine error");
				yield return null;
			}
		}
		else
		{
			// Remaining distance is measured from the first object only, in local space. It is
			// then consumed at the return rate, and every object moves by the same steps.
			currentRecoilDistance = Vector3.Distance(recoilObjects[0].localPosition, recoilStartingLocalPositions[0]);
			safetyCheck = 0;
			while(currentRecoilDistance > 0 && safetyCheck <= 1000)
			{
				// Move recoil objects back to original position
				float maxDistToMove = recoilDistance * (Time.deltaTime / recoilReturnDuration);
				for(int i = 0; i < recoilObjects.Length; i++)
				{
					if(gun) recoilObjects[i].position += Vector3.ClampMagnitude(gun.gameObjectToRotate.forward.normalized * maxDistToMove, recoilDistance);
					else recoilObjects[i].position += Vector3.ClampMagnitude(transform.forward.normalized * maxDistToMove, recoilDistance);
				}
				currentRecoilDistance -= maxDistToMove;

				if(Time.timeScale > 0) safetyCheck++;
				if(safetyCheck > 999) Debug.LogError("Gun recoil coroutine error 2");

				yield return null;
			}
			// Ends exactly at the starting local positions whatever the step rounding left behind.
			for(int i = 0; i < recoilObjects.Length; i++)
			{
				recoilObjects[i].localPosition = recoilStartingLocalPositions[i];
			}
		}
		continuousRecoilCo = null;
		yield return null;
	}
}
