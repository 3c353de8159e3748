/*
 * Spawns an encounter's rewards on the master client. In demo mode it uses fixed demo lists;
 * otherwise it rolls shop items and upgrades against the configured probabilities. Every reward
 * goes through SpawnReward. That method either queues the reward on rewardSpawnLootbox or
 * network-instantiates a package or upgrade pickup as a room object at a random spawn location,
 * passing its stats as instantiation data. RPCs sent to all clients then look the object up by its
 * view ID. Each client adds it to rewards and may attach a DebrisObject.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class EncounterLootSpawner : MonoBehaviourPun {
	[Tooltip("If rewards are to be spawned in various positions, specify the positions")]
	public Transform[] rewardSpawnLocations;
	[Tooltip("If rewards are to be spawned in a lootbox, specify the lootbox")]
	public LootBox rewardSpawnLootbox;
	/// <summary>
	/// Number of independent gun rolls; each passing draw spawns one gun-type shop item.
	/// </summary>
	[SerializeField]
	private int gunShopItemRolls = 1;
	[Range(0f, 1f)][SerializeField]
	private float gunShopItemRollProbability = 0.3f;
	[SerializeField]
	private int intShopItemRolls = 2;
	[Range(0f, 1f)][SerializeField]
	private float intShopItemRollProbability = 0.5f;
	/// <summary>
	/// Four rolls at 0.5 can give anywhere from zero to four upgrades, and each passing roll gets
	/// its own rarity.
	/// </summary>
	[SerializeField]
	private int upgradeRolls = 4;
	[Range(0f, 1f)][SerializeField]
	private float upgradeRollProbability = 0.5f;
	[Tooltip("For each upgrade spawned, set the rarity based on the probabilities for this mission type on this world index")]
	[SerializeField]
	private Mission.Type upgradeRarityMissionEquivalent = Mission.Type.combat_challenging;
	/// <summary>
	/// When set, each network-spawned reward gets a DebrisObject on every client; rewards queued on
	/// a lootbox do not.
	/// </summary>
	[SerializeField]
	private bool addDebrisComponentToRewards;
	[Header("Demo Rewards")]
	[Tooltip("Should demo shop items be whatever was rejected from the offensive/defensive lootbox choice?")]
	[SerializeField]
	private bool chooseDemoShopItemsFromRejectedLootbox = true;
	/// <summary>
	/// Spawned in demo mode on top of any rejected-lootbox items.
	/// </summary>
	[SerializeField]
	private ShopItem[] customDemoShopItems;
	/// <summary>
	/// Each entry becomes one upgrade reward of that rarity in demo mode.
	/// </summary>
	[SerializeField]
	private Upgrade.Rarity[] demoUpgrades;

	/// <summary>
	/// Filled on every client by AddToRewardsListSynced, so it lists only directly instantiated
	/// rewards, never lootbox contents.
	/// </summary>
	[Header("Debug")]
	[ReadOnly]
	public List<GameObject> rewards = new List<GameObject> { };

	/// <summary>
	/// Exactly one reward path runs; both return early on non-master clients, so only the master
	/// spawns anything.
	/// </summary>
	private void Start () {
		if (DemoController.I.demoModeEnabled) {
			SpawnDemoRewards();
		} else { 
			SpawnRewards();
		}
	}

	private void SpawnDemoRewards () {
		if (!PhotonNetwork.IsMasterClient) {
			return;
		}

		// Spawns the opposite of the chosen box: if the defensiveLootbox tag is present, the
		// offensive prologue items are spawned, otherwise the defensive ones.
		if (chooseDemoShopItemsFromRejectedLootbox == true) {
			DialogueTagRequirement defensive = new DialogueTagRequirement();
			defensive.tag = DialogueController.Tag.defensiveLootbox;
			List<DialogueTagRequirement> requirements = new List<DialogueTagRequirement> { defensive };
			
			if (GameController.I.dialogueC.CheckIfHasTag(requirements) == true) {
				for (int i = 0; i < DemoController.I.prologueOffensiveItems.Length; i++) {
					SpawnReward(DemoController.I.prologueOffensiveItems[i], null);
				}
			} else {
				for (int i = 0; i < DemoController.I.prologueDefensiveItems.Length; i++) {
					SpawnReward(DemoController.I.prologueDefensiveItems[i], null);
				}
			}
		}

		if (customDemoShopItems != null && customDemoShopItems.Length > 0) {
			for (int i = 0; i < customDemoShopItems.Length; i++) {
				SpawnReward(customDemoShopItems[i], null);
			}
		}

		if (demoUpgrades != null && demoUpgrades.Length > 0) {
			for (int i = 0; i < demoUpgrades.Length; i++) {
				// Rarity maps straight to a prefab here; SpawnReward recovers the rarity by
				// comparing the prefab against the controller's prefabs.
				SpawnReward(null, GameController.I.upgradeC.GetUpgradePrefab(demoUpgrades[i]));
			}
		}
	}

	private void SpawnRewards () {
		if (!PhotonNetwork.IsMasterClient) {
			return;
		}

		// Gun rolls, their item picks, interactable rolls and upgrade rolls all draw from the
		// currentMissionRewards generator, in this order.
		if (gunShopItemRolls > 0) {
			for (int i = 0; i < gunShopItemRolls; i++) {
				if (SeedRandom.Value(SeedRandom.Generator.currentMissionRewards) <= gunShopItemRollProbability) {
					SpawnReward(GetShopItemReward(InteractableSlot.Type.gun), null);
				}
			}
		}

		if (intShopItemRolls > 0) {
			for (int i = 0; i < intShopItemRolls; i++) {
				if (SeedRandom.Value(SeedRandom.Generator.currentMissionRewards) <= intShopItemRollProbability) {
					SpawnReward(GetShopItemReward(InteractableSlot.Type.interactable), null);
				}
			}
		}

		if (upgradeRolls > 0) {
			for (int i = 0; i < upgradeRolls; i++) {
				if (SeedRandom.Value(SeedRandom.Generator.currentMissionRewards) <= upgradeRollProbability) {
					// Each passing roll draws a rarity from the table for
					// upgradeRarityMissionEquivalent at the current world.
					Upgrade.Rarity rarity = GameController.I.upgradeC.CalculateUpgradeRarity(WorldController.I.currentWorldIndex, upgradeRarityMissionEquivalent);
					SpawnReward(null, GameController.I.upgradeC.GetUpgradePrefab(rarity));
				}
			}
		}
	}

	/// <summary>
	/// Filters in-stock items by slot type and availability at the current world, then picks one
	/// with the currentMissionRewards generator. When nothing qualifies it logs an error and
	/// returns null, which SpawnReward then rejects.
	/// </summary>
	private ShopItem GetShopItemReward (InteractableSlot.Type type) {
		ShopItem requestedShopItem = null;
		List<ShopItem> availableShopItems = new List<ShopItem>();

		if (GameController.I.shopC.allItemsInStock.Count > 0) {
			for (int i = 0; i < GameController.I.shopC.allItemsInStock.Count; i++) {
				ShopItem item = GameController.I.shopC.allItemsInStock[i];
				if (item.type == type && item.CheckIfAvailableAtWorldIndex(WorldController.I.currentWorldIndex)) {
					availableShopItems.Add(item);
				}
			}
		}

		if (availableShopItems.Count > 0) {
			int itemIndex = SeedRandom.Range(SeedRandom.Generator.currentMissionRewards, 0, availableShopItems.Count);
			requestedShopItem = availableShopItems[itemIndex];
		}

		if (requestedShopItem == null) {
			Debug.LogError("Couldn't find suitable shop item reward");
		}

		return requestedShopItem;
	}

	/// <summary>
	/// Takes exactly one of a shop item or an upgrade prefab. Passing both or neither logs an error
	/// and spawns nothing, which is what happens when GetShopItemReward finds no item.
	/// </summary>
	private void SpawnReward (ShopItem shopItem, GameObject upgradePrefab) {
		if (!PhotonNetwork.IsMasterClient) {
			return;
		}

		if ((shopItem && upgradePrefab) || (!shopItem && !upgradePrefab)) {
			Debug.LogError("Reward must be shop item or upgrade");
			return;
		}

		// Drawn from UnityEngine.Random rather than SeedRandom; the integer overload excludes the
		// upper bound, so the result is a valid index from 0 to Length - 1.
		int position = Random.Range(0, rewardSpawnLocations.Length);

		if (shopItem) {
			Upgrade.Rarity rarity = shopItem.GetRarityByWorldIndex(WorldController.I.currentWorldIndex, false);
			// Demo mode replaces the world-based rarity with uncommon.
			if (DemoController.I.demoModeEnabled) {
				rarity = Upgrade.Rarity.uncommon;
			}
			
			// The lootbox path only queues the item; both lists are appended together so their
			// indexes stay paired.
			if (rewardSpawnLootbox) {
				rewardSpawnLootbox.shopItemsToSpawn.Add(shopItem);
				rewardSpawnLootbox.shopItemSavedRarities.Add(rarity);
			} else {
				// The package prefab is chosen by rarity, and stats are generated for that rarity
				// so every client receives the same values through instantiation data.
				GameObject shopItemPackage = GameController.I.shopC.GetShopItemPackageByRarity(rarity);
				InteractableStats interactableStats = InteractableStats.CreateInteractableStatsInstance(shopItem.interactablePrefab.name, rarity, true);
				// The order and types of this array are what the package's reader gets; rarity,
				// capacity and armor are narrowed to byte.
				object[] data = new object[] {
					shopItem.name,
					(byte)rarity,
					interactableStats.maxHealth,
					(byte)interactableStats.capacity,
					interactableStats.cooldown,
					interactableStats.damage,
					(byte)interactableStats.armor
				};
				// A room object belongs to the room rather than this client; its view ID is the
				// handle other clients use to find it.
				int id = PhotonNetwork.InstantiateRoomObject(shopItemPackage.name, rewardSpawnLocations[position].position, Quaternion.identity, 0, data).GetPhotonView().ViewID;
				if (addDebrisComponentToRewards) {
					photonView.RPC("AddShipwreckObjectSynced", RpcTarget.All, id);
				}
				// Sent to All, so the master runs it too and its own rewards list stays in step
				// with everyone else's.
				photonView.RPC("AddToRewardsListSynced", RpcTarget.All, id);
			}
		} else if (upgradePrefab) {
			// Starts as common and is replaced by matching the prefab reference; an unrecognized
			// prefab logs an error and stays common.
			Upgrade.Rarity rarity = Upgrade.Rarity.common;
			if (upgradePrefab != GameController.I.upgradeC.commonUpgradePrefab) {
				if (upgradePrefab == GameController.I.upgradeC.uncommonUpgradePrefab) {
					rarity = Upgrade.Rarity.uncommon;
				} else if (upgradePrefab == GameController.I.upgradeC.rareUpgradePrefab) {
					rarity = Upgrade.Rarity.rare;
				} else if (upgradePrefab == GameController.I.upgradeC.epicUpgradePrefab) {
					rarity = Upgrade.Rarity.epic;
				} else if (upgradePrefab == GameController.I.upgradeC.legendaryUpgradePrefab) {
					rarity = Upgrade.Rarity.legendary;
				} else {
					Debug.LogError("Upgrade prefab not recognized");
				}
			}
			Upgrade upgrade = Upgrade.CreateUpgradeInstance(rarity, GameController.I.upgradeC.CalculateUpgradeType(rarity), 0f);

			if (rewardSpawnLootbox) {
				rewardSpawnLootbox.upgradesToSpawn.Add(upgrade);
			} else {
				// Upgrade pickups receive rarity and type as bytes, then the float effect
				// multiplier.
				object[] data = new object[] {
					(byte)upgrade.rarity,
					(byte)upgrade.type,
					upgrade.effectMultiplier
				};
				int id = PhotonNetwork.InstantiateRoomObject(upgradePrefab.name, rewardSpawnLocations[position].position, Quaternion.identity, 0, data).GetPhotonView().ViewID;
				if (addDebrisComponentToRewards) {
					photonView.RPC("AddShipwreckObjectSynced", RpcTarget.All, id);
				}
				photonView.RPC("AddToRewardsListSynced", RpcTarget.All, id);
			}
		}
	}

	/// <summary>
	/// Runs on every client; PhotonView.Find resolves the master's view ID to the local copy of the
	/// spawned reward.
	/// </summary>
	[PunRPC]
	private void AddShipwreckObjectSynced (int rewardPhotonID) {
		GameObject reward = PhotonView.Find(rewardPhotonID).gameObject;
		reward.AddComponent<DebrisObject>();
	}

	[PunRPC]
	private void AddToRewardsListSynced (int rewardPhotonID) {
		GameObject reward = PhotonView.Find(rewardPhotonID).gameObject;
		rewards.Add(reward);
	}
}
