/*
 * Repeatedly waits a randomised interval, picks an asteroid prefab and, on the master client only,
 * network-instantiates it above a random InteractableHealth on the player ship. The base interval
 * is the XpManager value "DurationBetweenAsteroids" at the rounded progress level. Each
 * AsteroidProjectiles run spawns once and then starts a fresh copy of itself, stored in
 * projectilesCo so StartSpawningCoroutine and EndSpawning can stop the newest one. Mission
 * completion or game end calls EndSpawning, which stops the loop and calls ProjectileMissed on
 * each live asteroid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class SurvivalAsteroidSpawner : MonoBehaviourPun
{
    [Tooltip("Percentage chance of large asteroid spawning (all others will be small asteroids)")]
    [SerializeField][Range(0f, 1f)]
    private float largeOrAOEAsteroidPercent = 0.5f;

    [Tooltip("Variation applied to durationBetweenAsteroids")]
    [SerializeField]
    private Vector2 durationVariation = new Vector2(-2f, 2f);

    [SerializeField]
    private bool spawnAsteroidsOnStart = true;

    [Header("Projectiles")]
    public Transform asteroidParent;

    [Tooltip("Prefab of low damage asteroids")]
    [SerializeField]
    private GameObject smallAsteroidPrefab;

    [Tooltip("Prefab of high damage asteroids")]
    [SerializeField]
    private GameObject largeAsteroidPrefab;

    [Tooltip("Prefab of asteroids that do medium damage but area of effect")]
    [SerializeField]
    private GameObject aoeAsteroidPrefab;

    [Header("Debug")]
    [ReadOnly][SerializeField]
    private bool isSpawning;
    [ReadOnly][SerializeField]
    private float durationBetweenAsteroids;
    [ReadOnly]
    public List<Projectile> asteroidsSpawned = new List<Projectile>();

    private XpManager graph;

    private IEnumerator projectilesCo;

    [HideInInspector]
    public Gun gunComponent;

    private void Awake()
    {
        graph = GetComponent<XpManager>();

        gunComponent = GetComponent<Gun>();

        // Read once, in Awake, with the progress level rounded to an int (2.6 becomes 3). Later
        // progress changes don't alter the interval.
        durationBetweenAsteroids = graph.GetXPValue("DurationBetweenAsteroids", Mathf.RoundToInt(GameController.I.progressC.currentProgressLevel));
    }

    private void Start()
    {
        GameController.I.missionC.completeMissionEvent.AddListener(EndSpawning);
        GameController.I.gameEnded.AddListener(EndSpawning);

        if(spawnAsteroidsOnStart)
        {
            StartSpawningCoroutine();
        }
    }

    public void StartSpawningCoroutine()
    {
        // Stopping any previous loop first keeps a single spawn loop running, so repeated calls
        // don't multiply the spawn rate.
        if(projectilesCo != null) StopCoroutine(projectilesCo);

        projectilesCo = AsteroidProjectiles();
        StartCoroutine(projectilesCo);

        isSpawning = true;
    }

    IEnumerator AsteroidProjectiles()
    {
        float nextRespawnTime = durationBetweenAsteroids + Random.Range(durationVariation.x, durationVariation.y);

        if(nextRespawnTime > 0)
        {
            yield return new WaitForSeconds(nextRespawnTime);
        }

        GameObject asteroidPrefab = smallAsteroidPrefab;

        if(UnityEngine.Random.Range(0f, 1f) <= largeOrAOEAsteroidPercent) 
        {
            asteroidPrefab = largeAsteroidPrefab;

            // Of the non-small picks, about half are switched to the AOE prefab.
            if(Random.value > 0.5f) asteroidPrefab = aoeAsteroidPrefab;
        }

        SpawnAsteroid(asteroidPrefab);

        // Waiting a frame before restarting means each cycle begins on the frame after a spawn.
        yield return null;

        if(gameObject && gameObject.activeInHierarchy)
        {
            // The replacement coroutine is stored in projectilesCo so EndSpawning stops the newest
            // instance. The current instance ends on its final yield.
            projectilesCo = AsteroidProjectiles();
            StartCoroutine(projectilesCo);
        }
        else isSpawning = false;

        yield return null;
    }

    void SpawnAsteroid(GameObject asteroidPrefab)
    {
        // Non-master clients still run the timer loop but return here. They receive asteroids
        // through Photon instantiation instead.
        if(!PhotonNetwork.IsMasterClient) return;

        InteractableHealth[] interactables = GameController.I.variables.playerShip.GetComponentsInChildren<InteractableHealth>();

        if(interactables == null || interactables.Length == 0) return;

        int randomInteractableIndex = UnityEngine.Random.Range(0, interactables.Length);

        InteractableHealth interactableTarget = interactables[randomInteractableIndex];

        int targetTransformPVID = interactableTarget.interactable.photonView.ViewID;

        // The spawn point keeps asteroidParent's z and takes the target's x, with y 3 units
        // higher. A target at (4,1) with the parent at z 50 gives (4,4,50).
        Vector3 spawnPos = asteroidParent.transform.position;
        spawnPos.x = interactableTarget.transform.position.x;
        spawnPos.y = interactableTarget.transform.position.y + 3;

        // Creates a room-owned object. The data order must match the reads in
        // SurvivalAsteroidInstantiation.
        PhotonNetwork.InstantiateRoomObject(asteroidPrefab.name, spawnPos, Quaternion.identity, 0, new object[] {photonView.ViewID, targetTransformPVID});
    }

    public void EndSpawning()
    {
        if(projectilesCo != null) 
        {
            StopCoroutine(projectilesCo);
            projectilesCo = null;

            isSpawning = false;
        }

        if(asteroidsSpawned.Count > 0)
        {
            for(int i = 0; i < asteroidsSpawned.Count; i++)
            {
                // Destroyed or inactive asteroids are skipped. The list itself is not cleared
                // here.
                if(asteroidsSpawned[i] && asteroidsSpawned[i].gameObject.activeInHierarchy) 
                {
                    asteroidsSpawned[i].ProjectileMissed();
                }
            }
        }
    }

    private void OnDisable()
    {
        // The listeners are added in Start, which runs once per component, and are removed here
        // whenever the object is disabled.
        GameController.I.missionC.completeMissionEvent.RemoveListener(EndSpawning);
        GameController.I.gameEnded.RemoveListener(EndSpawning);
    }
}
