/*
 * Spawns background debris from a fixed pool on a repeating timer. Each cycle waits a random
 * interval, picks one inactive pool member at random, and activates it. When the pool is shared
 * online, only the master client picks, and it sends a Photon event with its sibling index and the
 * debris index so every client activates the same piece. Opening the map shrinks any active
 * pieces, and completing the mission stops the timer. Listeners added in OnEnable are removed in
 * OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using TarodevController;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

public class DebrisController : MonoBehaviour
{
    [Header("Debris")]
    [SerializeField]
    bool spawnOnStart = true;
    [Tooltip("Object pool of asteroids that don't hit the ship")]
    [SerializeField]
    GameObject[] backgroundDebris;
    [Tooltip("How long on average between background asteroids being spawned")]
    [SerializeField]
    float durationBetweenDebris = 2.0f;
    [SerializeField]
    Vector2 debrisDurationVariation = new Vector2(-1.0f, 1.0f);
    [Tooltip("Do the objects spawned need to be the same across all online players?")]
    [SerializeField]
    bool syncAcrossClients;
    [SerializeField]
    bool shrinkDebrisOnMissionEnd;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    bool isSpawning;
    /// <summary>
    /// Holds the coroutine of the current cycle, which is replaced at the end of every cycle, so
    /// StopCoroutine always targets the one still waiting.
    /// </summary>
    IEnumerator debrisCo;

    private void OnEnable()
    {
        GameController.I.missionC.openMap.AddListener(EndMission);
        GameController.I.missionC.completeMissionEvent.AddListener(StopDebris);
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    private void Start()
    {
        if (spawnOnStart)
        {
            StartDebrisCoroutine();
        }
    }

    public void StartDebrisCoroutine()
    {
        // With an empty pool no coroutine starts and isSpawning stays false.
        if (backgroundDebris.Length == 0)
        {
            return;
        }
        isSpawning = true;
        // Stopping the previous chain first keeps a repeated call from running two spawn timers at
        // once.
        if (debrisCo != null)
        {
            StopCoroutine(debrisCo);
        }
        debrisCo = Debris();
        StartCoroutine(debrisCo);
    }

    IEnumerator Debris()
    {
        // For example, 2.0 plus a draw from -1 to 1 gives a wait of 1 to 3 seconds.
        float timeToWait = durationBetweenDebris + Random.Range(debrisDurationVariation.x, debrisDurationVariation.y);
        yield return new WaitForSeconds(timeToWait);
        List<GameObject> inactiveDebris = new List<GameObject>();
        for (int i = 0; i < backgroundDebris.Length; i++)
        {
            if (!backgroundDebris[i].activeInHierarchy)
            {
                inactiveDebris.Add(backgroundDebris[i]);
            }
        }
        // When every piece is already active this cycle spawns nothing, but the next cycle is
        // still scheduled below.
        if (inactiveDebris.Count > 0)
        {
            int selectedDebrisIndex = Random.Range(0, inactiveDebris.Count);
            // Non-master clients make a pick and discard it; their piece is turned on by the
            // master's event.
            if (syncAcrossClients)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    // The event names the piece by its slot in backgroundDebris, so the pool
                    // arrays must be in the same order on every client.
                    int debrisIndex = System.Array.IndexOf(backgroundDebris, inactiveDebris[selectedDebrisIndex]);
                    EnableSpaceDebris(debrisIndex);
                }
            }
            else
            {
                inactiveDebris[selectedDebrisIndex].SetActive(true);
            }
        }
        // Each cycle starts the next one instead of looping. A disabled or destroyed controller
        // ends the chain.
        if (this.gameObject && this.gameObject.activeInHierarchy)
        {
            debrisCo = Debris();
            StartCoroutine(debrisCo);
        }
        yield return null;
    }

    void EnableSpaceDebris(int spaceDebrisIndex)
    {
        // Receivers compare this value with their own sibling index, so the controller must sit at
        // the same place in the hierarchy on every client.
        int controllerSiblingIndex = transform.GetSiblingIndex();
        DebrisObject selectedDebris = backgroundDebris[spaceDebrisIndex].GetComponent<DebrisObject>();
        float movementForce = selectedDebris.GetMovementForce();
        float maxSpeed = selectedDebris.GetMaxSpeed();
        // The master activates its own copy here, because RaiseEventOptions.Default sends the
        // event only to the other clients.
        EnableSpaceDebrisFromEvent(controllerSiblingIndex, spaceDebrisIndex, movementForce, maxSpeed);
        object[] content = new object[] { controllerSiblingIndex, spaceDebrisIndex, movementForce, maxSpeed };
        PhotonNetwork.RaiseEvent(NetworkingController.I.enableSpaceDebris, content, RaiseEventOptions.Default, SendOptions.SendReliable);
    }

    void EnableSpaceDebrisFromEvent(int controllerChildIndex, int spaceDebrisIndex, float movementForce, float maxSpeed)
    {
        if (backgroundDebris.Length > spaceDebrisIndex)
        {
            GameObject debris = backgroundDebris[spaceDebrisIndex];
            if (debris != null)
            {
                if (debris.activeInHierarchy)
                {
                    Debug.LogWarning("Trying to enable already enabled debris");
                }
                // Reset turns the piece off and restores its start position, so the SetActive
                // below runs its OnEnable again even if it was already active.
                DebrisBackgroundResetOnZPos resetOnZPos = debris.GetComponent<DebrisBackgroundResetOnZPos>();
                if (resetOnZPos)
                {
                    resetOnZPos.Reset();
                }
                debris.gameObject.SetActive(true);
            }
        }
        else
        {
            Debug.LogError("Space debris index out of range: " + backgroundDebris.Length + ", " + spaceDebrisIndex);
        }
    }

    /// <summary>
    /// Pieces that are already flying keep moving; only new spawns stop.
    /// </summary>
    public void StopDebris()
    {
        if (debrisCo != null)
        {
            isSpawning = false;
            StopCoroutine(debrisCo);
        }
    }

    void EndMission()
    {
        // Each shrunk piece deactivates itself when its shrink ends, which returns it to the pool.
        // This method does not stop the spawn timer.
        if (shrinkDebrisOnMissionEnd)
        {
            for (int i = 0; i < backgroundDebris.Length; i++)
            {
                if (backgroundDebris[i] != null)
                {
                    if (backgroundDebris[i].activeInHierarchy)
                    {
                        DebrisObject debrisObject = backgroundDebris[i].GetComponent<DebrisObject>();
                        if (debrisObject != null)
                        {
                            debrisObject.Shrink();
                        }
                    }
                }
            }
        }
    }

    private void NetworkingClient_EventReceived(EventData obj)
    {
        // Every Photon event reaches this handler, so the code filters for the debris event.
        if (obj.Code == NetworkingController.I.enableSpaceDebris)
        {
            // The payload order matches the content array built in EnableSpaceDebris: sibling
            // index, debris index, force, max speed.
            object[] data = (object[])obj.CustomData;
            int controllerSiblingIndex = (int)data[0];
            if (transform.GetSiblingIndex() == controllerSiblingIndex)
            {
                int spaceDebrisIndex = (int)data[1];
                float movementForce = (float)data[2];
                float maxSpeed = (float)data[3];
                EnableSpaceDebrisFromEvent(controllerSiblingIndex, spaceDebrisIndex, movementForce, maxSpeed);
            }
        }
    }

    /// <summary>
    /// Unsubscribing here keeps a disabled controller from acting on mission events or debris
    /// events.
    /// </summary>
    private void OnDisable()
    {
        GameController.I.missionC.openMap.RemoveListener(EndMission);
        GameController.I.missionC.completeMissionEvent.RemoveListener(StopDebris);
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
