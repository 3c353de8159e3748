/*
 * Configures a ship spawned over Photon from its instantiation data: a slot index picks the enemy
 * health slider and arrival point, then faction, level and a position offset are applied. A
 * multi-ship parent also levels its child ships and refills their health.
 */
using UnityEngine;
using Photon.Pun;

public class ShipInstantiation : MonoBehaviour, IPunInstantiateMagicCallback {
	public void OnPhotonInstantiate(PhotonMessageInfo info) {
		//Read spawn data
		object[] instantiationData = info.photonView.InstantiationData;
		if (instantiationData == null) {
			return;
		}

		//Cache data
		Ship ship = GetComponent<Ship>();
		// Each element is unboxed to its exact sent type before widening, so a mismatched sender
		// type throws here. The index also selects the health slider, so it must be within
		// standardEnemyHealthSliders.
		int index = (byte) instantiationData[0];
		ShipFaction.Faction faction = (ShipFaction.Faction) (byte) instantiationData[1];
		int shipLevel = (int) instantiationData[2];
		Vector3 targetPositionOffset = (Vector3) instantiationData[3];

		//Set health slider
		if (!ship.health.customHealthSlider) {
			ship.health.healthSlider = GameController.I.variables.hud.standardEnemyHealthSliders[index];
		}

		//Set position

		ship.shipLevel = shipLevel;

		transform.parent = GameController.I.variables.enemyParent;

		Vector3 targetPosition = GameController.I.variables.enemyTargetPosition.position;
		// An index outside 0 to 2 logs an error and keeps the default target from above.
		switch (index) {
			case 0: targetPosition = GameController.I.variables.enemyTargetPosition.position; break;
			case 1: targetPosition = GameController.I.variables.enemyTargetPosition1of2.position; break;
			case 2: targetPosition = GameController.I.variables.enemyTargetPosition2of2.position; break;
			default: Debug.LogError("Ship index not recognized: " + index); break;
		}

		ship.faction.SetShipFaction(faction);
		if (GameController.I.missionC.currentMission && GameController.I.missionC.currentMission.playerShipPosition == CameraController.ShipPosition.right) {
			ship.shipMoveIntoPosition.targetPosition = GameController.I.variables.enemyTargetPositionRear.position + targetPositionOffset;
		} else {
			ship.shipMoveIntoPosition.targetPosition = targetPosition + targetPositionOffset;
		}
		
		if (ship is MultiShipParent parent) {
			foreach (Ship childShip in parent.childShips) {
				// For example, a parent at level 10 with a multiplier of 1.5 gives children level
				// 15, kept within 1 to 100.
				childShip.shipLevel = Mathf.Clamp(Mathf.RoundToInt(parent.shipLevel * GameController.I.missionC.enemyShipBuilder.multiStageRangeMultiplier), 1, 100);
				// The level is set first because maxHullHealth derives from it on the first read
				// and then caches the result.
				childShip.health.currentHullHealth = childShip.health.maxHullHealth;
				if (childShip.health.healthSlider) {
					childShip.health.healthSlider.ResetSliders(childShip.health);
				}
			}
		}
	}
}
