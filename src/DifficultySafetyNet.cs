/*
 * Eases difficulty when the player's ship is struggling. Each frame the master client checks the
 * hull fraction and the number of broken interactables. When the result changes, it applies the
 * toggle locally and raises a reliable Photon event so other clients apply it too. Turning on
 * multiplies enemy bot max speed and ammo dispenser cooldown, and records which objects changed.
 * Turning off then divides the same factors back out of those objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine.Events;

public class DifficultySafetyNet : MonoBehaviour
{
	[Header("Conditions")]
	[Range(0,1)]
	[Tooltip("What % of max hull health must the player's ship be below before safety net can trigger")]
	[SerializeField] private float maxShipHealthPercent = 0.4f;
	[Tooltip("How many objects on the player's ship need to be broken before safety net can trigger")]
	[SerializeField] private int minBrokenOrRepairableInteractables;

	[Header("Effects")]
	[Range(0,1)]
	[Tooltip("Multiplier added to bot walk speed when safety net is in effect")]
	[SerializeField] private float enemyBotWalkSpeedModifier = 1;
	[Range(0,3)]
	[Tooltip("Multiplier added to bot walk speed when safety net is in effect")]
	[SerializeField] private float enemyAmmoRespawnModifier = 2;
	[ReadOnly]
	[SerializeField] private List<Bot> slowedEnemyBots = new List<Bot>();
	[ReadOnly]
	[SerializeField] private List<Interactable> slowedEnemyAmmoDispensers = new List<Interactable>();

	[Header("Debug")]
	[ReadOnly]
	[SerializeField] private bool safetyNetActive;

	private void OnEnable()
	{
		PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
	}

	private void Update()
	{
		// Only the master decides; other clients follow the raised event.
		if (!PhotonNetwork.IsMasterClient)
		{
			return;
		}

		var safetyConditions = CheckSafetyConditions();

		if (safetyConditions && !safetyNetActive)
		{
			ToggleSafetyNet(true);
		}
		else if(!safetyConditions && safetyNetActive)
		{
			ToggleSafetyNet(false);
		}
	}

	private void ToggleSafetyNet(bool on)
	{
		if (!PhotonNetwork.IsMasterClient)
		{
			return;
		}

		// The master applies the change directly because RaiseEventOptions.Default sends the event
		// to the other clients only.
		ToggleSafetyNetFromEvent(on);

		var obj = new object[] { on };
		PhotonNetwork.RaiseEvent(NetworkingController.I.toggleDifficultySafetyNet, obj, RaiseEventOptions.Default, SendOptions.SendReliable);
	}

	private void ToggleSafetyNetFromEvent(bool on)
	{
		// A repeated toggle returns here, so the factors are never applied twice.
		if (safetyNetActive == on)
		{
			return;
		}

		if (on)
		{
			// Clear out any left over enemy stuff
			slowedEnemyBots.Clear();
			slowedEnemyAmmoDispensers.Clear();

			// Slow enemy bots and spawners
			if (GameController.I.variables.activeEnemyShips.Count > 0)
			{
				for (int i = 0; i < GameController.I.variables.activeEnemyShips.Count; i++)
				{
					var ship = GameController.I.variables.activeEnemyShips[i];

					if (ship && ship.botController && ship.botController.bots.Count > 0)
					{
						for (int j = 0; j < ship.botController.bots.Count; j++)
						{
							if(ship.botController.bots[j] != null)
								slowedEnemyBots.Add(ship.botController.bots[j]);
						}
					}

					if(ship.ammoDispensers != null && ship.ammoDispensers.Count > 0)
					{
						for (int j = 0; j < ship.ammoDispensers.Count; j++)
						{
							slowedEnemyAmmoDispensers.Add(ship.ammoDispensers[j]);
						}
					}
				}
				if (slowedEnemyBots.Count > 0)
				{
					// For example, maxSpeed 4 with a modifier of 0.5 becomes 2, and turning off
					// divides it back to 4.
					for (int i = 0; i < slowedEnemyBots.Count; i++)
					{
						if(slowedEnemyBots[i] != null)
							slowedEnemyBots[i].ai.maxSpeed *= enemyBotWalkSpeedModifier;
					}
				}
				if (slowedEnemyAmmoDispensers.Count > 0)
				{
					// Enemy ships and their dispensers are only collected when turning on;
					// dispensers added later are not changed.
					for (int i = 0; i < slowedEnemyAmmoDispensers.Count; i++)
					{
						if(slowedEnemyAmmoDispensers[i] != null)
							slowedEnemyAmmoDispensers[i].interactableUpgrade.baseCooldown *= enemyAmmoRespawnModifier;
					}
				}
			}
		}
		else
		{
			if (slowedEnemyBots.Count > 0)
			{
				for (int i = 0; i < slowedEnemyBots.Count; i++)
				{
					if(slowedEnemyBots[i] != null)
						slowedEnemyBots[i].ai.maxSpeed /= enemyBotWalkSpeedModifier;
				}
				slowedEnemyBots.Clear();
			}
			if (slowedEnemyAmmoDispensers.Count > 0)
			{
				for (int i = 0; i < slowedEnemyAmmoDispensers.Count; i++)
				{
					if(slowedEnemyAmmoDispensers[i] != null)
						slowedEnemyAmmoDispensers[i].interactableUpgrade.baseCooldown /= enemyAmmoRespawnModifier;
				}
				slowedEnemyAmmoDispensers.Clear();
			}
		}

		// The debug canvas icon shows whether the safety net is on.
		GameController.I.variables.debugCanvas.coyoteTimeIcon.SetActive(on);

		safetyNetActive = on;
	}

	private bool CheckSafetyConditions()
	{
		if (GameController.I.variables != null && GameController.I.variables.playerShip && GameController.I.variables.playerShip.health != null)
		{
			// Health above the threshold fails at once; exactly at the threshold still qualifies.
			if (GameController.I.variables.playerShip.health.currentHullHealth / GameController.I.variables.playerShip.health.maxHullHealth > maxShipHealthPercent)
			{
				return false;
			}

			int interactablesNeedingRepair = 0;

			if (GameController.I.variables.playerShip.interactables != null && GameController.I.variables.playerShip.interactables.Count > 0)
			{
				for (int i = 0; i < GameController.I.variables.playerShip.interactables.Count; i++)
				{
					if(GameController.I.variables.playerShip.interactables[i] != null && GameController.I.variables.playerShip.interactables[i].interactableHealth != null)
					{
						// An interactable counts if it is broken (health at or below 0) or still
						// has repairable hull damage.
						if (GameController.I.variables.playerShip.interactables[i].interactableHealth.currentHealth <= 0 || GameController.I.variables.playerShip.interactables[i].interactableHealth.currentRepairableHullDamage > 0)
						{
							interactablesNeedingRepair++;
						}
					}
				}
			}

			if (interactablesNeedingRepair < minBrokenOrRepairableInteractables)
			{
				return false;
			}
		}
		else
		{
			// With no player ship or health component to read, the safety net stays off.
			return false;
		}
		return true;
	}

	private void NetworkingClient_EventReceived(EventData obj)
	{
		if (obj.Code == NetworkingController.I.toggleDifficultySafetyNet)
		{
			// The payload is an object[] whose first element is the bool on.
			object[] data = (object[])obj.CustomData;

			if (data == null)
				return;

			bool on = (bool)data[0];

			ToggleSafetyNetFromEvent(on);
		}
	}

	private void OnDisable()
	{
		PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
	}
}
