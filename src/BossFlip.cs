/*
 * Switches a boss ship between a shielded side and a non-shielded side on a timer. Update fills
 * the active side's battery by deltaTime divided by that side's duration. At full charge the
 * master client sends an RPC to all clients, which swap the battery and bot targeting and start
 * the Flip coroutine. Flip resets the charge, turns the ship over flipDuration while
 * counter-rotating the cinematic controller, then applies that side's effects and clears bombs.
 * The ship's start-of-death event stops flipping for good.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.Events;
using System.Collections;

public class BossFlip : MonoBehaviourPun
{
    public enum FlipState { shielded, nonShielded};

    [Tooltip("Which side will the ship start combat on")]
    [SerializeField] private FlipState startingFlipState = FlipState.nonShielded;
	[Tooltip("How much charge should the starting side's battery begin with (to flip quicker on the first round if required)")]
	[SerializeField] private float startingChargePercent;

	[Tooltip("How much rotation will be added every time the ship flips")]
	[SerializeField] private Vector3 flippedRotationAngle = new Vector3(180, 0, 0);

	[Header("Timing")]
    [SerializeField] private float shieldedDuration = 45;
    [SerializeField] private float nonShieldedDuration = 45;
    [SerializeField] private float flipDuration = 2;
    [SerializeField] private Battery shieldedBattery;
    [SerializeField] private Battery nonShieldedBattery;

    [Header("Cameras")]
    [SerializeField] private BossCinematic cinematicController;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField] private FlipState _currentFlipState;
    [ReadOnly]
    [SerializeField] private float currentChargePercent = 0;

    private Ship ship;

    /// <summary>
    /// The battery that Update charges; ChangeFlipStateSynced swaps it.
    /// </summary>
    private Battery currentActiveBattery;

    /// <summary>
    /// Non-null while a flip runs. Update pauses charging while it is set, and a new flip or
    /// DeactivateFlipping stops it.
    /// </summary>
    private IEnumerator flipCoroutine;

    private void Start()
    {
        ship = GetComponent<Ship>();

        if (_currentFlipState == FlipState.shielded)
            currentActiveBattery = shieldedBattery;
        else if (_currentFlipState == FlipState.nonShielded)
            currentActiveBattery = nonShieldedBattery;
        else
            Debug.LogError("Shield state not recognized");

        // Only the master client sends this flip; other clients get it through the RPC.
        if(_currentFlipState != startingFlipState)
            ChangeFlipState(startingFlipState);

		if (startingChargePercent > 0)
		{
			currentChargePercent = startingChargePercent;
			currentActiveBattery.UpdateBatteryCharge(startingChargePercent);
		}

        ship.health.shipStartDeath.AddListener(DeactivateFlipping);
    }

    private void Update()
    {
        if (_currentFlipState == FlipState.shielded && flipCoroutine == null)
        {
            // For example, with shieldedDuration 45 at 60 fps, each frame adds about 0.00037, so
            // the charge reaches 1 after about 45 s.
            currentChargePercent += Time.deltaTime / shieldedDuration;
            currentActiveBattery.UpdateBatteryCharge(currentChargePercent);
        }
        else if (_currentFlipState == FlipState.nonShielded && flipCoroutine == null)
        {
            currentChargePercent += Time.deltaTime / nonShieldedDuration;
            currentActiveBattery.UpdateBatteryCharge(currentChargePercent);
        }            

        // On clients other than the master, ChangeFlipState returns early, so this check fires
        // each frame once the charge reaches 1, until the master's RPC arrives and Flip resets the
        // charge.
        if (currentChargePercent >= 1)
        {
            if (_currentFlipState == FlipState.shielded)
                ChangeFlipState(FlipState.nonShielded);
            else if (_currentFlipState == FlipState.nonShielded)
                ChangeFlipState(FlipState.shielded);
        }
    }

    public FlipState currentFlipState
    {
        get { return _currentFlipState; }
    }

    private void ChangeFlipState(FlipState toState)
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        if (_currentFlipState == toState)
        {
            Debug.LogError("Trying to flip boss to the same side it's currently on");
            return;
        }

        // The state is sent as a byte. RpcTarget.All includes the master, so every client applies
        // the change through the same method.
        photonView.RPC("ChangeFlipStateSynced", RpcTarget.All, (byte)toState);
    }

    [PunRPC]
    void ChangeFlipStateSynced(byte toStateByte)
    {
        FlipState toState = (FlipState)toStateByte;

        _currentFlipState = toState;

        if(toState == FlipState.shielded)
        {
            currentActiveBattery = shieldedBattery;

            // Enemy bots can't target the boss on its shielded side, and can again on the
            // non-shielded side.
            ship.targetableByBots = false;
		}            
        else if (toState == FlipState.nonShielded)
        {
            currentActiveBattery = nonShieldedBattery;

            ship.targetableByBots = true;
        }
        else
            Debug.LogError("Flip state not recognized");

        // A new flip cancels one in progress, and the new lerp starts from wherever the rotation
        // stopped.
        if (flipCoroutine != null)
        {
            StopCoroutine(flipCoroutine);
        }
        flipCoroutine = Flip(toState);
        StartCoroutine(flipCoroutine);
    }

    private IEnumerator Flip(FlipState toState)
    {
		// Resetting the charge before the first yield keeps Update's threshold check from firing
		// again during the flip.
		currentChargePercent = 0;
        if (toState == FlipState.shielded)
            shieldedBattery.UpdateBatteryCharge(currentChargePercent);
        else if(toState == FlipState.nonShielded)
            nonShieldedBattery.UpdateBatteryCharge(currentChargePercent);

        Quaternion startingRotation = transform.rotation;

        // The targets are absolute rotations: identity for shielded, and
        // Euler(flippedRotationAngle) for non-shielded.
        Quaternion targetRotation = Quaternion.identity;
        if (toState == FlipState.nonShielded)
        {
            targetRotation = Quaternion.Euler(flippedRotationAngle);
        }

		// Flipping to shielded makes interactables damageable and turns bots back on before the
		// rotation starts.
		if (toState == FlipState.shielded)
		{
			foreach (Interactable interactable in ship.interactables)
			{
				if (interactable.interactableHealth)
				{
					interactable.interactableHealth.canTakeDamage = true;
				}
			}

			foreach (Bot bot in ship.botController.bots)
			{
				bot.enabled = true;
			}
		}

		float timer = 0;

        while (timer < 1)
        {
            // timer goes from 0 to 1 at a rate of 1/flipDuration, so with flipDuration 2 the loop
            // lasts about 2 s. The cinematic controller gets the inverse rotation as its local
            // rotation.
            var rotateProgress = Quaternion.Lerp(startingRotation, targetRotation, timer);
            transform.rotation = rotateProgress;
            cinematicController.transform.localRotation = Quaternion.Inverse(rotateProgress);

            timer += Time.deltaTime / flipDuration;
            yield return null;
        }

        // The loop can end a little short of timer 1, so the rotation is snapped to the exact
        // target.
        if (toState == FlipState.shielded)
        {
            transform.rotation = Quaternion.identity;
        }
        else if (toState == FlipState.nonShielded)
        {
            transform.rotation = Quaternion.Euler(flippedRotationAngle);
        }

		// CONSEQUENCES Of FLIPPING TO NONSHIELD SIDE:
		if (toState == FlipState.nonShielded)
        {
            // On the non-shielded side, interactables are made damageable and then deactivated,
            // carried packages are dropped and destroyed, and every bot is disabled.
            foreach (Interactable interactable in ship.interactables)
            {
                if(interactable.interactableHealth)
                {
                    interactable.interactableHealth.canTakeDamage = true;
                }
            }

            foreach (Interactable interactable in ship.interactables)
            {
                interactable.Deactivate();
            }

			for (int i = 0; i < ship.botController.bots.Count; i++)
			{
                if (ship.botController.bots[i].packageBeingCarried)
                {
					ship.botController.bots[i].packageBeingCarried.DropAndDestroy();
				}

				ship.botController.bots[i].enabled = false;
			}
		}

        // Remove all bombs
        ship.ClearAllBombs();

        // Clearing this lets Update start charging the new side's battery.
        flipCoroutine = null;
        yield return null;
    }

	private void DeactivateFlipping()
    {
        if (flipCoroutine != null)
        {
            StopCoroutine(flipCoroutine);
        }

        // Disabling the component stops Update, so there is no more charging and no more flips.
        enabled = false;
    }
}
