/*
 * Makes the landing platform leave when the map opens, listening only while enabled.
 */
using UnityEngine;

public class LandingMissionController : MonoBehaviour {
	[SerializeField]
	private LandingPlatform landingPlatform;
	[SerializeField]
	private Transform[] rewardLocations;

	private void OnEnable () {
		GameController.I.missionC.openMap.AddListener(LeaveLandingPlatform);
	}

	private void LeaveLandingPlatform () {
		if (landingPlatform) {
			landingPlatform.Leave();
		}
	}

	private void OnDisable () {
		GameController.I.missionC.openMap.RemoveListener(LeaveLandingPlatform);
	}
}
