/*
 * Runs a boss intro cinematic. On enable it listens for Photon events, puts the starting virtual
 * camera at the game camera's position, and after one second freezes player input and friendly
 * bots. The other public methods move the boss into place, line up the ending camera with the game
 * camera, and turn off the cinematic camera. EnablePlayerControls then gives back input, bot
 * movement and player names, and can also switch off every captain's-chair engine.
 */
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;

public class BossCinematic : MonoBehaviour
{
	[Header("Movement")]
	[SerializeField] private bool moveBoss = true;

	[Header("Cameras")]
	[SerializeField] private GameObject cinemachineCamera;
	[SerializeField] private Transform startingVirtualCamera;
	[SerializeField] private Transform endingVirtualCamera;
	[SerializeField] private Transform destination;

	[Header("Engines")]
	[SerializeField] private bool turnOffShipEngines = true;

	Vector3 masterLocalPos = Vector3.zero;

	private void OnEnable()
	{
		PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;

		startingVirtualCamera.position = GameController.I.variables.cam.transform.position;

		// Invoke finds the method by its string name, so renaming DisablePlayerControls stops this
		// call without any compile error.
		Invoke("DisablePlayerControls", 1);
	}	

	public void MoveToPosition()
	{
		if(moveBoss)
			GetComponentInParent<ShipMoveIntoPosition>().MoveToPosition(0, true, destination.position);
	}

	public void SyncEndCameraWithGameCamera()
	{
		if (endingVirtualCamera)
		{
			endingVirtualCamera.position = GameController.I.variables.cam.transform.position;
		}
	}

	void SetBossPositionFromEvent(Vector3 localPosition)
	{
		masterLocalPos = localPosition;
	}

	public void DisableCinemachineCamera()
	{
		cinemachineCamera.SetActive(false);
	}

	public void DisablePlayerControls()
	{
		SettingsController.I.TogglePlayerNames(false, true);

		if (GameController.I.variables.activePlayerCount > 0)
		{
			foreach (PlayerController pc in GameController.I.variables.players)
			{
				if (pc && pc.input)
					pc.input.inputEnabled = false;
			}
		}

		// Stop all bots from doing anything
		foreach (Bot bot in GameController.I.variables.playerShip.botController.bots)
		{
			// Only active bots that have a friendly module are held still; EnablePlayerControls
			// releases them with the same test.
			if (bot.gameObject.activeInHierarchy && bot.friendlyModule)
			{
				bot.friendlyModule.shouldStayStill = true;
			}
		}
	}

	public void EnablePlayerControls()
	{
		if (GameController.I.variables.activePlayerCount > 0)
		{
			foreach (PlayerController pc in GameController.I.variables.players)
			{
				if (pc && pc.input)
					pc.input.inputEnabled = true;
			}
		}
		foreach (Bot bot in GameController.I.variables.playerShip.botController.bots)
		{
			if (bot.gameObject.activeInHierarchy && bot.friendlyModule)
			{
				bot.friendlyModule.shouldStayStill = false;
			}
		}

		// The engines are switched off as controls come back, so players take over with the ship's
		// engines off.
		if (turnOffShipEngines)
		{
			foreach (Engine engine in GameController.I.variables.captainsChair.engines)
			{
				engine.ChangeMode(Engine.Mode.off);
			}
		}

		SettingsController.I.TogglePlayerNames(true, true);
	}

	private void NetworkingClient_EventReceived(EventData obj)
	{
		// Other event codes are ignored; this payload is read as an object[] whose first element
		// is a Vector3.
		if (obj.Code == NetworkingController.I.bossSyncPosition)
		{
			object[] data = (object[])obj.CustomData;

			Vector3 vector3 = (Vector3)data[0];

			SetBossPositionFromEvent(vector3);
		}
	}

	private void OnDisable()
	{
		// Removing the handler here matches the one added in OnEnable, so a disabled cinematic no
		// longer gets events.
		PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
	}
}
