using UnityEngine;
using FMODUnity;
using Photon.Pun;

public class ShipMoveIntoPosition : MonoBehaviourPun {
	[Header("Moving To Position")]
	[Tooltip("Does the ship move into position when spawned")]
	public bool movesIntoPosition = true;
	[SerializeField] private bool hoversAfterMoving = true;
	[Tooltip("How long the ship takes to get into position")]
	public float moveToPositionLerp = 2.5f;
	[Tooltip("Does the ship wait after being spawned before moving into position")]
	[SerializeField] private float moveToPositionDelay = 0f;
	[SerializeField] private GameObject trailParent;
	[Tooltip("Sound that plays as ship moves to position")]
	[EventRef] public string moveToPositionSound = "";
	[Tooltip("Should the background move with the ship so it appears to stay stationary as the camera moves?")]
	[SerializeField] private bool moveBackgroundWithShip = false; //Used for boss ships that appear from off screen
	[Tooltip("Should only master client run movement coroutine? Disable for ships who's position isn't synced via PhotonTransformView")]
	[SerializeField] private bool onlyMoveForMasterClient = true;
	
	[Header("Debug")]
	[Tooltip("The position the ship will move to if moving into position (default set by spawner)")]
	public Vector3 targetPosition = Vector3.zero;

	//Components
	private Ship _ship;
	private Ship ship {
		get {
			if (_ship == null) {
				_ship = GetComponent<Ship>();
			}
			return _ship;
		}
	}
	//Control coroutines
	private System.Collections.IEnumerator moveCoroutine;

	void Start () {
		if (movesIntoPosition) {
			MoveToPosition(moveToPositionDelay, false, Vector3.zero);
		}
	}

	public void MoveToPosition(float delay, bool hasCustomDestination, Vector3 customDestination) {
		// With onlyMoveForMasterClient set, only the owner runs the move and other clients get the
		// position through sync.
		if (!photonView.IsMine && onlyMoveForMasterClient) {
			return; //Movement coroutine is used to sync variables, and only master client can do that (for hacked ships we don't want the person who got the packages to override their position)
		}
		// Stops any earlier move so two coroutines never fight over the transform.
		if (moveCoroutine != null) {
			StopCoroutine(moveCoroutine);
		}
		moveCoroutine = MoveToPositionCoroutine(delay, hasCustomDestination, customDestination);
		StartCoroutine(moveCoroutine);
	}

	System.Collections.IEnumerator MoveToPositionCoroutine(float delay, bool hasCustomDestination, Vector3 customDestination) {
		Hover hover = GetComponent<Hover>();
		if (hover) {
			hover.ToggleHovering(false, false);
		}

		// The offset is taken before any yields so the background keeps its spawn-time distance
		// from the ship.
		Vector3 backgroundOffset = GameController.I.variables.background.transform.position - transform.position;
		yield return null; //Wait for other variables to set (ie: is ship spawned at 5 or 6)
		ToggleBots(false);
		yield return null; //Wait one frame so ships don't all flash in at 0,0,0 before teleporting to their final position

		//Wait for delay
		if (delay > 0f) {
			yield return new WaitForSeconds(delay);
		}
		AudioController.I.PlayOneShot(moveToPositionSound, transform, Ship.Type.none);

		//Move into position
		int safetyCheck = 0;
		float timer = 0f;
		// Each step lerps from the current position with a growing t, so the ship eases in. The
		// loop ends at t 0.9, about 0.9 x 2.5 = 2.25 s with the default duration. safetyCheck caps
		// it near 1000 frames.
		while (timer < 0.9f && safetyCheck <= 1000) {
			if (!hasCustomDestination) {
				transform.position = Vector3.Lerp(transform.position, targetPosition, timer);
			} else {
				transform.position = Vector3.Lerp(transform.position, customDestination, timer);
			}

			if (moveBackgroundWithShip) {
				GameController.I.variables.background.transform.position = transform.position + backgroundOffset;
			}

			timer += (Time.deltaTime / moveToPositionLerp);

			// Frames while paused do not count, so a long pause cannot trip the cap.
			if (Time.timeScale > 0f) {
				safetyCheck++;
			}
			if (safetyCheck > 999) {
				Debug.LogError("Ship move into position loop error");
			}

			yield return null;
		}

		//Teleport into position at the end to nullify error
		ToggleBots(true);
		if (!hasCustomDestination) {
			transform.position = targetPosition;
		} else {
			transform.position = customDestination;
		}
		if (moveBackgroundWithShip) {
			GameController.I.variables.background.transform.position = transform.position + backgroundOffset;
		}

		if (trailParent) {
			trailParent.SetActive(false);
		}

		if (hover && hoversAfterMoving) {
			hover.ToggleHovering(true, true);
		}
		// Cleared so MoveToPosition and OnDisable know no move is running.
		moveCoroutine = null;
		yield return null;
	}

	public virtual void ToggleBots(bool on) {
		//Run ship AI so enemies can follow once connected
		if (ship && ship.botController) {
			for (int i = 0; i < ship.botController.bots.Count; i++) {
				if (ship.botController.bots[i].gameObject.activeInHierarchy) {
					ship.botController.bots[i].tickEnabled = on;
					if (on) {
						// An immediate tick when turned on, so bots act right away without waiting
						// for their next tick.
						ship.botController.bots[i].Tick();
					}
					ship.botController.bots[i].TogglePathfinding(on);
				}
			}
		}
	}

	private void OnDisable() {
		// Unity stops coroutines when the object is disabled; clearing the field also keeps a
		// later MoveToPosition from stopping a dead handle.
		if (moveCoroutine != null) {
			StopCoroutine(moveCoroutine);
			moveCoroutine = null;
		}
	}
}
