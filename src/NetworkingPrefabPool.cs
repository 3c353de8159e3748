/*
 * Registers prefabs by name with Photon's DefaultPool so that networked instantiation can find
 * them. The fixed inspector lists are added on each enable, and enemy ships and interactables are
 * added later through two public methods. Each addition is skipped when that name is already
 * cached, so the first prefab registered under a name stays. If PhotonNetwork.PrefabPool isn't a
 * DefaultPool, enable-time registration does nothing and the two methods log an error.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class NetworkingPrefabPool : MonoBehaviour
{
    /// <summary>
    /// Any of these arrays may be left unassigned; a null array is skipped.
    /// </summary>
    [Tooltip("These are the prefabs Photon can instantiate over the network")]
    [SerializeField] GameObject[] playerPrefabs;
    [SerializeField] GameObject[] botPrefabs;
    [SerializeField] GameObject[] packagePrefabs;
    [SerializeField] GameObject[] projectilePrefabs;
    [SerializeField] GameObject[] missionManagerPrefabs;
    [SerializeField] GameObject[] bossPrefabs;
    [SerializeField] GameObject[] miscPrefabs;
    [Space(10)]
    [SerializeField] GameObject introEnemyPrefab;
    [Header("Debug")]
    [ReadOnly][SerializeField] List<GameObject> shipPrefabs = new List<GameObject>();
    [ReadOnly][SerializeField] List<GameObject> interactablePrefabs = new List<GameObject>();

    private void OnEnable()
    {
        // Runs on each enable; names already cached are skipped, so repeated enables add nothing
        // new.
        CreatePrefabPool();
    }

    /// <summary>
    /// Photon can only spawn prefabs with unique names that are listed here.
    /// </summary>
    private void CreatePrefabPool()
    {
        // The as-cast gives null for any other IPunPrefabPool, and then nothing is registered and
        // no error is logged.
        DefaultPool pool = PhotonNetwork.PrefabPool as DefaultPool;
        if (pool != null)
        {
            if (playerPrefabs != null)
            {
                for (int i = 0; i < playerPrefabs.Length; i++)
                {
                    // The pool is keyed by GameObject name, so of two prefabs with the same name
                    // only the first one listed is registered.
                    if (!pool.ResourceCache.ContainsKey(playerPrefabs[i].name))
                    {
                        pool.ResourceCache.Add(playerPrefabs[i].name, playerPrefabs[i]);
                    }
                }
            }

            //enemy ships aren't known automatically anymore (set per sector), have to manually add the prefabs there

            if (botPrefabs != null)
            {
                for (int i = 0; i < botPrefabs.Length; i++)
                {
                    if (!pool.ResourceCache.ContainsKey(botPrefabs[i].name))
                    {
                        pool.ResourceCache.Add(botPrefabs[i].name, botPrefabs[i]);
                    }
                }
            }

            if (packagePrefabs != null)
            {
                for (int i = 0; i < packagePrefabs.Length; i++)
                {
                    if (!pool.ResourceCache.ContainsKey(packagePrefabs[i].name))
                    {
                        pool.ResourceCache.Add(packagePrefabs[i].name, packagePrefabs[i]);
                    }
                }
            }

            //interactables aren't known automatically anymore (set per sector), have to manually add the prefabs there

            if (projectilePrefabs != null)
            {
                for (int i = 0; i < projectilePrefabs.Length; i++)
                {
                    if (!pool.ResourceCache.ContainsKey(projectilePrefabs[i].name))
                    {
                        pool.ResourceCache.Add(projectilePrefabs[i].name, projectilePrefabs[i]);
                    }
                }
            }

            if (missionManagerPrefabs != null)
            {
                for (int i = 0; i < missionManagerPrefabs.Length; i++)
                {
                    if (!pool.ResourceCache.ContainsKey(missionManagerPrefabs[i].name))
                    {
                        pool.ResourceCache.Add(missionManagerPrefabs[i].name, missionManagerPrefabs[i]);
                    }
                }
            }

            if (bossPrefabs != null)
            {
                for (int i = 0; i < bossPrefabs.Length; i++)
                {
                    if (!pool.ResourceCache.ContainsKey(bossPrefabs[i].name))
                    {
                        pool.ResourceCache.Add(bossPrefabs[i].name, bossPrefabs[i]);
                    }
                }
            }

            if (miscPrefabs != null)
            {
                for (int i = 0; i < miscPrefabs.Length; i++)
                {
                    if (!pool.ResourceCache.ContainsKey(miscPrefabs[i].name))
                    {
                        pool.ResourceCache.Add(miscPrefabs[i].name, miscPrefabs[i]);
                    }
                }
            }

            if (introEnemyPrefab != null)
            {
                if (!pool.ResourceCache.ContainsKey(introEnemyPrefab.name))
                {
                    pool.ResourceCache.Add(introEnemyPrefab.name, introEnemyPrefab);
                }
            }
        }
    }

    public void AddInteractablesToPrefabPool(List<GameObject> interactables)
    {
        DefaultPool pool = PhotonNetwork.PrefabPool as DefaultPool;
        // Without a DefaultPool the interactables are neither stored nor registered.
        if (pool == null) { Debug.LogError("Couldn't find photon default pool"); return; }

        // The caller's list is kept by reference, so later changes the caller makes to it show up
        // in this field.
        interactablePrefabs = interactables;

        if (interactables.Count > 0)
        {
            for (int i = 0; i < interactables.Count; i++)
            {
                // Names cached from earlier calls stay cached, so an interactable shared between
                // calls is registered only once.
                if (!pool.ResourceCache.ContainsKey(interactables[i].name))
                {
                    pool.ResourceCache.Add(interactables[i].name, interactables[i]);
                }
            }
        }
    }

    public void AddEnemyShipsToPrefabPool(List<GameObject> enemyShips)
    {
        DefaultPool pool = PhotonNetwork.PrefabPool as DefaultPool;
        // Without a DefaultPool the ships are neither stored nor registered.
        if (pool == null) { Debug.LogError("Couldn't find photon default pool"); return; }

        // The caller's list is kept by reference, as with interactablePrefabs.
        shipPrefabs = enemyShips;

        if (enemyShips.Count > 0)
        {
            for (int i = 0; i < enemyShips.Count; i++)
            {
                // Ships already cached by an earlier call keep that first entry, so a ship name
                // reused with a different prefab still resolves to the earlier one.
                if (!pool.ResourceCache.ContainsKey(enemyShips[i].name))
                {
                    pool.ResourceCache.Add(enemyShips[i].name, enemyShips[i]);
                }
            }
        }
    }
}
