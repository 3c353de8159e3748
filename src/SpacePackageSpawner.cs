/*
 * Spawns packages around the player ship on the master client. A timer counts up to a delay drawn
 * from the player count and difficulty, and each spawn picks a spawn area (weighted random or
 * round-robin), a random point inside it, and a prefab. SpacePackageInstantiation fills
 * packagesSpawned on every client, and that list caps how many packages can exist at once. The
 * spawner follows the ship each frame, so spawn areas move with it. Score updates go to every
 * client through an RPC. Completing the mission stops spawning, and opening the map also clears
 * packages.
 */
using System.Collections;
using System.Collections.Generic;
using TarodevController;
using UnityEngine;
using Photon.Pun;

public class SpacePackageSpawner : MonoBehaviourPun
{
    [Header("Debug")]
    public bool spawnPackages = true;
    [Header("Custom Spawning")]
    public int maxPackagesToSpawn = 30;
    /// <summary>
    /// Count is compared with maxPackagesToSpawn before every spawn. Entries are added and removed
    /// by SpacePackageInstantiation.
    /// </summary>
    public List<Package> packagesSpawned = new List<Package>();
    /// <summary>
    /// The first delay is 1 second, and a new one is drawn after every spawn.
    /// </summary>
    float spawnDelay = 1.0f;
    [SerializeField]
    float[] delayBetweenSpawnsByPlayer;
    [SerializeField]
    float initialSpawnDelay;
    [SerializeField]
    float spawnDelayVariance = 2.0f;
    [Tooltip("If spawner stops before mission end, how long before mission ends should it stop spawning")]
    [SerializeField]
    float missionEndNonSpawnDuration = 10.0f;
    [SerializeField]
    bool stopSpawningBeforeMissionEnd;

    public GameObject packagePrefab;
    public GameObject[] otherPackagePrefabs;
    [SerializeField]
    bool incrementScoreWhenPackageSpawns;
    [SerializeField]
    bool incrementScoreWhenPackageIsCollected;

    [Header("Spawn Areas")]
    [SerializeField]
    Transform[] spawnAreas;
    [Range(0.0f, 1.0f)]
    [SerializeField]
    float[] spawnAreaProbability;
    [SerializeField]
    bool selectSpawnAreasRandomly = true;
    [Tooltip("Should Y position be 0")]
    [SerializeField]
    bool lockSpawnPointsToZeroY = true;

    [Header("Incinerator Icon")]
    [SerializeField]
    bool toggleIncineratorIcon;

    [ReadOnly]
    [SerializeField]
    int currentSpawnAreaIndex = 0;

    float spawnTimer;
    ItemCollectionManager itemCollectionManager;

    private void Awake()
    {
        itemCollectionManager = GetComponentInChildren<ItemCollectionManager>();
        // Only the master sets up the timer, because only the master spawns.
        if (PhotonNetwork.IsMasterClient == false)
        {
            return;
        }
        CheckSpawnAreaProbabilities();
        // The timer starts below zero so the first spawn waits initialSpawnDelay. For example,
        // with an initial delay of 3 the timer starts at -2 and reaches 1.0 after 3 seconds.
        spawnTimer = spawnDelay - initialSpawnDelay;
    }

    private void Start()
    {
        if (toggleIncineratorIcon)
        {
            GameController.I.variables.playerShip.incinerator.arrowTooltip.ToggleTooltip(true);
        }
        GameController.I.missionC.completeMissionEvent.AddListener(HideIncineratorArrow);
        GameController.I.missionC.completeMissionEvent.AddListener(StopSpawningPackages);
        GameController.I.missionC.openMap.AddListener(HideAllPackages);
    }

    void CheckSpawnAreaProbabilities()
    {
        if (spawnAreaProbability.Length != spawnAreas.Length)
        {
            Debug.LogWarning("Not all spawn areas have been assigned probabilities");
        }
        float probabilitySum = 0.0f;
        for (int i = 0; i < spawnAreaProbability.Length; i++)
        {
            probabilitySum += spawnAreaProbability[i];
        }
        // This only warns; selection still runs with whatever weights are set.
        if (probabilitySum != 1.0f)
        {
            Debug.LogWarning("Spawn area probabilities don't add up to 1");
        }
    }

    void Update()
    {
        if (PhotonNetwork.IsMasterClient == false)
        {
            return;
        }

        // A remaining time that is positive but under the threshold turns spawning off. Nothing in
        // this class turns it back on. A duration of zero or less is ignored.
        if (stopSpawningBeforeMissionEnd &&
            GameController.I.variables.hud.minigame.durationRemaining > 0.0f &&
            GameController.I.variables.hud.minigame.durationRemaining < missionEndNonSpawnDuration)
        {
            spawnPackages = false;
        }

        if (spawnPackages)
        {
            spawnTimer += Time.deltaTime;
        }

        // The check runs even when spawning is off. The timer then stops growing, so at most one
        // spawn it had already reached can still happen once the cap allows it.
        if (spawnTimer >= spawnDelay && packagesSpawned.Count < maxPackagesToSpawn)
        {
            SpawnPackage();
            CalculateSpawnDelay();
            spawnTimer = 0.0f;
        }
    }

    /// <summary>
    /// Following the ship in LateUpdate makes the local spawn positions relative to the ship.
    /// </summary>
    private void LateUpdate()
    {
        if (GameController.I.variables && GameController.I.variables.playerShip)
        {
            transform.position = GameController.I.variables.playerShip.transform.position;
            transform.rotation = GameController.I.variables.playerShip.transform.rotation;
        }
    }

    void CalculateSpawnDelay()
    {
        // For example, an entry of 8 with variance 2 gives 6 to 10 seconds; a difficulty modifier
        // of 2 turns that into 3 to 5 seconds.
        spawnDelay = Random.Range(delayBetweenSpawnsByPlayer[GameController.I.variables.activePlayerCount] - spawnDelayVariance,
            delayBetweenSpawnsByPlayer[GameController.I.variables.activePlayerCount] + spawnDelayVariance);
        spawnDelay /= GameController.I.difficultyC.minigameObjectiveModifier;
    }

    void SpawnPackage()
    {
        if (PhotonNetwork.IsMasterClient == false)
        {
            return;
        }
        Transform spawnArea = SelectSpawnArea(selectSpawnAreasRandomly);
        // The index wraps to 0 after the last area.
        if (currentSpawnAreaIndex < spawnAreas.Length - 1)
        {
            currentSpawnAreaIndex++;
        }
        else
        {
            currentSpawnAreaIndex = 0;
        }
        Vector3 localSpawnPosition = SelectSpawnPosition(spawnArea);
        // The integer overload excludes the upper bound, so the yaw is a whole number from 0 to
        // 358.
        float randomRotationY = Random.Range(0, 359);
        Quaternion spawnRotation = Quaternion.Euler(new Vector3(0.0f, randomRotationY, 0.0f));
        int landingPointIndex = Random.Range(0, GameController.I.variables.upgradeLandingPointParent.childCount);
        GameObject prefab = packagePrefab;
        if (otherPackagePrefabs != null && otherPackagePrefabs.Length != 0)
        {
            // A draw of -1 keeps the main prefab. With two other prefabs, each of the three has a
            // one-in-three chance.
            int randomPackageIndex = Random.Range(-1, otherPackagePrefabs.Length);
            if (randomPackageIndex >= 0)
            {
                prefab = otherPackagePrefabs[randomPackageIndex];
            }
        }

        // SpacePackageInstantiation reads index 0 as this spawner's view ID.
        object[] instantiationData = { photonView.ViewID, (byte) landingPointIndex };
        // A room object belongs to the room instead of a player. The prefab name serves as the
        // resource path.
        GameObject package = PhotonNetwork.InstantiateRoomObject(prefab.name, transform.TransformPoint(localSpawnPosition), spawnRotation, 0, instantiationData);
        // The pickup listener is attached only on the master, which then broadcasts the score
        // change.
        if (incrementScoreWhenPackageIsCollected && itemCollectionManager != null)
        {
            package.GetComponent<Package>().pickupEvent.AddListener(PackageWasCollected);
        }
        if (incrementScoreWhenPackageSpawns && itemCollectionManager != null)
        {
            // -1 is passed where a player's view ID would go, so the count rises without a player
            // credited when no view has that ID.
            photonView.RPC("IncrementItemCountSynced", RpcTarget.All, -1);
        }
    }

    Transform SelectSpawnArea(bool selectAtRandom)
    {
        if (selectAtRandom)
        {
            // The draw is compared with running sums. With weights 0.2, 0.5 and 0.3, a draw of 0.6
            // passes 0.2 and stops at 0.7, selecting area 1. If the weights add up to less than
            // the draw, the code logs an error and returns null.
            float randomProbability = Random.Range(0.0f, 1.0f);
            float probabilitySum = 0.0f;
            for (int i = 0; i < spawnAreaProbability.Length; i++)
            {
                probabilitySum += spawnAreaProbability[i];
                if (randomProbability <= probabilitySum)
                {
                    return spawnAreas[i];
                }
            }
        }
        else
        {
            return spawnAreas[currentSpawnAreaIndex];
        }

        Debug.LogError("No spawn area selected");
        return null;
    }

    Vector3 SelectSpawnPosition(Transform spawnArea)
    {
        // The area's position in this spawner's space and its local scale mark a rectangle, the
        // result is then used as a local point through TransformPoint.
        Vector3 areaPosition = transform.InverseTransformPoint(spawnArea.transform.position);
        // The area's local scale sets the rectangle size. For example, an area at local x 10 with
        // scale 4 gives x between 8 and 12.
        Vector2 xRange = new Vector2(areaPosition.x - spawnArea.transform.localScale.x / 2.0f, areaPosition.x + spawnArea.transform.localScale.x / 2.0f);
        Vector2 zRange = new Vector2(areaPosition.z - spawnArea.transform.localScale.z / 2.0f, areaPosition.z + spawnArea.transform.localScale.z / 2.0f);
        float yValue = 0.0f;
        if (!lockSpawnPointsToZeroY)
        {
            yValue = areaPosition.y;
        }
        float xValue = Random.Range(xRange.x, xRange.y);
        float zValue = Random.Range(zRange.x, zRange.y);
        return new Vector3(xValue, yValue, zValue);
    }

    IEnumerator GrowPackage(Transform package)
    {
        package.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        package.gameObject.SetActive(true);

        float scaleEffectDuration = 0.5f;
        float growTimer = 0.0f;
        while (growTimer < 1.0f)
        {
            package.localScale = Vector3.one * growTimer;
            growTimer += Time.deltaTime / scaleEffectDuration;
            yield return null;
        }
        package.localScale = Vector3.one;
        yield return null;
    }

    /// <summary>
    /// Runs on every client, so each client's own manager adds one to its count.
    /// </summary>
    [PunRPC]
    void IncrementItemCountSynced(int playerPhotonID)
    {
        PhotonView playerPhotonView = PhotonView.Find(playerPhotonID);
        PlayerController playerWhoCollected = null;
        if (playerPhotonView != null)
        {
            playerWhoCollected = playerPhotonView.GetComponent<PlayerController>();
        }
        itemCollectionManager.UpdateItemCounts(1, playerWhoCollected, null);
    }

    /// <summary>
    /// The collecting character's view ID lets every client credit the same player.
    /// </summary>
    void PackageWasCollected(Character character)
    {
        photonView.RPC("IncrementItemCountSynced", RpcTarget.All, character.photonView.ViewID);
    }

    void StopSpawningPackages()
    {
        if (PhotonNetwork.IsMasterClient == false)
        {
            return;
        }
        spawnPackages = false;
    }

    /// <summary>
    /// Held packages are dropped and destroyed, and packages on the floor dissolve at once.
    /// Packages still floating in space are left as they are.
    /// </summary>
    public void HideAllPackages()
    {
        if (PhotonNetwork.IsMasterClient == false)
        {
            return;
        }
        spawnPackages = false;
        if (packagesSpawned.Count > 0)
        {
            foreach (Package package in packagesSpawned)
            {
                if (package && package.gameObject.activeInHierarchy)
                {
                    if (package.characterHoldingPackage)
                    {
                        package.DropAndDestroy();
                    }
                    else if (package.floorCheck.state == FloorCheck.State.onFloor)
                    {
                        package.DissolveOut(0.0f);
                    }
                }
            }
        }
    }

    void HideIncineratorArrow()
    {
        GameController.I.variables.playerShip.incinerator.arrowTooltip.ToggleTooltip(false);
    }

    /// <summary>
    /// These removals mirror the subscriptions made in Start.
    /// </summary>
    private void OnDisable()
    {
        GameController.I.missionC.completeMissionEvent.RemoveListener(HideIncineratorArrow);
        GameController.I.missionC.completeMissionEvent.RemoveListener(StopSpawningPackages);
        GameController.I.missionC.openMap.RemoveListener(HideAllPackages);
    }
}
