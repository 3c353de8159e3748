using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every 0.2 seconds, rebuilds visibleTargets from targetMask colliders that are within viewRadius,
/// inside the viewAngle cone, and not blocked by obstacleMask.
/// </summary>
public class fieldOfView : MonoBehaviour {

	public float viewRadius;
	[Range(0,360)]
	public float viewAngle;

	public LayerMask targetMask;
	public LayerMask obstacleMask;

	[HideInInspector]
	public List<Transform> visibleTargets = new List<Transform>();

	void Start() {
		StartCoroutine (findTargetsWithDelay (.2f));
	}

	IEnumerator findTargetsWithDelay(float delay) {
		while (true) {
			// WaitForSeconds uses scaled time, so checks stop while timeScale is 0.
			yield return new WaitForSeconds (delay);
			FindVisibleTargets ();
		}
	}
    

	void FindVisibleTargets() {
		//Create Overlapping Sphere to detect all targets within enemiy's Field of View
		Collider[] targetsInViewRadius = Physics.OverlapSphere (transform.position, viewRadius, targetMask);
		//Clean array of targets visible by enemy
		visibleTargets.Clear();

		for (int i = 0; i < targetsInViewRadius.Length; i++) {
			//Check all targets in Overlapping sphere to be within Angle:
			Transform target = targetsInViewRadius [i].transform; //Set target as current target
			Vector3 dirToTarget = (target.position - transform.position).normalized; 
			//Find the direction from enemy to target we found;
			if (Vector3.Angle (transform.forward, dirToTarget) < viewAngle / 2) { 
				//Check if target is within the angle of vision of enemy.
                  
				float distToTarget = Vector3.Distance (transform.position, target.position); 
				//Set the distance to target.position from current position
				if (!Physics.Raycast (transform.position, dirToTarget, distToTarget, obstacleMask)) { //Raycast to check line of Sight
					visibleTargets.Add (target); 
					//If there is a clear sight to target we found, we then add it as a visible target.
				}
			}
		}
	}

	/// <summary>
	/// Gives a flat unit direction for a yaw angle, where local angles add the object's own yaw. 0
	/// gives (0,0,1) and 90 gives (1,0,0).
	/// </summary>
	public Vector3 DirFromAngle(float angleInDegrees, bool angleIsGlobal) {
		if (!angleIsGlobal) {
			angleInDegrees += transform.eulerAngles.y;
		}
		return new Vector3 (Mathf.Sin (angleInDegrees * Mathf.Deg2Rad), 0, Mathf.Cos (angleInDegrees * Mathf.Deg2Rad));
	}
}
