/*
 * Holds the stats of one interactable and builds randomized instances of them from the database
 * table. CreateInteractableStatsInstance finds every row whose name contains the prefab name and
 * picks one with the SeedRandom mission-rewards generator. It then reads the base values and
 * variances for the requested rarity and applies the variance with UnityEngine.Random. Integer
 * stats vary by whole steps with both bounds included; float stats vary continuously and are
 * rounded to one decimal. Overheat, charge and firing durations are copied without rarity or
 * variance.
 */
using System.Collections.Generic;
using UnityEngine;
using BansheeGz.BGDatabase;

public class InteractableStats : ScriptableObject
{
	/// <summary>
	/// Name of the chosen database row. It can differ from the prefab name, because rows are
	/// matched by substring.
	/// </summary>
	public string variationName = "";
	public string nameKey = "";
	public string descriptionKey = "";
	public InteractableSlot.Type type = InteractableSlot.Type.interactable;
	public Upgrade.Rarity rarity;
	public int maxHealth = 3;
	public float armor = 0f;
	public int capacity = 1;
	public float overheatPerClip = 0f;
	public float cooldown = 30f;
	public float chargeDuration = 0f;
	public float firingDuration = 0f;
	public float damage = 1f;

	// Check database to find the interactable stats and create an instance version with random variance for script
	public static InteractableStats CreateInteractableStatsInstance(string prefabName, Upgrade.Rarity rarity, bool randomVariance = true)
	{
		// Created before the lookup. If no row matches, null is returned instead of this instance.
		InteractableStats statsInstance = ScriptableObject.CreateInstance<InteractableStats>();
		BGEntity bgEntity = null;
		
		// These locals are the fallbacks used when no rarity branch runs. Variances stay zero
		// unless a branch runs with randomVariance true.
		int chosenMaxHealth = 3;
		int healthVariance = 0;
		int chosenCapacity = 1;
		int capacityVariance = 0;
		float chosenCooldown = 1.0f;
		float cooldownVariance = 0f;
		float chosenDamage = 1f;
		float damageVariance = 0f;
		float chosenArmor = 0f;
		float armorVariance = 0f;

		// Substring match, so a prefab named Cannon also matches a row named HeavyCannon. Every
		// match is an equally likely candidate.
		List<BG_Interactables> variations = BG_Interactables.FindEntities(delegate(BG_Interactables entity)
			{
				if(!string.IsNullOrEmpty(entity.name))
				{
					if(entity.Name.IndexOf(prefabName) != -1) return true;
					else return false;
				}
				else return false;
			}, null, null);
		
		if(variations.Count > 0)
		{
			// Randomly pick a variation based on equal chance of each one - grab the entity off this for proper settings for this object
			int chosenVariation = SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, 0, variations.Count);
			// Fetches the entity by Id. Its Index then addresses every column array read below.
			bgEntity = BG_Interactables.GetEntity(variations[chosenVariation].Id);
		}
		if(bgEntity == null)
		{
			Debug.LogError("Couldn't find any database entities for " + prefabName);
			return null;
		}

		// Store these info in the script either way
		statsInstance.nameKey = BG_Interactables._nameKey[bgEntity.Index];
		statsInstance.descriptionKey = BG_Interactables._descKey[bgEntity.Index];

		// Each branch reads the same five base columns and five variance columns for its tier.
		// Without randomVariance, the base values pass through unchanged apart from the rounding
		// below.
		if(rarity == Upgrade.Rarity.common)
		{
			chosenMaxHealth = BG_Interactables._commonHealth[bgEntity.Index];
			chosenCapacity = BG_Interactables._commonBaseCapacity[bgEntity.Index];
			chosenDamage = BG_Interactables._commonBaseDamage[bgEntity.Index];
			chosenCooldown = BG_Interactables._commonBaseCooldown[bgEntity.Index];
			chosenArmor = BG_Interactables._commonBaseArmor[bgEntity.Index];
			if(randomVariance)
			{
				healthVariance = BG_Interactables._commonHealthVariance[bgEntity.Index];
				capacityVariance = BG_Interactables._commonCapacityVariance[bgEntity.Index];
				damageVariance = BG_Interactables._commonDamageVariance[bgEntity.Index];
				cooldownVariance = BG_Interactables._commonCooldownVariance[bgEntity.Index];
				armorVariance = BG_Interactables._commonArmorVariance[bgEntity.Index];
			}
		}
		else if(rarity == Upgrade.Rarity.uncommon)
		{
			chosenMaxHealth = BG_Interactables._uncommonHealth[bgEntity.Index];
			chosenCapacity = BG_Interactables._uncommonBaseCapacity[bgEntity.Index];
			chosenDamage = BG_Interactables._uncommonBaseDamage[bgEntity.Index];
			chosenCooldown = BG_Interactables._uncommonBaseCooldown[bgEntity.Index];
			chosenArmor = BG_Interactables._uncommonBaseArmor[bgEntity.Index];
			if(randomVariance)
			{
				healthVariance = BG_Interactables._uncommonHealthVariance[bgEntity.Index];
				capacityVariance = BG_Interactables._uncommonCapacityVariance[bgEntity.Index];
				damageVariance = BG_Interactables._uncommonDamageVariance[bgEntity.Index];
				cooldownVariance = BG_Interactables._uncommonCooldownVariance[bgEntity.Index];
				armorVariance = BG_Interactables._uncommonArmorVariance[bgEntity.Index];
			}
		}
		else if(rarity == Upgrade.Rarity.rare)
		{
			chosenMaxHealth = BG_Interactables._rareHealth[bgEntity.Index];
			chosenCapacity = BG_Interactables._rareBaseCapacity[bgEntity.Index];
			chosenDamage = BG_Interactables._rareBaseDamage[bgEntity.Index];
			chosenCooldown = BG_Interactables._rareBaseCooldown[bgEntity.Index];
			chosenArmor = BG_Interactables._rareBaseArmor[bgEntity.Index];
			if(randomVariance)
			{
				healthVariance = BG_Interactables._rareHealthVariance[bgEntity.Index];
				capacityVariance = BG_Interactables._rareCapacityVariance[bgEntity.Index];
				damageVariance = BG_Interactables._rareDamageVariance[bgEntity.Index];
				cooldownVariance = BG_Interactables._rareCooldownVariance[bgEntity.Index];
				armorVariance = BG_Interactables._rareArmorVariance[bgEntity.Index];
			}
		}
		else if(rarity == Upgrade.Rarity.epic)
		{
			chosenMaxHealth = BG_Interactables._epicHealth[bgEntity.Index];
			chosenCapacity = BG_Interactables._epicBaseCapacity[bgEntity.Index];
			chosenDamage = BG_Interactables._epicBaseDamage[bgEntity.Index];
			chosenCooldown = BG_Interactables._epicBaseCooldown[bgEntity.Index];
			chosenArmor = BG_Interactables._epicBaseArmor[bgEntity.Index];
			if(randomVariance)
			{
				healthVariance = BG_Interactables._epicHealthVariance[bgEntity.Index];
				capacityVariance = BG_Interactables._epicCapacityVariance[bgEntity.Index];
				damageVariance = BG_Interactables._epicDamageVariance[bgEntity.Index];
				cooldownVariance = BG_Interactables._epicCooldownVariance[bgEntity.Index];
				armorVariance = BG_Interactables._epicArmorVariance[bgEntity.Index];
			}
		}
		else if(rarity == Upgrade.Rarity.legendary)
		{
			chosenMaxHealth = BG_Interactables._legendaryHealth[bgEntity.Index];
			chosenCapacity = BG_Interactables._legendaryBaseCapacity[bgEntity.Index];
			chosenDamage = BG_Interactables._legendaryBaseDamage[bgEntity.Index];
			chosenCooldown = BG_Interactables._legendaryBaseCooldown[bgEntity.Index];
			chosenArmor = BG_Interactables._legendaryBaseArmor[bgEntity.Index];
			if(randomVariance)
			{
				healthVariance = BG_Interactables._legendaryHealthVariance[bgEntity.Index];
				capacityVariance = BG_Interactables._legendaryCapacityVariance[bgEntity.Index];
				damageVariance = BG_Interactables._legendaryDamageVariance[bgEntity.Index];
				cooldownVariance = BG_Interactables._legendaryCooldownVariance[bgEntity.Index];
				armorVariance = BG_Interactables._legendaryArmorVariance[bgEntity.Index];
			}
		}
		else Debug.LogError("Interactable rarity not recognized");

		// These three come from shared columns, so they are the same for every rarity and are
		// never varied.
		statsInstance.overheatPerClip = BG_Interactables._overheatPerClip[bgEntity.Index];
		statsInstance.chargeDuration = BG_Interactables._chargeDuration[bgEntity.Index];
		statsInstance.firingDuration = BG_Interactables._firingDuration[bgEntity.Index];

		// Calculate and Store calculated values
		statsInstance.variationName = bgEntity.Name;
		statsInstance.rarity = rarity;
		// Integer Random.Range excludes its upper bound, so the +1 makes it inclusive. Health 5
		// with variance 2 gives 3 to 7.
		statsInstance.maxHealth = chosenMaxHealth + Random.Range(-healthVariance, healthVariance + 1);
		// Same inclusive scheme as health; a variance of zero always leaves the base capacity.
		statsInstance.capacity = chosenCapacity + Random.Range(-capacityVariance, capacityVariance + 1);
		// Float Random.Range includes both bounds. For example, cooldown 30 with variance 2.5 that
		// draws -1.37 gives 28.63, which is stored as 28.6.
		float tempCooldown = chosenCooldown + Random.Range(-cooldownVariance, cooldownVariance);
		statsInstance.cooldown = Mathf.Round(tempCooldown * 10) / 10;
		float tempDamage = chosenDamage + Random.Range(-damageVariance, damageVariance);
		statsInstance.damage = Mathf.Round(tempDamage * 10) / 10;
		float tempArmor = chosenArmor + Random.Range(-armorVariance, armorVariance);
		statsInstance.armor = Mathf.Round(tempArmor * 10) / 10;

		return statsInstance;
	}
}
