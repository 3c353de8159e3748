/*
 * Drives a charge from 0 to 1 that fills or drains over the cooldown of the InteractableUpgrade
 * found on this object or a parent. The charge is mirrored to an optional Battery and radial
 * Image. ToggleCharging sets the direction and can reset the charge to empty, and
 * chargeCompleteEvent fires each time the charge reaches full.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InteractableBattery : MonoBehaviour
{
	[SerializeField]
	private Battery battery;

	[SerializeField]
	private Image radialImage;

	[Header("Debug")]
	[Tooltip("Battery charges if true, and drains if false")]
	[ReadOnly]
	[SerializeField]
	private bool shouldCharge = true;

	[ReadOnly]
	[SerializeField]
	private float _currentChargePercent;

	[SerializeField]
	private bool startChargingOnEnable = true;

	[ReadOnly]
	[SerializeField]
	private bool isFullyCharged;

	public UnityEvent chargeCompleteEvent;

	private InteractableUpgrade _interactableUpgrade;

	private void OnEnable()
	{
		if (startChargingOnEnable)
		{
			ToggleCharging(on: true, resetChargePercent: true);
		}
		else
		{
			ToggleCharging(on: false, resetChargePercent: true);
		}
	}

	private void Update()
	{
		if (shouldCharge)
		{
			if (currentChargePercent < 1f)
			{
				// With a cooldown of 4 seconds, each second adds 0.25, so an empty charge fills in
				// 4 seconds.
				currentChargePercent = Mathf.Clamp(currentChargePercent + Time.deltaTime / interactableUpgrade.cooldown, 0f, 1f);
				isFullyCharged = false;
			}
			// isFullyCharged stops the event from firing every frame while full. Draining clears
			// it, so the next fill fires the event again.
			if (currentChargePercent >= 1f && !isFullyCharged)
			{
				isFullyCharged = true;
				chargeCompleteEvent.Invoke();
			}
		}
		else
		{
			if (currentChargePercent > 0f)
			{
				currentChargePercent = Mathf.Clamp(currentChargePercent - Time.deltaTime / interactableUpgrade.cooldown, 0f, 1f);
			}
			isFullyCharged = false;
		}
	}

	private InteractableUpgrade interactableUpgrade
	{
		get
		{
			if (_interactableUpgrade == null)
			{
				_interactableUpgrade = GetComponentInParent<InteractableUpgrade>();
			}
			return _interactableUpgrade;
		}
	}

	public float currentChargePercent
	{
		get
		{
			return _currentChargePercent;
		}
		// Every write, resets included, is passed on to the battery and the radial image.
		set
		{
			_currentChargePercent = value;
			if ((bool)battery)
			{
				battery.UpdateBatteryCharge(_currentChargePercent);
			}
			if ((bool)radialImage)
			{
				radialImage.fillAmount = currentChargePercent;
			}
		}
	}

	public void ToggleCharging(bool on, bool resetChargePercent)
	{
		shouldCharge = on;
		if (resetChargePercent)
		{
			currentChargePercent = 0f;
			isFullyCharged = false;
		}
	}
}
