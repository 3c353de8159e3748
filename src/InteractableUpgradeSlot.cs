/*
 * Holds one Upgrade for a parent InteractableUpgrade and shows a rarity-coloured sphere while it
 * is filled. It plays particles while a player carrying an upgrade the parent accepts stands in
 * its trigger. OnTriggerStay remembers the package and arms a countdown, and Update keeps the
 * particles on while that countdown is positive. Putting an upgrade in or taking it out makes the
 * parent recompute its modifiers.
 */
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Object that can be installed into an InteractableUpgrade. Displays certain visual effects when a nearby upgrade of the correct type is being held.
/// </summary>
public class InteractableUpgradeSlot : MonoBehaviourPun
{
	#region SetupVariables
	public MeshRenderer sphere;
	[SerializeField] ParticleSystem availableSlotVisuals;
	[Header("Materials")]
	[Tooltip("Material used when holding a common upgrade")]
	[SerializeField] Material commonMat;
	[Tooltip("Material used when holding a common upgrade")]
	[SerializeField] Material uncommonMat;
	[Tooltip("Material used when holding a common upgrade")]
	[SerializeField] Material rareMat;
	[Tooltip("Material used when holding a common upgrade")]
	[SerializeField] Material epicMat;
	[Tooltip("Material used when holding a common upgrade")]
	[SerializeField] Material legendaryMat;

	[Header("Debug")]
	[Tooltip("Stats of the upgrade currently held in this slot")]
	[SerializeField] Upgrade _currentUpgradeInSlot;

	[Tooltip("When an upgrade is placed in the slot, should it stay there? Or disappear immediately?")]
	[SerializeField] bool storeUpgrade = true;

	[Tooltip("Whether the particle effects showing players they can interact are on")]
	[ReadOnly][SerializeField] bool availableSlotVisualsAreOn;

	[Tooltip("When a player is in range, how long should the timer be reset for")]
	[SerializeField] float playerInRangeTime = 1;

	[Tooltip("How long it has been since a player carrying an upgrade of the correct type has been within the trigger")]
	[ReadOnly][SerializeField] float timeSinceSuitablePlayerInRange;

	[Tooltip("The nearby upgrade that is turning on the slot visuals")]
	[ReadOnly][SerializeField] UpgradePackage nearbyUpgradePackage;
	InteractableUpgrade _interactableUpgrade;
	Interactable _interactable;
	#endregion


	private void Update()
	{
		// ToggleAvailableSlotVisuals returns at once when the state is unchanged, so calling it
		// every frame does nothing extra. nearbyUpgradePackage is set in the same step that arms
		// the countdown.
		if (timeSinceSuitablePlayerInRange > 0)
		{
			ToggleAvailableSlotVisuals(true, nearbyUpgradePackage.upgrade.rarity);
			timeSinceSuitablePlayerInRange = Mathf.Clamp(timeSinceSuitablePlayerInRange - Time.deltaTime, 0, Mathf.Infinity);
		}
		else
		{
			ToggleAvailableSlotVisuals(false, Upgrade.Rarity.common);
		}
	}

	/// <summary>
	/// Returns the upgrade in this slot
	/// </summary>
	public Upgrade currentUpgradeInSlot
	{
		get { return _currentUpgradeInSlot; }
	}

	InteractableUpgrade interactableUpgrade
	{
		get
		{
			if (_interactableUpgrade == null)
			{
				// Searches this object and its parents, inactive ones included, and takes the
				// first match. This throws if none exists.
				_interactableUpgrade = GetComponentsInParent<InteractableUpgrade>(true)[0];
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
				_interactable = GetComponentsInParent<Interactable>(true)[0];
			}
			return _interactable;
		}
	}

	/// <summary>
	/// Stores an upgrade in this slot
	/// </summary>
	/// <param name="upgrade">Upgrade to be stored</param>
	public void PutUpgradeInSlot(Upgrade upgrade)
	{
		// Picks the sphere material by rarity; the same materials colour the particles in
		// ToggleAvailableSlotVisuals.
		if (upgrade.rarity == Upgrade.Rarity.common)
		{
			sphere.sharedMaterial = commonMat;
		}
		else if (upgrade.rarity == Upgrade.Rarity.uncommon)
		{
			sphere.sharedMaterial = uncommonMat;
		}
		else if (upgrade.rarity == Upgrade.Rarity.rare)
		{
			sphere.sharedMaterial = rareMat;
		}
		else if (upgrade.rarity == Upgrade.Rarity.epic)
		{
			sphere.sharedMaterial = epicMat;
		}
		else if (upgrade.rarity == Upgrade.Rarity.legendary)
		{
			sphere.sharedMaterial = legendaryMat;
		}
		else
		{
			Debug.LogError("Upgrade rarity not recognized");
		}
		sphere.gameObject.SetActive(true);

		_currentUpgradeInSlot = upgrade;
		// Modifiers are recomputed before the heal below, so maxHealth already includes a new
		// health upgrade.
		interactableUpgrade.UpdateUpgradeModifiers();


		//Apply additional health to fish when stored
		if (upgrade.type == Upgrade.Type.health && interactable.interactableHealth != null)
		{
			int effectAmount = Mathf.RoundToInt(upgrade.effectMultiplier);
			// The heal uses the rounded effect and is capped at maxHealth, e.g. currentHealth 8
			// with effect 2.6 adds 3 and caps 11 to a maxHealth of 10.
			interactable.interactableHealth.currentHealth = Mathf.Clamp(interactable.interactableHealth.currentHealth + effectAmount, 0, interactable.interactableUpgrade.maxHealth);
		}

		if (!storeUpgrade)
		{
			// Removal comes after the heal, so the health gained is kept even though the upgrade
			// is not stored.
			RemoveUpgradeFromSlot();
		}

		//Update the mesh of the interactable to reflect the newly added slot upgrade
		if (interactable.interactableHealth != null)
		{
			interactable.interactableHealth.ResetModelMeshes();
		}
	}

	/// <summary>
	/// Removes an upgrade from this slot
	/// </summary>
	public void RemoveUpgradeFromSlot()
	{
		_currentUpgradeInSlot = null;
		interactableUpgrade.UpdateUpgradeModifiers();
		sphere.gameObject.SetActive(false);
	}


	/// <summary>
	/// Turns on/off the particle effects that show players they can put an upgrade in this slot
	/// </summary>
	/// <param name="on">Should it be on?</param>
	/// <param name="rarity">Rarity of the upgrade near the slot</param>
	private void ToggleAvailableSlotVisuals(bool on, Upgrade.Rarity rarity)
	{
		// No change means no work, so a different rarity arriving while the particles are already
		// on keeps the old material.
		if (availableSlotVisualsAreOn == on)
		{//No change
			return;
		}
		if (on)
		{
			ParticleSystemRenderer psr = availableSlotVisuals.GetComponent<ParticleSystemRenderer>();
			if (rarity == Upgrade.Rarity.common)
			{
				psr.sharedMaterial = commonMat;
			}
			else if (rarity == Upgrade.Rarity.uncommon)
			{
				psr.sharedMaterial = uncommonMat;
			}
			else if (rarity == Upgrade.Rarity.rare)
			{
				psr.sharedMaterial = rareMat;
			}
			else if (rarity == Upgrade.Rarity.epic)
			{
				psr.sharedMaterial = epicMat;
			}
			else if (rarity == Upgrade.Rarity.legendary)
			{
				psr.sharedMaterial = legendaryMat;
			}
			else
			{
				Debug.LogError("Upgrade rarity not recognized: " + rarity);
			}

			availableSlotVisuals.Play();
		}
		else
		{
			availableSlotVisuals.Stop();
		}
		availableSlotVisualsAreOn = on;
	}

	private void OnTriggerStay(Collider other)
	{
		// Players are only checked while the particles are off. While they are on, the countdown
		// runs out and the next stay frame arms it again.
		if (other.CompareTag("Player") && !availableSlotVisualsAreOn)
		{
			PlayerController pc = other.GetComponent<PlayerController>();
			if (pc && pc.packageBeingCarried && pc.packageBeingCarried.packageType == Package.Type.upgrade)
			{
				// A packageType of upgrade is taken to mean the carried package is an
				// UpgradePackage.
				UpgradePackage up = pc.packageBeingCarried as UpgradePackage;
				if (interactableUpgrade.CheckIfCanAcceptUpgrade(up.upgrade.type))
				{
					nearbyUpgradePackage = up;
					timeSinceSuitablePlayerInRange = playerInRangeTime;
				}
			}
		}
	}
}
