/*
 * Drives a ship's hull health bar of two or three stacked sliders, along with the name, level and
 * health text, an optional oxygen meter and a low-health vignette. ResetSliders fills every slider
 * to max at once. UpdateSliders moves the primary slider to current health, the secondary to
 * current health plus orange damage and the optional tertiary to max minus grey damage. It does
 * this either instantly or through one coroutine per slider. Each update stops the running
 * coroutines first, so only one lerp drives each slider at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HullHealthSlider : MonoBehaviour
{
	// Public variables set in Inspector
	[SerializeField]
	private Slider primarySlider;
	[SerializeField]
	private Slider secondarySlider;
	[SerializeField]
	private Slider tertiarySlider;
	[SerializeField]
	private Text healthText;
	[SerializeField]
	private Text levelText;
	[SerializeField]
	private float slideDuration = 0.4f;
	[Header("Name")]
	[SerializeField]
	private LocalizedText nameText;
	[ReadOnly]
	[SerializeField]
	private string defaultNameKey = "enemy_ship";
	[Header("Damage Vignette")]
	[SerializeField]
	private CanvasGroup damageVignette;
	[Tooltip("The % current vs max ship health under which the vignette will appear")]
	[SerializeField]
	private float vignetteMaxHealthPercent = 0.4f;
	[Tooltip("The maximum alpha value the vignette can get to (so it's not too overpowering)")]
	[SerializeField]
	private float vignetteMaxAlpha = 0.5f;
	[Tooltip("Changing alpha values when ship gets hit can be quite jarring, so lerp vignette alpha over time for smoother transition")]
	[SerializeField]
	private float vignetteLerpDuration = 2f;
	[Header("Oxygen")]
	public OxygenMeter oxygenMeter;

	// Public variables
	[HideInInspector]
	public Vector3 startingAnchoredPosition = Vector3.zero;

	// Private variables
	private IEnumerator primarySliderCoroutine;
	private IEnumerator secondarySliderCoroutine;
	private IEnumerator tertiarySliderCoroutine;
	private IEnumerator vignetteCoroutine;
	/// <summary>
	/// Optional sibling component; when present, UpdateText passes it the ship level so it can
	/// toggle its own text.
	/// </summary>
	private Level69Nice level69Nice;

	/// <summary>
	/// Runs on every enable, so the recorded anchored position is wherever the panel sits each time
	/// it is switched on.
	/// </summary>
	void OnEnable()
	{
		// Record starting position from in the editor
		startingAnchoredPosition = GetComponent<RectTransform>().anchoredPosition;

		level69Nice = GetComponent<Level69Nice>();
	}

	public void ResetSliders(ShipHealth shipHealth)
	{
		if (shipHealth == null)
			Debug.LogError("Health slider has no ship");

		if (oxygenMeter)
		{
			oxygenMeter.shipHealth = shipHealth;
			oxygenMeter.ResetOxygen();
		}

		// Max is set before value because a Slider clamps its value to its current range.
		primarySlider.maxValue = shipHealth.maxHullHealth;
		primarySlider.value = shipHealth.maxHullHealth;

		secondarySlider.maxValue = shipHealth.maxHullHealth;
		secondarySlider.value = shipHealth.maxHullHealth;

		if (tertiarySlider)
		{
			tertiarySlider.maxValue = shipHealth.maxHullHealth;
			tertiarySlider.value = shipHealth.maxHullHealth;
		}

		UpdateText(shipHealth);
	}

	public void UpdateSliders(ShipHealth shipHealth, bool gradual = true)
	{
		if (shipHealth == null)
			Debug.LogError("Health slider has no ship");

		if (oxygenMeter && oxygenMeter.shipHealth == null)
		{
			oxygenMeter.shipHealth = shipHealth;
		}

		// Stop current coroutines
		if (primarySliderCoroutine != null)
			StopCoroutine(primarySliderCoroutine);
		if (secondarySliderCoroutine != null)
			StopCoroutine(secondarySliderCoroutine);
		if (tertiarySliderCoroutine != null)
			StopCoroutine(tertiarySliderCoroutine);

		// Update slider values
		primarySlider.maxValue = shipHealth.maxHullHealth;

		// The other sliders copy the primary range so the same health value lands at the same
		// position on each bar.
		secondarySlider.maxValue = primarySlider.maxValue;

		if (tertiarySlider)
			tertiarySlider.maxValue = primarySlider.maxValue;

		UpdateText(shipHealth);
		UpdateVignette(shipHealth);

		// Coroutines cannot start on an inactive GameObject, so a hidden bar, or a caller passing
		// gradual false, gets the final values assigned at once.
		if (gradual && gameObject.activeInHierarchy) {
			primarySliderCoroutine = LerpPrimarySlider (shipHealth);
			StartCoroutine (primarySliderCoroutine);

			secondarySliderCoroutine = LerpSecondarySlider (shipHealth);
			StartCoroutine (secondarySliderCoroutine);

			if (tertiarySlider) {
				tertiarySliderCoroutine = LerpTertiarySlider (shipHealth);
				StartCoroutine (tertiarySliderCoroutine);
			}
		} else {
			primarySlider.value = shipHealth.currentHullHealth;
			secondarySlider.value = shipHealth.currentHullHealth + shipHealth.currentOrangeDamage;

			if (tertiarySlider)
				tertiarySlider.value = shipHealth.maxHullHealth - shipHealth.currentGreyDamage;
		}
	}

	////////////////////
	/// COROUTINES

	private IEnumerator LerpPrimarySlider(ShipHealth shipHealth)
	{
		// difference is fixed at the start, so the slider moves at a constant speed and arrives in
		// slideDuration seconds: from 100 to 60 with 0.4 seconds it drops 100 per second. On the
		// frame it would overshoot, the clamp pins it exactly on the target, which lets the exact
		// float comparison end the loop.
		float difference = primarySlider.value - shipHealth.currentHullHealth;

		while (primarySlider.value != shipHealth.currentHullHealth)
		{
			primarySlider.value -= difference * (Time.deltaTime / slideDuration);

			if (difference > 0)
				primarySlider.value = Mathf.Clamp(primarySlider.value, shipHealth.currentHullHealth, shipHealth.maxHullHealth);
			else
				primarySlider.value = Mathf.Clamp(primarySlider.value, 0, shipHealth.currentHullHealth);

			yield return null;
		}

		primarySlider.value = shipHealth.currentHullHealth;
		primarySliderCoroutine = null;
		yield return null;
	}

	private IEnumerator LerpSecondarySlider(ShipHealth shipHealth)
	{
		// The target is captured once, so later changes to the ship's values wait for the next
		// UpdateSliders call.
		float target = shipHealth.currentHullHealth + shipHealth.currentOrangeDamage;
		float difference = secondarySlider.value - target;

		while (secondarySlider.value != target)
		{
			secondarySlider.value -= difference * (Time.deltaTime / slideDuration);

			if (difference > 0)
				secondarySlider.value = Mathf.Clamp(secondarySlider.value, target, shipHealth.maxHullHealth);
			else
				secondarySlider.value = Mathf.Clamp(secondarySlider.value, 0, target);

			yield return null;
		}

		secondarySlider.value = target;
		secondarySliderCoroutine = null;
		yield return null;
	}

	private IEnumerator LerpTertiarySlider(ShipHealth shipHealth)
	{
		// Same fixed-speed scheme aimed at max health minus grey damage, e.g. max 200 with 30 grey
		// damage gives 170.
		float target = shipHealth.maxHullHealth - shipHealth.currentGreyDamage;
		float difference = tertiarySlider.value - target;

		while (tertiarySlider.value != target)
		{
			tertiarySlider.value -= difference * (Time.deltaTime / slideDuration);

			if (difference > 0)
				tertiarySlider.value = Mathf.Clamp(tertiarySlider.value, target, shipHealth.maxHullHealth);
			else
				tertiarySlider.value = Mathf.Clamp(tertiarySlider.value, 0, target);

			yield return null;
		}

		tertiarySlider.value = target;
		tertiarySliderCoroutine = null;
		yield return null;
	}

	///////////////////
	/// PRIVATE METHODS

	private void UpdateText(ShipHealth shipHealth)
	{
		if (nameText)
		{
            if (shipHealth && shipHealth.ship && shipHealth.ship.faction && shipHealth.ship.faction.currentFaction != null)
            {
				nameText.key = shipHealth.ship.faction.currentFaction.nameKey;
            } 
			else
            {
                nameText.key = defaultNameKey;
            }

			nameText.UpdateLocalizedText();
		}

		// Rounding up keeps any fractional remainder visible as at least 1, so 0.3 of 150 health
		// reads "1 / 150" rather than "0 / 150".
		float currentHealthCeil = Mathf.Ceil(shipHealth.currentHullHealth);
		float maxHealthCeil = Mathf.Ceil(shipHealth.maxHullHealth);

		healthText.text = ((int)currentHealthCeil).ToString() + " / " + ((int)maxHealthCeil).ToString();

		if (levelText)
		{
			levelText.text = shipHealth.ship.shipLevel.ToString();

			if (level69Nice)
			{
				level69Nice.ToggleIfApplicable(shipHealth.ship.shipLevel);
			}
		}
	}

	private void UpdateVignette(ShipHealth shipHealth)
	{
		if (damageVignette == null)
		{
			return;
		}

		float alpha = 0f;
		// Alpha ramps linearly from 0 at vignetteMaxHealthPercent up to vignetteMaxAlpha at zero
		// health. With the defaults 0.4 and 0.5, a ship at 20 of 100 health gets (1 - 0.2/0.4) *
		// 0.5 = 0.25. At 40% or more the target is 0, so the vignette fades out.
		float maxHealthPercent = shipHealth.currentHullHealth / shipHealth.maxHullHealth;

		if (maxHealthPercent < vignetteMaxHealthPercent)
		{
			alpha = ((1f - (maxHealthPercent / vignetteMaxHealthPercent))) * vignetteMaxAlpha;
		}

		if (vignetteCoroutine != null)
			StopCoroutine(vignetteCoroutine);

		if (gameObject.activeInHierarchy)
		{
			vignetteCoroutine = LerpVignetteAlpha(alpha);
			StartCoroutine(vignetteCoroutine);
		}
	}

	IEnumerator LerpVignetteAlpha(float toValue)
	{
		float timer = 0f;
		float startingAlpha = damageVignette.alpha;
		// timer runs from 0 to 1 over vignetteLerpDuration seconds; the assignment after the loop
		// snaps to the exact target, since the last step inside the loop lands short of 1.
		float alphaDelta = toValue - startingAlpha;

		while (timer < 1f)
		{
			damageVignette.alpha = startingAlpha + (alphaDelta * timer);
			timer += Time.deltaTime / vignetteLerpDuration;
			yield return null;
		}

		damageVignette.alpha = toValue;
		vignetteCoroutine = null;
	}
}
