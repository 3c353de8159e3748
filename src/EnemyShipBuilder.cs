/*
 * Picks enemy ships for a mission and fills their slots with interactables and guns. SelectEnemies
 * draws from the mission's seeded generator, sometimes choosing two ships at scaled-down
 * difficulty and otherwise one, then stores the picks in enemiesToSpawn. It can hand them straight
 * to InstantiateEnemies. On the master client, a coroutine network-spawns each ship at a varied
 * level clamped to 1..200. AssignInteractables then shuffles the ship's slots and fills each one
 * from an override, a specific prefab or FindSuitableInteractable, which respects level ranges,
 * faction bans and an AOE gun cap. Guns also get stats whose rarity GetGunRarity lowers as the
 * ship's gun count rises.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spawnable prefab with the progress window, inclusive at both ends, in which it may be chosen;
/// the same shape serves ships and interactables.
/// </summary>
[System.Serializable]
public class ProgressRangeObject
{
    public GameObject prefab;
    [MinMaxAttribute(1, 200, ShowEditRange = true)]
    public Vector2 progressRange = new Vector2(1, 200);
    [Tooltip("Whether the ship can appear as part of a 2 enemy battle, or only on its own")]
    public bool canSpawnWithOtherShips;
    [Tooltip("Which factions can this object NOT appear for")]
    public List<ShipFaction.Faction> unavailableToFactions;
}
/// <summary>
/// A gun rarity allowed while the rarity check level lies in progressRange. When entries overlap,
/// several rarities become available and one is drawn at random.
/// </summary>
[System.Serializable]
public class RarityRangeObject
{
    public Upgrade.Rarity rarity;
    [MinMaxAttribute(1, 200, ShowEditRange = true)]
    public Vector2 progressRange = new Vector2(1, 200);
}
/// <summary>
/// The AOE gun cap for ship levels inside progressRange. GetAOEGunMaxLimit clamps levels to the
/// last entry's upper bound.
/// </summary>
[System.Serializable]
public class CountRangeObject
{
    public int count;
    [MinMaxAttribute(1, 200, ShowEditRange = true)]
    public Vector2 progressRange = new Vector2(1, 200);
}

public class EnemyShipBuilder : MonoBehaviour
{
    #region Inspector
    [Header("Enemy Ship Layouts")] // ------------------------------ 
    public ProgressRangeObject[] enemyShipSpawnRanges;
    public ProgressRangeObject[] survivalShipSpawnRanges;
    [Header("Multiple Enemies")]
    [SerializeField, Tooltip("How frequently script should try and generate multi-enemy battles"), Range(0f, 1f)] private float chanceOfMultipleEnemies = 0.5f;
    [Tooltip("What range of progress difficulty can multi-enemy battles be spawned")]
    [MinMaxAttribute(1, 200, ShowEditRange = true)]
    public Vector2 multiEnemyAvailability = new Vector2(8, 30);
    [Tooltip("If looking to spawn multiple enemies, what multiplier should be applied to each enemy's level"), Range(0f, 1f)]
    public float multiEnemyRangeMultiplier = 0.6f;
    [Header("Multi-Stage Enemies")] // ------------------------------
    [Tooltip("If parent ship has multiple stages (with one stage being fought at a time), what multiplier should be applied to each child's level"), Range(0f, 1f)]
    public float multiStageRangeMultiplier = 0.8f;

    [Header("Enemy Ship Equipment")] // ------------------------------
    public ProgressRangeObject[] interactableSpawnRanges;
    public ProgressRangeObject[] gunSpawnRanges;
    public RarityRangeObject[] gunRaritySpawnRanges;
    [Tooltip("Multipliers applied to progress level when calculating gun rarity so ships with more guns have weaker guns")]
    public float[] gunRarityModifiersByQuantity;

    public CountRangeObject[] aoeGunCountRanges;

    [Header("Debug")] // ------------------------------
    [Tooltip("Enemies that will spawn for the current mission")]
    [ReadOnly] public List<GameObject> enemiesToSpawn = new List<GameObject>();

    #endregion

    private EnemyShipFactionController factionController;
    /// <summary>
    /// Hands every ship prefab from both range lists to the network prefab pool.
    /// InstantiateCoroutine later spawns ships by prefab name.
    /// </summary>
    void Start()
    {
        List<GameObject> enemyShipsToAdd = new List<GameObject>();
        for (int i = 0; i < enemyShipSpawnRanges.Length; i++)
        {
            enemyShipsToAdd.Add(enemyShipSpawnRanges[i].prefab);
        }
        for (int i = 0; i < survivalShipSpawnRanges.Length; i++)
        {
            enemyShipsToAdd.Add(survivalShipSpawnRanges[i].prefab);
        }
        NetworkingController.I.prefabPool.AddEnemyShipsToPrefabPool(enemyShipsToAdd);
    }

    public List<GameObject> SelectEnemies(float progressionDifficulty, Mission.Type missionType, ShipFaction.Faction enemyFaction, bool instantiateImmediately)
    {
        // enemiesToSpawn is both a field and the returned list, so a caller's reference is cleared
        // and refilled by the next call.
        enemiesToSpawn.Clear();
        if (factionController == null)
        {
            factionController = GetComponent<EnemyShipFactionController>();
        }

        List<GameObject> ships = new List<GameObject>();

        ProgressRangeObject[] ranges = enemyShipSpawnRanges;
        if (missionType == Mission.Type.survival) // choose from a special progression/variety of enemies for survival
        {
            ranges = survivalShipSpawnRanges;
        }

        // For example, difficulty 20 with availability 8 to 30 and multiplier 0.6 filters pair
        // candidates at 12, while difficulty 40 never attempts a pair.
        if (SeedRandom.Value(SeedRandom.Generator.currentMission) < chanceOfMultipleEnemies && progressionDifficulty >= multiEnemyAvailability.x && progressionDifficulty <= multiEnemyAvailability.y)
        {
            float newProgressDifficulty = progressionDifficulty * multiEnemyRangeMultiplier;
            for (int i = 0; i < ranges.Length; i++)
            {
                if (ranges[i].canSpawnWithOtherShips && newProgressDifficulty >= ranges[i].progressRange.x && newProgressDifficulty <= ranges[i].progressRange.y && !ranges[i].unavailableToFactions.Contains(enemyFaction))
                {
                    ships.Add(ranges[i].prefab);
                }
            }

            if (ships.Count > 0)
            {
                // The two draws are independent, so both can land on the same prefab and the
                // battle then has two copies of one ship.
                int i = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, ships.Count);
                enemiesToSpawn.Add(ships[i]);
                int j = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, ships.Count);
                enemiesToSpawn.Add(ships[j]);

                if (instantiateImmediately)
                {
                    // The unscaled difficulty is passed on, because InstantiateCoroutine applies
                    // the multi-enemy multiplier itself once it sees more than one ship.
                    InstantiateEnemies(enemiesToSpawn, Mathf.RoundToInt(progressionDifficulty), enemyFaction);
                }

                return enemiesToSpawn;
            }
        }

        // Reached when no multi-enemy battle was rolled or no ship qualified for one. This pass
        // ignores the multi-ship filter.
        for (int i = 0; i < ranges.Length; i++)
        {
            if (progressionDifficulty >= ranges[i].progressRange.x && progressionDifficulty <= ranges[i].progressRange.y && !ranges[i].unavailableToFactions.Contains(enemyFaction))
            {
                ships.Add(ranges[i].prefab);
            }
        }

        if (ships.Count > 0)
        {
            int i = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, ships.Count);
            enemiesToSpawn.Add(ships[i]);

            if (instantiateImmediately)
            {
                InstantiateEnemies(enemiesToSpawn, Mathf.RoundToInt(progressionDifficulty), enemyFaction);
            }

            return enemiesToSpawn;
        }

        Debug.LogError("No suitable enemies found for progress level: " + progressionDifficulty + " of mission type: " + missionType + ". Spawning random ship");
        // Last resort when no range matches: any prefab from the list is picked, with faction bans
        // ignored as well as level.
        int ranNum = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, ranges.Length);
        enemiesToSpawn.Add(ranges[ranNum].prefab);
        if (instantiateImmediately)
        {
            InstantiateEnemies(enemiesToSpawn, Mathf.RoundToInt(progressionDifficulty), enemyFaction);
        }

        return enemiesToSpawn;
    }

    public void InstantiateEnemies(List<GameObject> enemyShips, int newShipBaseLevel, ShipFaction.Faction enemyFaction)
    {
        // Spawning happens on the master client only; other clients return without starting the
        // coroutine.
        if (PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
        {
            return;
        }
        StartCoroutine(InstantiateCoroutine(enemyShips, newShipBaseLevel, enemyFaction));
    }

    /// <summary>
    /// Every ship is created in the same frame, since the only yield comes after the loop.
    /// </summary>
    IEnumerator InstantiateCoroutine(List<GameObject> enemyShips, int newShipBaseLevel, ShipFaction.Faction enemyFaction)
    {
        GameSceneVariables variables = GameController.I.variables;
        if (enemyShips.Count <= 0)
        {
            Debug.LogError("Trying to spawn enemies without specifying prefabs");
        }
        for (int i = 0; i < enemyShips.Count; i++)
        {
            int shipID = 0; // id used to know which progress level trigger to pass control to when enemy is defeated

            if (enemyShips.Count == 2) // stage layouts for multi-ship battles
            {
                if (i == 0)
                {
                    shipID = 1;
                }
                else if (i == 1)
                {
                    shipID = 2;
                }
                else
                {
                    Debug.LogError("Trying to spawn more than 2 ships, don't know where to position them");
                }
            }

            Vector3 shipLocalPosition = enemyShips[i].transform.position;
            Vector3 spawnPosition = variables.enemySpawnPoint.position;
            if (GameController.I.missionC.currentMission.playerShipPosition == CameraController.ShipPosition.right) // assign different spawn position if player is in the rear
            {
                spawnPosition = variables.enemySpawnPointRear.position;
            }
            int newShipLevel = newShipBaseLevel;

            // Variance is rolled per ship. For example, base 20 with a rounded roll of 2 gives a
            // single ship level 22, while each ship of a pair gets round(20 × 0.6 + 2) = 14.
            // Results are clamped to 1..200.
            float randomVariance = Mathf.Round(SeedRandom.Range(SeedRandom.Generator.currentMission, GameController.I.progressC.combatDifficultyVariance.x, GameController.I.progressC.combatDifficultyVariance.y));
            if (enemyShips.Count > 1) // adjusting ship level for multi-stage battles
            {
                newShipLevel = Mathf.Clamp(Mathf.RoundToInt((newShipLevel * multiEnemyRangeMultiplier) + randomVariance), 1, 200);
            }
            else
            {
                newShipLevel = Mathf.Clamp(Mathf.RoundToInt(newShipLevel + randomVariance), 1, 200);
            }

            // Ship id and faction are narrowed to bytes. The prefab's own position serves as an
            // offset from the spawn point and is also sent in the data.
            object[] customInstantiationData = new object[] { (byte)shipID, (byte)enemyFaction, newShipLevel, shipLocalPosition };
            Ship ship = PhotonNetwork.InstantiateRoomObject(enemyShips[i].name, spawnPosition + shipLocalPosition, enemyShips[i].transform.rotation, 0, customInstantiationData).GetComponent<Ship>();
            // Slots are filled straight after the spawn, still on the master client.
            AssignInteractables(ship, enemyFaction);
        }

        yield return null;
    }

    public void AssignInteractables(Ship enemyShip, ShipFaction.Faction shipFaction)
	{
		if (enemyShip == null)
		{
			return;
		}

		Interactable[] interactables = enemyShip.GetComponentsInChildren<Interactable>();
		int[] photonIDs = new int[interactables.Length];
		for (int i = 0; i < interactables.Length; i++)
		{
			PhotonView view = interactables[i].GetComponent<PhotonView>();
			photonIDs[i] = view.ViewID;
		}

		InteractableSlot[] slots = enemyShip.GetComponentsInChildren<InteractableSlot>();
		if (slots.Length > 0) // shuffle slots to add some variety when adding gun classes
		{
			for (int i = 0; i < slots.Length; i++)
			{
				InteractableSlot temp = slots[i];
				// Each index swaps with a random one at or after it. This uses Unity's Random
				// rather than the mission's seeded generator, so slot order can differ even when
				// the seeded choices repeat.
				int randomIndex = Random.Range(i, slots.Length);
				slots[i] = slots[randomIndex];
				slots[randomIndex] = temp;
			}
		}

		// The sector override is nulled after its first use, so it fills only the first eligible
		// interactable slot in shuffled order. The scenario override then fills every later
		// eligible slot.
		GameObject sectorOverrideInteractable = GameController.I.sectorC.GetSectorOverrideInteractable(); // replace next interactable to spawn with sector override
		GameObject scenarioOverrideInteractable = ScenarioController.I.GetEnemyOverrideInteractable(ScenarioController.I.currentScenario);
		if (slots.Length > 0)
		{
            // Counts AOE guns placed so far, including specific and override prefabs, so
            // FindSuitableInteractable can stop offering AOE guns at the cap.
            int currentAOEGunCount = 0;

			for (int i = 0; i < slots.Length; i++)
			{
				InteractableSlot slot = slots[i];
				GameObject interactablePrefab = slot.specificInteractablePrefabToSpawnInSlot;

				// override with for the level's boss ship if it has one
				if (interactablePrefab == null && slot.type == InteractableSlot.Type.interactable)
				{
					if (sectorOverrideInteractable != null)
					{
						interactablePrefab = sectorOverrideInteractable;
						sectorOverrideInteractable = null;
					}
					else if (scenarioOverrideInteractable != null)
					{
						interactablePrefab = scenarioOverrideInteractable;
					}
				}

				// Slots that already got a specific prefab or an override skip the random choice.
				if (interactablePrefab == null)
				{
					interactablePrefab = FindSuitableInteractable(enemyShip, slot.type, shipFaction, currentAOEGunCount);
				}

				if (interactablePrefab)
				{
					Interactable interactable = interactablePrefab.GetComponent<Interactable>();
                    if (interactable.shopItem.type == InteractableSlot.Type.gun)
                    {
                        // Rarity is rolled for each gun, so guns on one ship can differ.
                        Upgrade.Rarity gunRarity = GetGunRarity(enemyShip);
                        InteractableStats startStats = InteractableStats.CreateInteractableStatsInstance(interactablePrefab.name, gunRarity, true);

						// add in sector and scenarios stat modifiers
						startStats.armor += GameController.I.sectorC.list.gunArmorMod.GetModifierPercent() - 1;
						// Armor takes the sector modifier as an offset from 1, so a modifier
						// percent of 1.2 adds 0.2. The scenario's flat enemy gun armor is then
						// added on top.
						startStats.armor += ScenarioController.I.currentScenario.enemyGunArmor;

						slot.PutInteractableInSlot(interactable.shopItem, startStats, false);
                        if (interactable.shopItem.isAOEGun)
						{
							currentAOEGunCount++;
						}
                    }
                    else
					{
                        InteractableStats.CreateInteractableStatsInstance(interactablePrefab.name, Upgrade.Rarity.common, false);
                        slot.PutInteractableInSlot(interactable.shopItem, null, false);
                    }
				}
				else
				{
					Debug.LogWarning("No suitable interactable found, leaving slot empty");
				}
			}
		}
	}

	/// <summary>
	/// Keeps prefabs whose inclusive range holds the ship's level, drops faction-barred ones, and
	/// for gun slots drops AOE guns once the count reaches the cap. One is drawn with the mission
	/// seed. If none fit, any prefab from the list is returned, ignoring level, faction and the
	/// cap.
	/// </summary>
	private GameObject FindSuitableInteractable(Ship ship, InteractableSlot.Type slotType, ShipFaction.Faction faction, int currentAOEGunCount)
	{
        int aoeGunMax = GetAOEGunMaxLimit(ship.shipLevel);
		ProgressRangeObject[] ranges = null;
		if (slotType == InteractableSlot.Type.gun)
		{
			ranges = gunSpawnRanges;
		}
		else if (slotType == InteractableSlot.Type.interactable)
		{
			ranges = interactableSpawnRanges;
		}
		else
		{
			Debug.LogError("Enemy ship interactable slot type not recognized");
		}

		List<GameObject> potentialInteractables = new List<GameObject>();
        foreach (ProgressRangeObject thisRange in ranges)
		{
			if (ship.shipLevel >= thisRange.progressRange.x && ship.shipLevel <= thisRange.progressRange.y)
			{
				if (slotType == InteractableSlot.Type.gun && thisRange.prefab.GetComponent<Interactable>().shopItem.isAOEGun && currentAOEGunCount >= aoeGunMax)
				{
					continue;
				}

				if (!thisRange.unavailableToFactions.Contains(faction))
				{
					potentialInteractables.Add(thisRange.prefab);
				}
			}
		}

		if (potentialInteractables.Count > 0)
		{
			int randomIndex = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, potentialInteractables.Count);
			return potentialInteractables[randomIndex];
		}

		Debug.LogError("No suitable interactables of type " + slotType + " found for level " + ship.shipLevel + ". Spawning random interactable");
		int ranNum = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, ranges.Length);
		return ranges[ranNum].prefab;
	}

    private int GetAOEGunMaxLimit(int progressLevel)
	{
        // Clamps the level to 1 through the last entry's upper bound, and the first matching entry
        // wins. For example, with entries 1–10 at 0 and 11–200 at 1, level 250 clamps to 200 and
        // returns 1.
        progressLevel = Mathf.Clamp(progressLevel, 1, Mathf.RoundToInt(aoeGunCountRanges[aoeGunCountRanges.Length - 1].progressRange.y));
        for (int i = 0; i < aoeGunCountRanges.Length; i++)
		{
			if (progressLevel >= aoeGunCountRanges[i].progressRange.x && progressLevel <= aoeGunCountRanges[i].progressRange.y)
			{
				return aoeGunCountRanges[i].count;
			}
		}

        Debug.LogError("Couldn't find aoe limit for level: " + progressLevel);
		return 0;
	}

    public Upgrade.Rarity GetGunRarity(Ship enemyShip)
	{
        Upgrade.Rarity selectedRarity = Upgrade.Rarity.common;

        // The check starts from the current progress level, not the ship's own level.
        float rarityCheckLevel = GameController.I.progressC.currentProgressLevel;

        int numOfGuns = 0;
        // Inactive slots count too, because of the true argument.
        InteractableSlot[] slots = enemyShip.GetComponentsInChildren<InteractableSlot>(true);
		if (slots.Length > 0) 
		{
            for (int i = 0; i < slots.Length; i++)
			{
                if (slots[i].type == InteractableSlot.Type.gun)
				{
                    numOfGuns++;
				}
			}
		}
        if (numOfGuns > 0) // adjust rarity based on how many guns this ship has
		{
            float modifier = gunRarityModifiersByQuantity[Mathf.Clamp(numOfGuns, 0, gunRarityModifiersByQuantity.Length - 1)];
            // For example, progress 40 with a 3-gun multiplier of 0.5 and a difficulty modifier of
            // 1 gives 20, and rarities whose range holds 20 become available.
            rarityCheckLevel *= modifier;
            rarityCheckLevel *= GameController.I.difficultyC.gunRarityModifier;
		}

        List<Upgrade.Rarity> availableRarities = new List<Upgrade.Rarity>();
		for (int i = 0; i < gunRaritySpawnRanges.Length; i++)
		{
			if (rarityCheckLevel >= gunRaritySpawnRanges[i].progressRange.x && rarityCheckLevel <= gunRaritySpawnRanges[i].progressRange.y)
			{
				availableRarities.Add(gunRaritySpawnRanges[i].rarity);
			}
		}

        if (availableRarities.Count > 0)
		{
            int randomIndex = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, availableRarities.Count);
            selectedRarity = availableRarities[randomIndex];
		}
        else
		{
            Debug.LogError("Couldn't find enemy gun rarity for current progress level, spawning legendary gun. Progress level: " + rarityCheckLevel);
            // When no range covers the scaled level, the gun falls back to legendary.
            selectedRarity = Upgrade.Rarity.legendary;
		}

        return selectedRarity;
	}
}
