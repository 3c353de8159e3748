/*
 * Gives per-shot feedback. It optionally shakes the camera a little when the gun is on the player
 * ship, and optionally rumbles the controller of the player using the gun. Continuous-fire guns
 * get a long rumble started here, which ToggleContinuousRumble later stops.
 */
using UnityEngine;

public class GunRumbleOnFire : MonoBehaviour
{
	[Header("Camera Shake")]
	[Tooltip("Whether firing causes the camera to shake (only if on player's ship)")]
	[SerializeField]
	private bool shakeCameraOnFire = false;

	[Header("Controller Rumble")]
	[Tooltip("Whether firing causes the player's controller to rumble")]
	[SerializeField]
	private bool rumbleControllerOnFire = false;
	[Tooltip("Level of rumble on fire if rumble is enabled")]
	[SerializeField]
	private PlayerInputController.RumbleIntensity rumbleIntensity = PlayerInputController.RumbleIntensity.low;
	[Tooltip("How long the rumble lasts if rumble is enabled")]
	[SerializeField]
	private PlayerInputController.RumbleDuration rumbleDuration = PlayerInputController.RumbleDuration.low;

	private Gun _gun;
	private Gun gun
	{
		get
		{
			// Looked up on first use and cached after that.
			if(_gun == null) _gun = GetComponent<Gun>();
			return _gun;
		}
	}

	public void ShakeAndRumble()
	{
		if(shakeCameraOnFire && gun.ship && gun.ship.shipType == Ship.Type.playerShip)
		{
			GameController.I.variables.cam.ShakeCamera(CameraController.ShakeType.small);
		}
		if(rumbleControllerOnFire && gun.characterUsingObject)
		{
			PlayerController player = gun.characterUsingObject as PlayerController;
			// Only player characters have a controller to rumble, so other users of the gun are
			// skipped.
			if(player is PlayerController)
			{
				// Single-shot guns get a rumble of the configured length. Continuous-fire guns
				// start one with a 20-second custom duration that ToggleContinuousRumble(false)
				// must stop.
				if(gun.continuousFire == null) player.input.RumbleController(rumbleIntensity, rumbleDuration, 0);
				else ToggleContinuousRumble(true, player);
			}
		}
	}

	public void ToggleContinuousRumble(bool on, PlayerController player)
	{
		// With rumble disabled, both starting and stopping are skipped.
		if(!rumbleControllerOnFire) return;

		if(on)
		{
			player.input.RumbleController(rumbleIntensity, rumbleDuration, customDuration: 20f);
		}
		else player.input.StopRumble();
	}
}
