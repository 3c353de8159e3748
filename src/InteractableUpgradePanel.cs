/*
 * Drives a screen-space panel that follows an upgradeable object and lets a player carrying an
 * upgrade package choose one of three slots by holding a dialogue button. OnEnable clears the
 * radials and the applied flag, then paints the slot icons and the current stats. Each frame
 * Update projects the anchor to the screen and fills the radial of the held button. While a button
 * is held it previews the carried upgrade in that slot and shows the before and after stats from
 * UpdateToStats. Once a radial is full it hands that slot index to the parent InteractableUpgrade
 * once. Stats and slots come from the parent InteractableUpgrade and Interactable, which are found
 * lazily and cached.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InteractableUpgradePanel : MonoBehaviour
{
	#region SetupVariables
	[Header("Timing")]
	[Tooltip("How long players have to hold a button to chose an option")]
	public float choiceButtonHoldDuration = 3.0f;
	[Tooltip("When a choice is pressed (but not held), how long should toStats be visible for")]
	public float toStatsDuration = 3.0f;

	/// <summary>
	/// Alpha given to the button images in inspect-only mode; outside that mode they are fully
	/// opaque white.
	/// </summary>
	[SerializeField] private float inspectButtonAlpha = 0.05f;
	/// <summary>
	/// Added in screen pixels after the world-to-screen projection in Update.
	/// </summary>
	public Vector2 positionOffset = Vector2.zero; 

	[Header("UI Elements")]
	public Animator anim;
	/// <summary>
	/// Update reads buttonRadials[0..2] directly, so it needs at least three entries, indexed by
	/// slot number like the other UI arrays.
	/// </summary>
	public CustomButtonSprite[] buttons;
	public Image[] buttonRadials;
	/// <summary>
	/// OnEnable walks this array and uses each index on upgradeSlots, so it must not be longer than
	/// the slot list.
	/// </summary>
	public Image[] existingUpgradeIcons;
	public Image[] existingUpgradeBallBackgrounds;
	public TMP_Text[] existingUpgradeTexts;
	[SerializeField] Image intRarityPanel;
	[SerializeField] GameObject damagePanel;
	[SerializeField] GameObject cooldownPanel;
	[SerializeField] TMP_Text healthText;
	[SerializeField] TMP_Text damageText;
	[SerializeField] TMP_Text capacityText;
	[SerializeField] TMP_Text cooldownText;
	[SerializeField] GameObject armorPanel;
	[SerializeField] TMP_Text armorText;

	[Header("Localization")]
	[Tooltip("Localization key used to show 'NA' against certain stats")]
	[SerializeField] private string naKey = "na";
	[Tooltip("Letter used to represent seconds")]
	[SerializeField] private string secondsKey = "s_seconds";
	[Tooltip("Key for word that displays when slot is empty")]
	public string emptyKey = "empty";
	/// <summary>
	/// Built once with the localized seconds suffix on the first OnEnable; the empty string means
	/// it has not been built yet.
	/// </summary>
	string secondsString = "";

	[Header("Inspect UI Elements")]
	[SerializeField] private GameObject verticalDivider;

	[Header("Position")]
	public Transform upgradePanelPosition;

	[Header("Debug")]
	[ReadOnly] public bool upgradeApplied;
	/// <summary>
	/// When set, Update skips both the hold handling and the applying branch, so the panel only
	/// displays.
	/// </summary>
	[ReadOnly] public bool inspectOnly;
	InteractableUpgrade _interactableUpgrade;
	Interactable _interactable;
	[HideInInspector] public Camera cam;

	//Timers
	public float hideToStatsTimer;
	#endregion


	public virtual void OnEnable()
	{
		cam = Camera.main;
		if (secondsString == "")
		{
			secondsString = "<color=white><size=12>" + LocalizationController.I.GetLocalizedValue(secondsKey) + "</color></size>";
		}
		upgradeApplied = false;
		ResetRadials();
		// Slot descriptions and the rarity colour are only refreshed when at least three slots
		// exist. Otherwise they keep whatever they last showed.
		if (interactableUpgrade && interactableUpgrade.upgradeSlots.Length >= 3)
		{
			if (interactableUpgrade.interactableStats != null)
			{
				intRarityPanel.color = GameController.I.upgradeC.GetUpgradeColor(interactableUpgrade.interactableStats.rarity);
				intRarityPanel.gameObject.SetActive(true);
			}
			for (int i = 0; i < existingUpgradeIcons.Length; i++)
			{
				UpdateUpgradeSlotDescription(i, interactableUpgrade.upgradeSlots[i].currentUpgradeInSlot);
			}
		}
		// Stats are repainted every time the panel is enabled, so values changed while it was
		// hidden show up at once.
		UpdateFromStats();
		ToggleDamageOrCooldown();
	}

	public virtual void Update()
	{
		if (interactableUpgrade == null) { return; }

		if (cam && upgradePanelPosition)
		{
			// WorldToScreenPoint gives screen pixels, so the panel is placed in screen space over
			// the anchor transform.
			transform.position = RectTransformUtility.WorldToScreenPoint(cam, upgradePanelPosition.position) + positionOffset;
		}

		// Image.fillAmount is clamped to 0..1, so a full radial reads exactly 1. While all three
		// radials are below 1, input is handled. Once any reaches 1, control falls to the applying
		// branch instead.
		if (!inspectOnly && buttonRadials[0].fillAmount < 1 && buttonRadials[1].fillAmount < 1 && buttonRadials[2].fillAmount < 1)
		{
			// A value of -1 means no button was held this frame, which lets every radial drain and
			// the current stats return.
			int hoveredOverIndex = -1;
			Upgrade upgradeBeingHeld = null;

			// upgradeBeingHeld stays null if there is no player, no carried package, or no
			// UpgradePackage on it. In that case no radial can fill.
			if (interactableUpgrade.playerUpgradingInteractable && interactableUpgrade.playerUpgradingInteractable.packageBeingCarried)
			{
				UpgradePackage up = interactableUpgrade.playerUpgradingInteractable.packageBeingCarried.GetComponent<UpgradePackage>();
				if (up != null)
				{
					upgradeBeingHeld = up.upgrade;
				}
			}

			if (upgradeBeingHeld != null)
			{
				// Checked as an if/else chain, so only the first held button of the three counts
				// each frame.
				if (interactableUpgrade.playerUpgradingInteractable.input.dialogue1Hold)
				{
					// Previews the swap: the stats compare against slot 0's installed upgrade
					// being replaced, and the slot icon shows the carried upgrade.
					UpdateToStats(interactableUpgrade.upgradeSlots[0].currentUpgradeInSlot);
					UpdateUpgradeSlotDescription(0, upgradeBeingHeld);
					if (anim)
						anim.SetBool("showToStats", true);
					hideToStatsTimer = 0;
					// At 60 fps with a 3 s hold, each frame adds 1/180.
					buttonRadials[0].fillAmount += Time.deltaTime / choiceButtonHoldDuration;
					hoveredOverIndex = 0;
				}

				else if (interactableUpgrade.playerUpgradingInteractable.input.dialogue2Hold)
				{
					UpdateToStats(interactableUpgrade.upgradeSlots[1].currentUpgradeInSlot);
					UpdateUpgradeSlotDescription(1, upgradeBeingHeld);
					if (anim)
						anim.SetBool("showToStats", true);
					hideToStatsTimer = 0;
					buttonRadials[1].fillAmount += Time.deltaTime / choiceButtonHoldDuration;
					hoveredOverIndex = 1;
				}

				else if (interactableUpgrade.playerUpgradingInteractable.input.dialogue3Hold)
				{
					UpdateToStats(interactableUpgrade.upgradeSlots[2].currentUpgradeInSlot);
					UpdateUpgradeSlotDescription(2, upgradeBeingHeld);
					if (anim)
						anim.SetBool("showToStats", true);
					hideToStatsTimer = 0;
					buttonRadials[2].fillAmount += Time.deltaTime / choiceButtonHoldDuration;
					hoveredOverIndex = 2;
				}
			}


			// Each radial not held this frame drains and its icon falls back to the installed
			// upgrade. This undoes the preview as soon as the button is let go.
			if (hoveredOverIndex != 0)
			{
				buttonRadials[0].fillAmount -= Time.deltaTime / (choiceButtonHoldDuration / 5);
				UpdateUpgradeSlotDescription(0, interactableUpgrade.upgradeSlots[0].currentUpgradeInSlot);
			}

			if (hoveredOverIndex != 1)
			{
				buttonRadials[1].fillAmount -= Time.deltaTime / (choiceButtonHoldDuration / 5);
				UpdateUpgradeSlotDescription(1, interactableUpgrade.upgradeSlots[1].currentUpgradeInSlot);
			}

			if (hoveredOverIndex != 2)
			{
				buttonRadials[2].fillAmount -= Time.deltaTime / (choiceButtonHoldDuration / 5);
				UpdateUpgradeSlotDescription(2, interactableUpgrade.upgradeSlots[2].currentUpgradeInSlot);
			}

			// With nothing held the texts go back to current stats, but the showToStats animation
			// stays until hideToStatsTimer runs out.
			if (hoveredOverIndex == -1)
			{
				UpdateFromStats();
			}

		}
		else if (!upgradeApplied && !inspectOnly)
		{
			// Set before applying, so later frames, where the radial is still full, never apply a
			// second time.
			upgradeApplied = true;
			// Slot 0 is checked first, then 1, then 2; only one slot receives the package.
			if (buttonRadials[0].fillAmount >= 1)
			{
				interactableUpgrade.PutUpgradePackageInHolder(0);
			}

			else if (buttonRadials[1].fillAmount >= 1)
			{
				interactableUpgrade.PutUpgradePackageInHolder(1);
			}

			else if (buttonRadials[2].fillAmount >= 1)
			{
				interactableUpgrade.PutUpgradePackageInHolder(2);
			}
		}

		// Clamped so the timer stops at toStatsDuration. With 3 s, the to-stats view hides 3 s
		// after the last held frame.
		hideToStatsTimer = Mathf.Clamp(hideToStatsTimer + Time.deltaTime, 0, toStatsDuration);
		if (hideToStatsTimer >= toStatsDuration && anim)
		{
			anim.SetBool("showToStats", false);
		}
	}

	/// <summary>
	/// Looks up the component on this object or its parents on first use and caches it. A missing
	/// component is looked up again on every access, and Update returns early while it is null.
	/// </summary>
	public InteractableUpgrade interactableUpgrade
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

	Interactable interactable
	{
		get
		{
			if (_interactable == null)
			{
				_interactable = GetComponentInParent<Interactable>();
			}
			return _interactable;
		}
	}

	/// <summary>
	/// Empties every radial so a re-enabled panel starts with no progress.
	/// </summary>
	void ResetRadials()
	{
		for (int i = 0; i < buttonRadials.Length; i++)
		{
			buttonRadials[i].fillAmount = 0;
		}
	}


	/// <summary>
	/// When turned on, the upgrade panel will show the type and rarity of the existing upgrade in the slot, rather than the new upgrade
	/// </summary>
	/// <param name="inspectMode"></param>
	public void ToggleInspectOnly(bool inspectMode)
	{
		// Each button needs an Image component, which is tinted white and dimmed to
		// inspectButtonAlpha in inspect mode.
		for (int i = 0; i < buttons.Length; i++)
		{
			Color c = Color.white;
			if (inspectMode)
			{
				c.a = inspectButtonAlpha;
			}
			buttons[i].GetComponent<Image>().color = c;
		}
		if (verticalDivider)
		{
			verticalDivider.SetActive(!inspectMode);
		}
		// Update reads this flag every frame, so the change takes effect on the next frame.
		inspectOnly = inspectMode;
	}

	/// <summary>
	/// Updates the displayed upgrade type and rarity of an upgrade slot.
	/// </summary>
	/// <param name="slotIndex">Index of the upgrade slot to be updated</param>
	/// <param name="toUpgrade">Upgrade to be displayed</param>
	public void UpdateUpgradeSlotDescription(int slotIndex, Upgrade toUpgrade)
	{
		// Stops with an error log when the index is past the slot list or the slot is null; the UI
		// arrays themselves are not bounds-checked.
		if (interactableUpgrade.upgradeSlots.Length <= slotIndex || interactableUpgrade.upgradeSlots[slotIndex] == null)
		{
			Debug.LogError("Trying to list an upgrade without a slot: " + slotIndex);
			return;
		}

		// Opaque white shows the icon in its own colours; the empty case sets alpha to 0 to hide
		// the icon without clearing its sprite.
		Color transparent = Color.white;

		if (toUpgrade)
		{
			existingUpgradeIcons[slotIndex].sprite = GameController.I.upgradeC.GetUpgradeSprite(toUpgrade.type);
			existingUpgradeIcons[slotIndex].color = transparent;
			existingUpgradeBallBackgrounds[slotIndex].color = GameController.I.upgradeC.GetUpgradeColor(toUpgrade.rarity);
			existingUpgradeBallBackgrounds[slotIndex].gameObject.SetActive(true);
			existingUpgradeTexts[slotIndex].text = GameController.I.upgradeC.GetUpgradeLabel(toUpgrade).ToUpper();
		}
		else
		{
			transparent.a = 0;

			existingUpgradeIcons[slotIndex].color = transparent;
			existingUpgradeBallBackgrounds[slotIndex].gameObject.SetActive(false);
			// An empty slot shows the localized empty word in upper case and hides the rarity
			// background.
			existingUpgradeTexts[slotIndex].text = LocalizationController.I.GetLocalizedValue(emptyKey).ToUpper();
		}
	}

	/// <summary>
	/// Displays either the damage or cooldown panel depending on if the fish can be upgraded with that type of upgrade
	/// </summary>
	void ToggleDamageOrCooldown()
	{
		// Both panels are hidden first so that at most one shows; damage wins if the object
		// accepts both upgrade types.
		cooldownPanel.SetActive(false);
		damagePanel.SetActive(false);

		if (interactableUpgrade.CheckIfCanAcceptUpgrade(Upgrade.Type.damage))
		{
			damagePanel.SetActive(true);
		}
		else if (interactableUpgrade.CheckIfCanAcceptUpgrade(Upgrade.Type.cooldown))
		{
			cooldownPanel.SetActive(true);
		}
	}

	/// <summary>
	/// Shows current values. A stat gets a number only if the object accepts that upgrade type and
	/// the value is positive; otherwise it gets the localized NA text, and for armor the panel is
	/// hidden instead.
	/// </summary>
	public virtual void UpdateFromStats()
	{
		//HEALTH
		if (interactable.interactableHealth && interactableUpgrade.CheckIfCanAcceptUpgrade(Upgrade.Type.health))
		{
			healthText.text = interactable.interactableUpgrade.maxHealth.ToString();
			if (interactableUpgrade.currentHealthModifier > 1)
			{
				healthText.color = Color.green;
			}
		}
		else
		{
			healthText.text = LocalizationController.I.GetLocalizedValue(naKey);
		}


		//DAMAGE
		float rawDamage = Mathf.Round(interactableUpgrade.damage * 10) / 10;
		// Rounded to one decimal first, e.g. 12.345 gives 123.45, then 123, then 12.3; anything
		// under 0.05 rounds to 0 and shows NA.
		if (rawDamage > 0 && interactableUpgrade.CheckIfCanAcceptUpgrade(Upgrade.Type.damage))
		{
			damageText.text = rawDamage.ToString();
			if (interactableUpgrade.currentDamageModifier > 1)
			{
				damageText.color = Color.green;
			}
		}
		else
		{
			damageText.text = LocalizationController.I.GetLocalizedValue(naKey);
		}


		//CAPACITY
		int capacity = interactableUpgrade.capacity;
		if (capacity > 0 && interactableUpgrade.CheckIfCanAcceptUpgrade(Upgrade.Type.capacity))
		{
			capacityText.text = capacity.ToString();
			if (interactableUpgrade.currentCapacityModifier > 1)
			{
				capacityText.color = Color.green;
			}
		}
		else
		{
			capacityText.text = LocalizationController.I.GetLocalizedValue(naKey);
		}


		//COOLDOWN
		float rawCooldown = Mathf.Round(interactableUpgrade.cooldown * 10) / 10;
		if (rawCooldown > 0 && interactableUpgrade.CheckIfCanAcceptUpgrade(Upgrade.Type.cooldown))
		{
			// A lower cooldown is better, so a modifier below 1 marks the number green; the
			// seconds suffix is added outside the colour tag.
			if (interactableUpgrade.currentCooldownModifier < 1)
			{
				cooldownText.text = "<color=green>" + rawCooldown.ToString() + "</color>" + secondsString;

			}
			else
			{
				cooldownText.text = rawCooldown.ToString() + secondsString;
			}
		}
		else
		{
			cooldownText.text = LocalizationController.I.GetLocalizedValue(naKey);
		}


		//ARMOR
		float rawArmor = Mathf.Round(interactableUpgrade.armor * 10) / 10;
		// Armor hides its whole panel rather than showing NA.
		if (rawArmor > 0 && interactableUpgrade.CheckIfCanAcceptUpgrade(Upgrade.Type.armor))
		{
			armorText.text = rawArmor.ToString();
			armorPanel.SetActive(true);
		}
		else
		{
			armorPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Updates the display stats, showing what the fish stats will be if the current upgrade in the slot is swapped for the bubble
	/// </summary>
	public virtual void UpdateToStats(Upgrade upgradeBeingReplaced)
	{
		// Builds the new modifiers from the current ones. It removes the effect of the upgrade
		// being replaced, adds the carried upgrade's effect, then recomputes each stat with base
		// values and boost modifiers. Health and armor use effectMultiplier as a flat amount,
		// while damage and capacity use effectMultiplier - 1. For example, a damage modifier of
		// 1.5 with a replaced 1.2 and a carried 1.3 gives 1.5 - 0.2 + 0.3 = 1.6.
		int newHealthModifier = interactableUpgrade.currentHealthModifier;
		float newDamageModifier = interactableUpgrade.currentDamageModifier;
		int newCapacityModifier = interactableUpgrade.currentCapacityModifier;
		float newCooldownModifier = interactableUpgrade.currentCooldownModifier;
		float newArmorModifier = interactableUpgrade.currentArmorModifier;
		if (upgradeBeingReplaced != null)
		{
			if (upgradeBeingReplaced.type == Upgrade.Type.health)
			{
				newHealthModifier -= Mathf.RoundToInt(upgradeBeingReplaced.effectMultiplier);
			}
			if (upgradeBeingReplaced.type == Upgrade.Type.damage)
			{
				newDamageModifier -= (upgradeBeingReplaced.effectMultiplier - 1);
			}
			if (upgradeBeingReplaced.type == Upgrade.Type.capacity)
			{
				newCapacityModifier = Mathf.RoundToInt(newCapacityModifier - (upgradeBeingReplaced.effectMultiplier - 1));
			}
			if (upgradeBeingReplaced.type == Upgrade.Type.cooldown)
			{
				// The replaced cooldown effect is added back and the carried one subtracted below,
				// each time clamped to 0.01..1, e.g. 0.7 + 0.2 = 0.9, then 0.9 - 0.3 = 0.6.
				newCooldownModifier = Mathf.Clamp(newCooldownModifier + (upgradeBeingReplaced.effectMultiplier), 0.01f, 1f);

			}
			if (upgradeBeingReplaced.type == Upgrade.Type.armor)
			{
				newArmorModifier -= Mathf.RoundToInt(upgradeBeingReplaced.effectMultiplier);
			}
		}

		// If no player is carrying a package, it logs an error and returns before any text
		// changes.
		if (!interactableUpgrade.playerUpgradingInteractable || !interactableUpgrade.playerUpgradingInteractable.packageBeingCarried)
		{
			Debug.LogError("Trying to get upgrade toStats without player or player holding upgrade");
			return;
		}
		// Unlike Update, this does not check for a missing UpgradePackage component.
		Upgrade upgrade = interactableUpgrade.playerUpgradingInteractable.packageBeingCarried.GetComponent<UpgradePackage>().upgrade;


		if (upgrade.type == Upgrade.Type.health)
		{
			newHealthModifier += Mathf.RoundToInt(upgrade.effectMultiplier);
		}
		else if (upgrade.type == Upgrade.Type.damage)
		{
			newDamageModifier += (upgrade.effectMultiplier - 1);
		}
		else if (upgrade.type == Upgrade.Type.capacity)
		{
			newCapacityModifier += Mathf.RoundToInt((upgrade.effectMultiplier - 1));
		}
		else if (upgrade.type == Upgrade.Type.cooldown)
		{
			newCooldownModifier = Mathf.Clamp(newCooldownModifier - (upgrade.effectMultiplier), 0.01f, 1f);

		}
		else if (upgrade.type == Upgrade.Type.armor)
		{
			newArmorModifier += (upgrade.effectMultiplier);
		}


		int newHealth = Mathf.RoundToInt((interactableUpgrade.baseMaxHealth + newHealthModifier + interactable.interactableBoost.healthBoostModifier));
		float rawNewDamage = interactableUpgrade.baseDamage * newDamageModifier * interactable.interactableBoost.damageBoostModifier;
		// Rounding is for display only. The comparisons below use the raw values, so a change
		// smaller than 0.05 still colours the new number.
		float newDamage = Mathf.Round(rawNewDamage * 10) / 10;
		int newCapacity = Mathf.RoundToInt((interactableUpgrade.baseCapacity * ((newCapacityModifier) + interactable.interactableBoost.damageBoostModifier - 1)));
		float rawNewCooldown = interactableUpgrade.baseCooldown * newCooldownModifier * interactable.interactableBoost.cooldownBoostModifier;
		float newCooldown = Mathf.Round(rawNewCooldown * 10) / 10;
		float newArmor = interactableUpgrade.baseArmor + newArmorModifier + interactable.interactableBoost.armorBoostModifier;
		float newArmorRounded = Mathf.Round(newArmor * 10) / 10;
		// Goes between the current and the previewed value; when the two are equal only the
		// current value is shown.
		string separator = "<color=white> - </color>";

		//HEALTH
		if (interactableUpgrade.CheckIfCanAcceptUpgrade(Upgrade.Type.health))
		{
			int existingHealth = interactableUpgrade.maxHealth;
			string combinedHealth = "<color=white>" + existingHealth.ToString() + "</color>";
			if (existingHealth > interactable.interactableUpgrade.maxHealth)
			{
				combinedHealth = "<color=green>" + existingHealth.ToString() + "</color>";
			}
			if (newHealth > existingHealth)
			{
				combinedHealth += separator + $"<color=green>" + newHealth.ToString() + "</color>";
			}
			else if (newHealth < existingHealth)
			{
				combinedHealth += separator + $"<color=red>" + newHealth.ToString() + "</color>";
			}
			healthText.text = combinedHealth;

			float existingArmor = interactableUpgrade.armor;
			float existingArmorRounded = Mathf.Round(existingArmor * 10) / 10;
			string combinedArmor = "<color=white>" + existingArmorRounded.ToString() + "</color>";
			// Armor replaces the number with the coloured new value instead of appending it after
			// a separator.
			if (newArmor > existingArmor)
			{
				combinedArmor = $"<color=green>" + newArmorRounded.ToString() + "</color>";
			}
			else if (existingArmor > newArmor)
			{
				combinedArmor = $"<color=red>" + newArmorRounded.ToString() + "</color>";
			}
			armorText.text = combinedArmor;

			// The armor panel shows if either the current or the previewed rounded armor is
			// positive.
			if (existingArmorRounded > 0 || newArmorRounded > 0)
			{
				armorPanel.SetActive(true);
			}
			else
			{
				armorPanel.SetActive(false);
			}
		}
		else
		{
			healthText.text = LocalizationController.I.GetLocalizedValue(naKey);
		}

		//DAMAGE
		float rawOldDamage = interactableUpgrade.damage;
		float oldDamage = Mathf.Round(rawOldDamage * 10) / 10;
		string combinedDamage = "<color=white>" + oldDamage.ToString() + "</color>";
		// The current damage turns green when it is above the base damage.
		if (rawOldDamage > interactable.interactableUpgrade.baseDamage)
		{
			combinedDamage = "<color=green>" + oldDamage.ToString() + "</color>";
		}

		if (rawNewDamage > rawOldDamage)
		{
			combinedDamage += separator + $"<color=green>" + newDamage.ToString() + "</color>";
		}
		else if (rawNewDamage < rawOldDamage)
		{
			combinedDamage += separator + $"<color=red>" + newDamage.ToString() + "</color>";
		}
		damageText.text = combinedDamage;


		//CAPACITY
		int oldCapacity = interactableUpgrade.capacity;
		string combinedCapacity = "<color=white>" + oldCapacity.ToString() + "</color>";
		if (oldCapacity > interactable.interactableUpgrade.capacity)
		{
			combinedCapacity = "<color=green>" + oldCapacity.ToString() + "</color>";
		}

		if (newCapacity > oldCapacity)
		{
			combinedCapacity += separator + $"<color=green>" + newCapacity.ToString() + "</color>";
		}
		else if (newCapacity < oldCapacity)
		{
			combinedCapacity += separator + $"<color=red>" + newCapacity.ToString() + "</color>";
		}
		capacityText.text = combinedCapacity;

		//COOLDOWN
		float rawOldCooldown = interactableUpgrade.cooldown;
		float oldCooldown = Mathf.Round(rawOldCooldown * 10) / 10;
		string combinedCooldown = "<color=white>" + oldCooldown.ToString() + "</color>" + secondsString;
		if (rawOldCooldown > interactable.interactableUpgrade.cooldown)
		{
			combinedCooldown = "<color=green>" + oldCooldown.ToString() + "</color>" + secondsString;
		}
		// Cooldown is inverted: a shorter new cooldown is green and a longer one is red.
		if (rawNewCooldown < rawOldCooldown)
		{
			combinedCooldown += separator + $"<color=green>" + newCooldown.ToString() + "</color>" + secondsString;
		}
		else if (rawNewCooldown > rawOldCooldown)
		{
			combinedCooldown += separator + $"<color=red>" + newCooldown.ToString() + "</color>" + secondsString;
		}
		cooldownText.text = combinedCooldown;
	}

}
