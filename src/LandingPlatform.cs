/*
 * Handles the player ship landing on a platform. On Start, if the ship was hovering, hovering is
 * switched off and a coroutine eases the ship to the world origin with identity rotation. Land
 * plays the sound, opens the first hull breach animator and turns off every captain's chair
 * engine. Leave triggers the leave animation, closes the breach and restores hovering only if it
 * was on at Start.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class LandingPlatform : MonoBehaviour {
	[FMODUnity.EventRef]
	public string shipLandingSound = "";
	[SerializeField]
	private float playerShipMoveToOriginDuration = 1f;
	[SerializeField]
	private Animator anim;

	private Hover playerShipHover;
	/// <summary>
	/// Remembered from Start so Leave restores hovering only when it was active before landing.
	/// </summary>
	private bool playerShipWasHovering;

	private void Start () {
		playerShipHover = GameController.I.variables.playerShip.GetComponent<Hover>();
		if (playerShipHover) {
			playerShipWasHovering = playerShipHover.currentlyHovering;
		}

		if (playerShipWasHovering) {
			StartCoroutine(StopPlayerShipHover());
		}
	}

	private IEnumerator StopPlayerShipHover () {
		if (playerShipHover) {
			playerShipHover.ToggleHovering(false, false);
			Vector3 startingPos = playerShipHover.transform.position;
			Vector3 distance = Vector3.zero - startingPos;
			Vector3 startingRotation = playerShipHover.transform.rotation.eulerAngles;
			Vector3 rotationAmount = Vector3.zero - startingRotation;
			float timer = 0f;
			while (timer < 1f) {
				playerShipHover.transform.position = startingPos + (distance * timer);
				Quaternion rotation = Quaternion.Euler(startingRotation + (rotationAmount * timer));
				playerShipHover.transform.rotation = rotation;
				// timer runs from 0 to 1; with a duration of 2 and 0.02 s frames it grows by 0.01
				// per frame, about 100 frames.
				timer += Time.deltaTime / playerShipMoveToOriginDuration;
				yield return null;
			}
			// Snaps to the exact target, because the loop exits before applying timer = 1.
			playerShipHover.transform.position = Vector3.zero;
			playerShipHover.transform.rotation = Quaternion.identity;
		}
		yield return null;
	}

	public void Land () {
		AudioController.I.PlayOneShot(shipLandingSound, transform, Ship.Type.none);
		GameController.I.variables.shopHullBreachAnims[0].SetBool("isOpen", true);

		foreach (Engine engine in GameController.I.variables.captainsChair.engines) {
			engine.ChangeMode(Engine.Mode.off);
		}
	}

	public void Leave () {
		anim.SetTrigger("Leave");
		GameController.I.variables.shopHullBreachAnims[0].SetBool("isOpen", false);
		if (playerShipHover && playerShipWasHovering) {
			playerShipHover.ToggleHovering(true, false);
		}
	}
}
