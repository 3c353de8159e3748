/*
 * Moves a networked map ship from its input fields and starts a mission when the ship enters an
 * active mission trigger. Each physics step turns moveVector into a Rigidbody velocity, scaled by
 * boostModifier while either hold flag is set, and turns shipMesh toward the input. On the master
 * client, a qualifying trigger entry starts the mission and turns off further triggering. After
 * resetPositionWaitDuration, it sends an RPC to every client that clears input and motion, snaps
 * the ship back to where it entered and turns triggering back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class MapShipController : MonoBehaviourPun
{
	[SerializeField]
	private GameObject shipMesh;
	[Header("Debug")]
	[ReadOnly] public Vector3 velocity;
	[ReadOnly] public Vector2 moveVector; // Based on user input
	[ReadOnly] public bool interactHold;
	[ReadOnly] public bool sprintHold;

	[SerializeField]
	private float moveSpeed = 10f; 
	[SerializeField]
	private float turnSpeed = 10f;
	[SerializeField]
	private float boostModifier = 2f;
	[SerializeField]
	private float resetPositionWaitDuration = 3f;
	[Tooltip("Whether the ship's trigger will initiate a mission when it comes into contact with a missionTrigger")]
	[SerializeField] [ReadOnly] private bool triggerEnabled = true;

	private Quaternion forward;
	private Rigidbody rb;
	private MapMissionTrigger mapMissionTrigger;
	private IEnumerator resetPositionCo;

	void Awake() {
		rb = GetComponent<Rigidbody>();
	}

	void FixedUpdate() {
		ProcessInput();
	}

	private void ProcessInput() {
		if(moveVector.magnitude > 0) {
			float targetSpeed = moveSpeed;
			if (interactHold || sprintHold)
			{
				targetSpeed = moveSpeed * boostModifier;
			}
			Vector3 tempVelocity = new Vector3(moveVector.x, 0, moveVector.y);
			// Input is clamped to length 1, so diagonal input is no faster; with moveSpeed 10,
			// boostModifier 2 held and a 0.02 step, the speed is 1 * 20 * 0.02 = 0.4.
			rb.velocity = Vector3.ClampMagnitude(tempVelocity, 1f) * targetSpeed * Time.deltaTime;
			velocity = rb.velocity;

			// Rotate Ship model
			if (velocity != Vector3.zero)
			{
				// The look direction (y, 0, -x) is the travel direction (x, 0, y) turned a quarter
				// turn about the up axis.
				Quaternion tempRotation = Quaternion.LookRotation(new Vector3(moveVector.y, 0, -moveVector.x), Vector3.up);
				shipMesh.transform.rotation = Quaternion.RotateTowards(shipMesh.transform.rotation, tempRotation, turnSpeed * Time.deltaTime);
			}
		}
		else {
			// With no input, only the displayed velocity is cleared; rb.velocity keeps its last
			// value.
			velocity = Vector3.zero;
		}
	}

	private void OnTriggerEnter(Collider collision)
	{
		// Only the master client evaluates triggers; other clients see the outcome through the
		// RPC.
		if (!PhotonNetwork.IsMasterClient) return;

		mapMissionTrigger = collision.GetComponent<MapMissionTrigger>();
		if (triggerEnabled && mapMissionTrigger != null && mapMissionTrigger.missionActive && GameController.I.missionC.currentMission == null)
		{
			mapMissionTrigger.StartMission();
			// triggerEnabled stays false until StopShipVelocitySynced runs, so no other trigger
			// can start a second mission in the meantime.
			triggerEnabled = false;

			if(resetPositionCo != null)
			{
				StopCoroutine(resetPositionCo);
			}
			resetPositionCo = StopShipVelocity();
			StartCoroutine(resetPositionCo);
		}
    }

	private IEnumerator StopShipVelocity()
    {
		// The position is captured before the wait, so the ship is sent back to where it touched
		// the trigger.
		Vector3 position = transform.position;

		if (resetPositionWaitDuration > 0f)
        {
			yield return new WaitForSeconds(resetPositionWaitDuration);
        }
		// RpcTarget.All runs the reset on the master client as well.
		photonView.RPC("StopShipVelocitySynced", RpcTarget.All, position);
		yield return null;
    }

	[PunRPC]
	private void StopShipVelocitySynced(Vector3 position)
    {
		moveVector = Vector2.zero;
		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;
		interactHold = false;
		sprintHold = false;
		transform.position = position;
		triggerEnabled = true;
    }
}
