/*
 * Tracks items collected during a collection mission and feeds the HUD scoreboard, per-player
 * payouts and mission completion. Start reparents the collection region to the player ship,
 * subscribes to mission completion and sets the target count. Callers report each change through
 * UpdateItemCounts, which completes the mission in one of two ways. A limited mission completes
 * when the target is reached; an unlimited one completes when a stopped TrubblePackage spawner has
 * at most one package left. After completion, EndCollectionMission blocks further counting and
 * hides the region.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemCollectionManager : MonoBehaviour {
	[Header("Collection Region")]
	[SerializeField]
	private Transform collectionRegion;
	[SerializeField]
	private GameObject collectionRegionIcon;

	[Header("Targets")]
	[SerializeField]
	private bool completeIfAllTargetsCollected = true;

	[Header("Debug")]
	[ReadOnly]
	public int totalItemsCollected;
	[ReadOnly]
	public int[] itemsCollectedPerPlayer = new int[4];
	[Range(0f, 1f)]
	[ReadOnly]
	public float percentageOfTargetItemsCollected;
	[ReadOnly]
	[SerializeField]
	private List<GameObject> itemsCollected = new List<GameObject>();

	/// <summary>
	/// Set once by EndCollectionMission; afterwards UpdateItemCounts ignores every call.
	/// </summary>
	private bool collectionMissionEnded;
	/// <summary>
	/// Stays 0 for unlimited missions.
	/// </summary>
	private int targetItemCount;
	private MissionScoreboard _scoreboard;
	private SpacePackageSpawner spacePackageSpawner;

	/// <summary>
	/// Resolved from the HUD on first use, then cached.
	/// </summary>
	private MissionScoreboard scoreboard {
		get {
			if (_scoreboard == null) {
				_scoreboard = GameController.I.variables.hud.minigame;
			}
			return _scoreboard;
		}
	}

	private void OnEnable () {
		// The spawner is optional; without one, the unlimited-mission completion check never
		// passes.
		spacePackageSpawner = GetComponentInParent<SpacePackageSpawner>();
	}

	private void Start () {
		if (collectionRegion) {
			// Parented under the ship's packagesParent at zero local offset and rotation, so the
			// region moves with the ship.
			collectionRegion.parent = GameController.I.variables.playerShip.packagesParent;
			collectionRegion.localPosition = Vector3.zero;
			collectionRegion.localRotation = Quaternion.identity;
		}

		GameController.I.missionC.completeMissionEvent.AddListener(EndCollectionMission);

		if (!GameController.I.missionC.currentMission.unlimitedTargetCount) {
			targetItemCount = GameController.I.missionC.currentMission.GetTargetObjectiveCount(GameController.I.variables.activePlayerCount);
		}

		scoreboard.UpdateCollectedVsTarget(totalItemsCollected, targetItemCount);
	}
	
	public void UpdateItemCounts(int itemCountIncrement, PlayerController player, GameObject itemToMarkAsCollected = null) {
		if (collectionMissionEnded) {
			return;
		}

		// Payout per item for the current player count; for example, 50 per item with 3 items
		// collected gives a player a balance of 150.
		int amountPerItemCollected = GameController.I.missionC.currentMission.objectiveCompleteRewardByPlayerCount[GameController.I.variables.activePlayerCount];

		totalItemsCollected += itemCountIncrement;
		scoreboard.UpdateCollectedVsTarget(totalItemsCollected, targetItemCount);

		if (player) {
			// Abs means a negative increment lowers the total but still raises this player's own
			// count and payout.
			itemsCollectedPerPlayer[player.playerId] += Mathf.Abs(itemCountIncrement);
			scoreboard.UpdatePlayerBalance(player.playerId, itemsCollectedPerPlayer[player.playerId] * amountPerItemCollected);

			// Assigned rather than added, so it holds the player's full running payout.
			GameController.I.walletC.rewardsDuringMission[player.playerId] = itemsCollectedPerPlayer[player.playerId] * amountPerItemCollected;
		}

		if (!GameController.I.missionC.currentMission.unlimitedTargetCount) {
			// Computed only for limited missions, where targetItemCount has been set.
			percentageOfTargetItemsCollected = Mathf.Clamp((float)totalItemsCollected / (float)targetItemCount, 0f, 1f);
		}
		
		if (itemToMarkAsCollected) {
			itemsCollected.Add(itemToMarkAsCollected);
		}

		if (!GameController.I.missionC.currentMission.unlimitedTargetCount && totalItemsCollected >= targetItemCount) {
			scoreboard.CompleteMission(true);
		} else if (GameController.I.missionC.currentMission.unlimitedTargetCount && spacePackageSpawner != null && spacePackageSpawner.packagePrefab.GetComponent<TrubblePackage>() && spacePackageSpawner.spawnPackages == false && spacePackageSpawner.packagesSpawned.Count <= 1) {
			scoreboard.CompleteMission(true);
		}
	}

	/// <summary>
	/// Idempotent; it runs when completeMissionEvent fires and disables the region and its icon.
	/// </summary>
	private void EndCollectionMission () {
		if (collectionMissionEnded) {
			return;
		}

		collectionMissionEnded = true;

		if (collectionRegion) {
			collectionRegion.gameObject.SetActive(false);
		}
		if (collectionRegionIcon) {
			collectionRegionIcon.gameObject.SetActive(false);
		}
	}

	private void OnDisable () {
		if (collectionRegion) {
			collectionRegion.gameObject.SetActive(false);
		}
		if (collectionRegionIcon) {
			collectionRegionIcon.gameObject.SetActive(false);
		}
	}
}
