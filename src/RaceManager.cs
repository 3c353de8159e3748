/*
 * Runs a race in which players reach a waypoint on the ship. Awake gathers candidate points from
 * the ship's interior and/or exterior floor points, and the master client chooses each location
 * and sends it to everyone through MoveWaypointSynced. Each client tracks who is standing in the
 * trigger. The first arrival counts the waypoint, gives the full objective reward and starts a
 * countdown, after which the waypoint moves. Anyone standing inside also earns a share of that
 * reward for every second spent there. The master rounds the rewards and broadcasts them, which
 * overwrites every client's local totals, and it completes the mission once the target count is
 * reached. EndRace stops the race on all clients.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

/*
 Race objective manager
 */

public class RaceManager : MonoBehaviourPun
{
    [Header("Race parameters")]

    [SerializeField] private bool useInteriorWaypoints = true;

    [SerializeField] private bool useExteriorWaypoints = false;

    [Tooltip("Whether next waypoint location is selected randomly or revert to the order of objects in the heirarchy")]
    [SerializeField] private bool randomlySelectNextWaypoint = true;

    [Tooltip("How long a waypoint exists before it moves")]
    [SerializeField] private float waypointDurationOnceReached = 3f;

    [Header("Waypoint")]

    [Tooltip("Reference to the particle system that is used as waypoint visuals")]
    [SerializeField] private ParticleSystem waypoint;

    [Tooltip("Layers that will be checked for players reaching waypoint")]
    [SerializeField] private LayerMask layerMask;

    [Tooltip("Materials applied to the waypoint to change it to player's color")]
    [SerializeField]
    private Material[] playerMaterials;

    [Tooltip("Renderer for the particle system to change the material")]
    [SerializeField]
    private ParticleSystemRenderer particleRenderer;

    [Tooltip("Should the camera add the waypoint to its list of tracked objects (i.e. zoom out etc)")]
    [SerializeField] private bool trackWaypointWithCamera;

    [Header("Rewards")]

    [Tooltip("How much players will receive per second standing in the waypoint, as a % of mission's objective complete reward")]
    [SerializeField] private float inWaypointRewardPercentPerSecond = .2f;


    [Header("SFX")]

    [Tooltip("Sound played when the waypoint appears")]
    [FMODUnity.EventRef]
    public string waypointAppearSound;

    [Tooltip("Sound played when player reaches the waypoint")]
    [FMODUnity.EventRef]
    public string waypointCompleteSound;

    [ReadOnly]
    public int totalWaypointsReached;

    [Header("Debug")]

    [ReadOnly]
    public float[] rewardsPerPlayer = new float[4];

    [ReadOnly] [SerializeField] private Transform currentLocation;

    [ReadOnly] [SerializeField] private int currentLocationIndex;

    /// <summary>
    /// Time inside the waypoint since the last per-second payout, per playerId. The remainder
    /// carries over to the next second.
    /// </summary>
    [ReadOnly] [SerializeField] private float[] timeInWaypointPerPlayer = new float[4];

    [ReadOnly] [SerializeField] private List<PlayerController> playersInWaypoint = new List<PlayerController>();

    /// <summary>
    /// Stays false until someone reaches the current location. While false, the countdown and
    /// first-arrival reward are available.
    /// </summary>
    [ReadOnly] [SerializeField] private bool firstPlayerReachedWaypoint = false;

    private List<Transform> waypointLocations = new List<Transform>();

    private Image waypointRadial;
    private Material defaultMaterial;
    private Camera cam;

    private bool raceHasEnded = false;

    private int targetWaypointCount;

    private float waypointTimer = 0;

    void Awake()
    {
        //Create a list of waypoint transforms from ship empty points
        if (useInteriorWaypoints)
        {
            // Iterating a Transform gives its direct children, so each child of the points parent
            // becomes one candidate location.
            foreach(Transform point in GameController.I.variables.playerShip.interiorFloorPointsParent)
            {
                waypointLocations.Add(point);
            }
        }

        //Create a list of waypoint transforms from ship empty points
        if (useExteriorWaypoints)
        {
            foreach (Transform point in GameController.I.variables.playerShip.exteriorFloorPointsParent)
            {
                waypointLocations.Add(point);
            }
        }

        waypointRadial = waypoint.GetComponentInChildren<Image>();

        // Saved so the waypoint can return to its uncoloured look when it moves or empties.
        defaultMaterial = particleRenderer.sharedMaterial;

        // Non-master clients only pick an index here, which they do not use. They wait for the
        // master's RPC to place the waypoint.
        MoveToNextLocation();
    }

    // Start is called before the first frame update
    void Start()
    {
        GameController.I.gameEnded.AddListener(EndRace);
        GameController.I.missionC.openMap.AddListener(EndRace);
        GameController.I.missionC.completeMissionEvent.AddListener(EndRace);

        // If this target is zero, the UpdateScoreboard call below already meets it and completes
        // the mission at once.
        targetWaypointCount = GameController.I.missionC.currentMission.GetTargetObjectiveCount(GameController.I.variables.activePlayerCount);

        if (trackWaypointWithCamera)
        {
            cam = Camera.main;
            CameraController camControl = cam.GetComponent<CameraController>();
            camControl.targets.Add(waypoint.transform);
        }
        UpdateScoreboard();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        //Update waypoint position to follow ship
        if (currentLocation)
        {
            waypoint.transform.position = currentLocation.position;
            waypoint.transform.rotation = currentLocation.rotation;
        }

        //Count down and move waypoint
        if (firstPlayerReachedWaypoint)
        {
            waypointRadial.enabled = true;

            waypointTimer += Time.deltaTime;
            // The fill runs from 1 down to 0. For example 1.5 of 3 seconds gives 0.5.
            waypointRadial.fillAmount = 1 - (waypointTimer / waypointDurationOnceReached);

            if (waypointTimer >= waypointDurationOnceReached)
            {
                // Only the master sends the move. The countdown state is reset when the
                // MoveWaypointSynced RPC is received.
                MoveToNextLocation();
            }
        }

        //Distribute rewards to players standing in the waypoint
        if (inWaypointRewardPercentPerSecond > 0 && !raceHasEnded)
        {
            for (int i = 0; i < playersInWaypoint.Count; i++)
            {
                PlayerController currentPlayer = playersInWaypoint[i];
                timeInWaypointPerPlayer[currentPlayer.playerId] += Time.deltaTime;
                if (timeInWaypointPerPlayer[currentPlayer.playerId] >= 1)
                {
                    rewardsPerPlayer[currentPlayer.playerId] +=
                        GameController.I.missionC.currentMission.objectiveCompleteRewardByPlayerCount[
                            GameController.I.variables.activePlayerCount] *
                        inWaypointRewardPercentPerSecond;

                    UpdateScoreboard();
                    // Subtracting one second instead of zeroing keeps the remainder, so 1.02
                    // becomes 0.02.
                    timeInWaypointPerPlayer[currentPlayer.playerId]--;
                }
            }
        }
    }

    //Move the waypoint to next location in the list
    void MoveToNextLocation()
    {
        int nextIndex = 0;

        if (randomlySelectNextWaypoint)
        {
            // Random mode tries up to 10 times to pick a different location. If every try hits the
            // current one, as always happens with a single location, nextIndex stays 0.
            const int maxAttempts = 10;
            for (int i = 0; i < maxAttempts; i++)
            {
                int randomIndex = UnityEngine.Random.Range(0, waypointLocations.Count);
                if (currentLocation != waypointLocations[randomIndex])
                {
                    nextIndex = randomIndex;
                    break;
                }
            }
        }
        else if (!currentLocation)
        {
            nextIndex = 0;
        }
        else
        {
            nextIndex = currentLocationIndex + 1;
            // Sequential mode steps through hierarchy order and wraps, for example index 4 of 5
            // goes back to 0.
            if (nextIndex >= waypointLocations.Count)
            {
                nextIndex = 0;
            }
        }

        //Sync the location amongst players
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("MoveWaypointSynced", RpcTarget.All, (byte)nextIndex);
        }
    }

    [PunRPC]
    private void MoveWaypointSynced(byte toIndex)
    {
        // Indexes outside the list are ignored, leaving the current waypoint in place.
        if (toIndex >= waypointLocations.Count)
        {
            return;
        }

        waypoint.Stop();
        currentLocation = waypointLocations[toIndex];
        currentLocationIndex = toIndex;
        waypoint.transform.position = currentLocation.position;
        waypoint.transform.rotation = currentLocation.rotation;
        // Occupants, partial seconds, colour, radial and the first-arrival flag are all reset, so
        // the next arrival at the new spot counts as a new waypoint.
        playersInWaypoint.Clear();
        for (int i = 0; i < timeInWaypointPerPlayer.Length; i++)
        {
            timeInWaypointPerPlayer[i] = 0;
        }
        particleRenderer.sharedMaterial = defaultMaterial;
        waypointRadial.enabled = false;
        waypointRadial.fillAmount = 1f;
        firstPlayerReachedWaypoint = false;
        waypointTimer = 0;

        //Play sound
        AudioController.I.PlayOneShot(waypointAppearSound, waypoint.transform, Ship.Type.none);

        waypoint.Play();
    }

    #region Scoreboard

    private void UpdateScoreboard()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Rewards are rounded to whole numbers for sending, for example 12.6 becomes 13. Slots
        // with no player are sent as 0.
        int[] rewardsToSend = new int[4];
        for (int i = 0; i < GameController.I.variables.players.Length; i++)
        {
            if (GameController.I.variables.players[i])
            {
                rewardsToSend[i] = Mathf.RoundToInt(rewardsPerPlayer[i]);
            }
        }
        photonView.RPC("UpdateScoreboardSynced", RpcTarget.All, (byte)totalWaypointsReached, (byte)targetWaypointCount, rewardsToSend);

        // Checked on the master after each broadcast; once the count reaches the target, the HUD
        // scoreboard completes the mission as a success.
        if (totalWaypointsReached >= targetWaypointCount)
        {
            GameController.I.variables.hud.minigame.CompleteMission(true);
        }
    }

        [PunRPC]
        private void UpdateScoreboardSynced(byte totalWaypointsReached, byte targetWaypointCount, int[] playerRewards)
    {
        MissionScoreboard scoreboard = GameController.I.variables.hud.minigame;
        // The fields are set from the received values so non-master clients match the master's
        // counts.
        this.totalWaypointsReached = totalWaypointsReached;
        this.targetWaypointCount = targetWaypointCount;
        scoreboard.UpdateCollectedVsTarget(this.totalWaypointsReached, this.targetWaypointCount);
        if (playerRewards == null)
        {
            return;
        }
        // Copies only as many entries as all three arrays hold, for example 4, 4 and 2 entries
        // give 2.
        int playerCount = Mathf.Min(playerRewards.Length, rewardsPerPlayer.Length, GameController.I.variables.players.Length);
        for (int i = 0; i < playerCount; i++)
        {
            if (GameController.I.variables.players[i])
            {
                rewardsPerPlayer[i] = playerRewards[i];
                scoreboard.UpdatePlayerBalance(i, playerRewards[i]);
                // The rounded reward is also written into the wallet's per-mission rewards for
                // that player slot.
                GameController.I.walletC.rewardsDuringMission[i] = playerRewards[i];
            }
        }
    }

    #endregion

    #region End race

    public void EndRace()
    {
        // Only the master sends the end, and only once. Every client then sets raceHasEnded
        // through the RPC.
        if (raceHasEnded || !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        photonView.RPC("EndRaceSynced", RpcTarget.All);
    }

    [PunRPC]
    private void EndRaceSynced()
    {
        // Once this is set, per-second rewards and first-arrival counting stop on this client.
        raceHasEnded = true;
        waypoint.gameObject.SetActive(false);
        // cam is only assigned in Start when tracking is on, hence the null check.
        if(trackWaypointWithCamera && cam)
        {
            CameraController camControl = cam.GetComponent<CameraController>();
            if (camControl.targets.Contains(waypoint.transform))
            {
                camControl.targets.Remove(waypoint.transform);
            }
        }
    }

    #endregion

    private void OnTriggerStay(Collider other)
    {
        // OR-ing the layer bit into the mask leaves it unchanged only if the bit is already set,
        // so this checks that the collider's layer is in layerMask.
        if (layerMask == (layerMask | (1 << other.gameObject.layer)))
        {
            PlayerController controller = other.GetComponent<PlayerController>();
            // OnTriggerStay fires on every physics step, so the Contains check adds each player
            // only once per visit.
            if (controller && !playersInWaypoint.Contains(controller))
            {
                playersInWaypoint.Add(controller);

                if (!firstPlayerReachedWaypoint && !raceHasEnded)
                {
                    totalWaypointsReached++;
                    rewardsPerPlayer[controller.playerId] +=
                        GameController.I.missionC.currentMission.objectiveCompleteRewardByPlayerCount[
                            GameController.I.variables.activePlayerCount];
                    UpdateScoreboard();

                    firstPlayerReachedWaypoint = true;
                    //Sound
                    AudioController.I.PlayOneShot(waypointCompleteSound, waypoint.transform, Ship.Type.none);
                }

                // The waypoint takes the colour of a player who is alone in it.
                if(playersInWaypoint.Count == 1)
                {
                    particleRenderer.sharedMaterial = playerMaterials[controller.playerId];
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (layerMask == (layerMask | (1 << other.gameObject.layer)))
        {
            PlayerController controller = other.GetComponent<PlayerController>();
            if (controller && playersInWaypoint.Contains(controller))
            {
                playersInWaypoint.Remove(controller);
            }

            // After someone leaves, the colour goes to the first remaining occupant, or back to
            // the default when it is empty.
            if (playersInWaypoint.Count > 0 && playersInWaypoint[0] != null)
            {
                particleRenderer.sharedMaterial = playerMaterials[playersInWaypoint[0].playerId];
            }
            else
            {
                particleRenderer.sharedMaterial = defaultMaterial;
            }
        }
    }
}
