/*
 * Builds an encounter lootbox's contents and hands them to the player ship's LootBoxController in
 * one SpawnOrFillLootBox call. The defensiveLootbox dialogue tag decides between offensive and
 * defensive items. Demo mode copies the matching demo item list; normal play draws shop items,
 * upgrades and mods in counts set per world. Shop items travel as names, and upgrades as parallel
 * arrays of rarity, type and effect multiplier.
 */
using System.Collections.Generic;
using UnityEngine;

public class LooboxEncounterController : MonoBehaviour {
	[Tooltip("When looking up what rarity of upgrades to spawn, what mission type should it use as a reference for this world")]
	[SerializeField]
	private Mission.Type upgradeRarityProbabilityMissionType = Mission.Type.combat_challenging;
	/// <summary>
	/// All three arrays are indexed by the world index clamped to the shop item array's length.
	/// </summary>
	[Header("Rewards")]
	[SerializeField]
	private int[] shopItemRewardsByWorldIndex;
	[SerializeField]
	private int[] upgradeRewardsByWorldIndex;
	[SerializeField]
	private int[] modRewardsByWorldIndex;
	
	private void Start () {
		if (DemoController.I.demoModeEnabled) {
			GetDemoLoot();
		} else {
			GetLoot();
		}
	}

	/// <summary>
	/// Defaults to offensive; the defensiveLootbox tag switches it to defensive.
	/// </summary>
	private ShopItem.Category GetLootboxCategory () {
		ShopItem.Category category = ShopItem.Category.offensive;

		DialogueTagRequirement defensive = new DialogueTagRequirement();
		defensive.tag = DialogueController.Tag.defensiveLootbox;
		List<DialogueTagRequirement> requirements = new List<DialogueTagRequirement> { defensive };

		if (GameController.I.dialogueC.CheckIfHasTag(requirements) == true) {
			category = ShopItem.Category.defensive;
		}

		return category;
	}

	private void GetDemoLoot () {
		List<string> shopItems = new List<string>();
		List<byte> shopItemRarities = new List<byte>();

		ShopItem.Category category = GetLootboxCategory();

		ShopItem[] itemsToChooseFrom = DemoController.I.prologueDefensiveItems;
		// Challenge mode swaps in the challenge lists; only the list matching the category is
		// added, each item at DemoController's item rarity.
		if (DemoController.I.gameMode == DemoController.Mode.challenge) {
			itemsToChooseFrom = DemoController.I.challengeDefensiveItems;
		}

		// Get defensive loot
		if (category == ShopItem.Category.defensive && itemsToChooseFrom != null && itemsToChooseFrom.Length > 0) {
			for (int i = 0; i < itemsToChooseFrom.Length; i++) {
				ShopItem shopItem = itemsToChooseFrom[i];
				shopItems.Add(shopItem.name);
				// Rarities are appended alongside names, keeping both lists index-paired.
				shopItemRarities.Add((byte)DemoController.I.itemRarity);
			}
		}

		// Get offensive loot
		itemsToChooseFrom = DemoController.I.prologueOffensiveItems;
		if (DemoController.I.gameMode == DemoController.Mode.challenge) {
			itemsToChooseFrom = DemoController.I.challengeOffensiveItems;
		}

		if (category == ShopItem.Category.offensive && itemsToChooseFrom != null && itemsToChooseFrom.Length > 0) {
			for (int i = 0; i < itemsToChooseFrom.Length; i++) {
				ShopItem shopItem = itemsToChooseFrom[i];
				shopItems.Add(shopItem.name);
				shopItemRarities.Add((byte)DemoController.I.itemRarity);
			}
		}

		if (shopItems.Count > 0) {
			LootBoxController boxController = GameController.I.variables.playerShip.GetComponent<LootBoxController>();

			string[] shopItemsArray = null;
			if (shopItems.Count > 0) {
				shopItemsArray = shopItems.ToArray();
			}
			byte[] shopItemsRaritiesArray = null;
			if (shopItemRarities.Count > 0) {
				shopItemsRaritiesArray = shopItemRarities.ToArray();
			}
			// Demo boxes carry only shop items, so the upgrade and mod arguments are null.
			boxController.SpawnOrFillLootBox(null, null, null, null, shopItemsArray, shopItemsRaritiesArray);
		}
	}

	private void GetLoot () {
		// The clamp lets the index equal the shop array's length. Each block below checks Length >
		// worldIndex first, so such a world gets nothing from that array.
		int worldIndex = Mathf.Clamp(WorldController.I.currentWorldIndex, 0, shopItemRewardsByWorldIndex.Length);

		List<string> shopItems = new List<string>();
		
		// Get shop item loot
		if (shopItemRewardsByWorldIndex != null && shopItemRewardsByWorldIndex.Length > worldIndex && shopItemRewardsByWorldIndex[worldIndex] > 0) {
			List<ShopItem> availableItems = new List<ShopItem>();
			ShopItem.Category category = GetLootboxCategory();

			for (int i = 0; i < GameController.I.shopC.allItemsInStock.Count; i++) {
				ShopItem item = GameController.I.shopC.allItemsInStock[i];
				// Availability uses the clamped index, while upgrade rarity below uses the raw
				// currentWorldIndex.
				if (item.category == category && item.CheckIfAvailableAtWorldIndex(worldIndex)) {
					availableItems.Add(item);
				}
			}

			if (availableItems.Count > 0) {
				for (int i = 0; i < shopItemRewardsByWorldIndex[worldIndex]; i++) {
					// Offensive boxes put a gun in the first slot and non-gun items in the rest,
					// so a count of 3 gives one gun and two non-guns. A non-empty scenario
					// override name replaces the random pick and repeats in every slot it covers.
					if (category == ShopItem.Category.offensive) {
						if (i == 0) {
							if (ScenarioController.I.currentScenario.offensiveGunLootOverrideItem != "") {
								shopItems.Add(ScenarioController.I.currentScenario.offensiveGunLootOverrideItem);
							} else {
								List<ShopItem> availableItemsOfType = new List<ShopItem>();
								for (int j = 0; j < availableItems.Count; j++) {
									if (availableItems[j].type == InteractableSlot.Type.gun) {
										availableItemsOfType.Add(availableItems[j]);
									}
								}

								// With no available item of the wanted kind, the slot stays empty
								// and the box holds fewer items.
								if (availableItemsOfType.Count > 0) {
									int itemIndex = SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, 0, availableItemsOfType.Count);
									shopItems.Add(availableItemsOfType[itemIndex].name);
								}
							}
						} else {
							if (ScenarioController.I.currentScenario.offensiveInteractableLootOverrideItem != "") {
								shopItems.Add(ScenarioController.I.currentScenario.offensiveInteractableLootOverrideItem);
							} else {
								List<ShopItem> availableItemsOfType = new List<ShopItem>();
								for (int j = 0; j < availableItems.Count; j++) {
									if (availableItems[j].type != InteractableSlot.Type.gun) {
										availableItemsOfType.Add(availableItems[j]);
									}
								}

								if (availableItemsOfType.Count > 0) {
									int itemIndex = SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, 0, availableItemsOfType.Count);
									shopItems.Add(availableItemsOfType[itemIndex].name);
								}
							}
						}
					} else {
						if (ScenarioController.I.currentScenario.defensiveLootOverrideItem != "") {
								shopItems.Add(ScenarioController.I.currentScenario.defensiveLootOverrideItem);
						} else {
							// Every defensive slot picks from the full list, so the same item can
							// fill several slots.
							int itemIndex = SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, 0, availableItems.Count);
							shopItems.Add(availableItems[itemIndex].name);
						}
					}
				}
			} else {
				Debug.LogError("No suitable shop items found");
			}
		}

		// Get upgrade loot
		int upgradeCount = 0;
		byte[] upgradeRarities = null;
		byte[] upgradeTypes = null;
		float[] upgradeEffectMultipliers = null;
		if (upgradeRewardsByWorldIndex != null && upgradeRewardsByWorldIndex.Length > worldIndex && upgradeRewardsByWorldIndex[worldIndex] > 0) {
			// The three arrays share a length and index, so each index describes one upgrade.
			upgradeRarities = new byte[upgradeRewardsByWorldIndex[worldIndex]];
			upgradeTypes = new byte[upgradeRewardsByWorldIndex[worldIndex]];
			upgradeEffectMultipliers = new float[upgradeRewardsByWorldIndex[worldIndex]];

			for (int i = 0; i < upgradeRewardsByWorldIndex[worldIndex]; i++) {
				Upgrade.Rarity rarity = GameController.I.upgradeC.CalculateUpgradeRarity(WorldController.I.currentWorldIndex, upgradeRarityProbabilityMissionType);
				Upgrade.Type type = GameController.I.upgradeC.CalculateUpgradeType(rarity);
				float multiplier = GameController.I.upgradeC.CalculateUpgradeStat(type, rarity);

				upgradeRarities[i] = (byte)rarity;
				upgradeTypes[i] = (byte)type;
				upgradeEffectMultipliers[i] = multiplier;
				// Ends equal to the array length, since every iteration fills a slot.
				upgradeCount++;
			}
		}

		// Get mod lootbox
		int modCount = 0;
		string[] upgradeModsArray = null;
		if (modRewardsByWorldIndex != null && modRewardsByWorldIndex.Length > worldIndex && modRewardsByWorldIndex[worldIndex] > 0) {
			upgradeModsArray = new string[modRewardsByWorldIndex[worldIndex]];

			for (int i = 0; i < modRewardsByWorldIndex[worldIndex]; i++) {
				// GetRandomMod finds no mod once every mod is active or excluded; the box then
				// holds the mods found so far.
				Mod mod = GameController.I.modC.GetRandomMod();
				if (mod == null) {
					// Trims unfilled slots so no null names are passed; for example, 3 requested
					// with 1 found gives a one-element array.
					System.Array.Resize(ref upgradeModsArray, modCount);
					break;
				}
				upgradeModsArray[i] = mod.name;
				modCount++;
			}
		}

		// Resolve loot
		if (shopItems.Count > 0 || upgradeCount > 0 || modCount > 0) {
			LootBoxController boxController = GameController.I.variables.playerShip.GetComponent<LootBoxController>();

			string[] shopItemsArray = null;
			if (shopItems.Count > 0) {
				shopItemsArray = shopItems.ToArray();
			}
			boxController.SpawnOrFillLootBox(upgradeRarities, upgradeTypes, upgradeEffectMultipliers, upgradeModsArray, shopItemsArray);
		}
	}
}
