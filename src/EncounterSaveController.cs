/*
 * When the encounter scene starts, moves the in-progress trigger position into the completed list
 * without duplicates, resets it to zero, then autosaves.
 */
using UnityEngine;

public class EncounterSaveController : MonoBehaviour {
	private void Start () {
		if (GameController.I.variables.inProgressMissionTriggerPosition != Vector3Int.zero) {
			if (!GameController.I.variables.completedMissionTriggerPositions.Contains(GameController.I.variables.inProgressMissionTriggerPosition)) {
				GameController.I.variables.completedMissionTriggerPositions.Add(GameController.I.variables.inProgressMissionTriggerPosition);
			}
			GameController.I.variables.inProgressMissionTriggerPosition = Vector3Int.zero;
		}

		SaveController.I.autosaveController.Save();
	}
}
