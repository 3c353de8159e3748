/*
 * A map room's mission trigger. Start gives it two seeded generators drawn from the map generator,
 * and disables it at once if its rounded position is already listed as completed.
 * GenerateMissionType rolls a type, SetMissionType applies it, and StartMission hands this
 * trigger's seeds to the seed controller, starts the mission and broadcasts a Photon event. Each
 * client then deactivates the trigger at the matching rounded position, marking it in progress or
 * completed.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

public class MapMissionTrigger : MonoBehaviour
{
    [Header("Debug Tools")]
    [SerializeField]
    public bool missionActive = true;

    [Header("Mission Probabilities (should add up to 1)")]
    [Range(0, 1)]
    [SerializeField]
    private float chanceOfCombat = 0.45f;
    [Range(0, 1)]
    [SerializeField]
    private float chanceOfMinigame = 0.15f;
    [Range(0, 1)]
    [SerializeField]
    private float chanceOfChallengingCombat = 0.1f;
    [Range(0, 1)]
    [SerializeField]
    private float chanceOfSurvival = 0.15f;
    [Range(0, 1)]
    [SerializeField]
    private float chanceOfRandomMission = 0.15f;
    [SerializeField]
    private bool noSurvivalInWorld0 = true;
    [SerializeField]
    private bool noChallengingCombatInWorld0 = true;
    [SerializeField]
    private bool noRandomInWorld0 = true;

    [SerializeField]
    private Mission.Type _missionType;
    public Mission.Type missionType { get { return _missionType; } }

    [Tooltip("If this room always spawns the same mission, enter a custom mission here")]
    [SerializeField]
    public Mission customMission;
    /// <summary>
    /// Share for encounters in the cumulative roll, placed between survival and random; its default
    /// of 0 gives encounters no band.
    /// </summary>
    [Range(0, 1)]
    [SerializeField]
    private float chanceOfEncounter;

    [Header("Mission Type Visuals")]

    [SerializeField]
    private GameObject combatVisuals;
    [SerializeField]
    private GameObject minigameVisuals;
    [SerializeField]
    private GameObject challengingVisuals;
    [SerializeField]
    private GameObject survivalVisuals;
    [SerializeField]
    private GameObject encounterVisuals;
    [SerializeField]
    private GameObject randomVisuals;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private int missionSeed;
    [ReadOnly]
    [SerializeField]
    private int missionRewardsSeed;

    /// <summary>
    /// Public so it can be assigned before Start; Start creates both generators only while this one
    /// is still null.
    /// </summary>
    public System.Random missionRandom;
    public System.Random missionRewardsRandom;

    private void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    void Start()
    {
        if (missionRandom == null)
        {
            // Each trigger takes two values from the shared map generator, so its seeds depend on
            // how many draws came before it. The use counter goes up once per draw.
            missionSeed = GameController.I.seedC.mapRandom.Next();
            GameController.I.seedC.mapSeedUseCount++;
            missionRandom = new System.Random(missionSeed);

            missionRewardsSeed = GameController.I.seedC.mapRandom.Next();
            GameController.I.seedC.mapSeedUseCount++;
            missionRewardsRandom = new System.Random(missionRewardsSeed);
        }

        if (GameController.I.variables.completedMissionTriggerPositions.Count > 0)
        {
            for (int i = 0; i < GameController.I.variables.completedMissionTriggerPositions.Count; i++)
            {
                // Positions are compared after rounding to whole units, so a trigger at (12.4, 0,
                // -7.6) matches a stored (12, 0, -8).
                if (Vector3Int.RoundToInt(transform.position) == GameController.I.variables.completedMissionTriggerPositions[i])
                {
                    // Passing false marks the trigger completed rather than in progress; its
                    // position is already in the list, so nothing is added.
                    DisableTriggerFromEvent(false);
                    break;
                }
            }
        }
    }

    public Mission.Type GenerateMissionType()
    {
        Mission.Type missionType = Mission.Type.combat;

        // In the first world, rooms next to the starting room can be forced to combat; that return
        // also skips the seeded draw below.
        if ((WorldController.I.currentWorldIndex <= 0) && WorldController.I.world0StartAdjacentRoomsAlwaysCombat)
        {
            var c = GameController.I.variables.proDun;

            GameObject startRoom = null;
            for (int i = 0; i < c.currentDungeonRooms.Count; i++)
            {
                if (c.currentDungeonRooms[i].CompareTag("ProDunStartingRoom"))
                {
                    startRoom = c.currentDungeonRooms[i];
                    break;
                }
            }

            if (!startRoom)
            {
                Debug.LogError("Couldn't find starting room");
            }
            else
            {
                Vector3 difference = transform.position - startRoom.transform.position;

                // A room is adjacent when it lies along one axis from the start. With
                // roomPresetSize.x = 10, an offset of (11, 0, 0.5) qualifies; (11, 0, 2) does not,
                // because z strays more than one unit.
                if ((Mathf.Abs(difference.x) <= (c.roomPresetSize.x + 1) && Mathf.Abs(difference.z) <= 1) ||
                    (Mathf.Abs(difference.x) <= 1 && Mathf.Abs(difference.z) <= (c.roomPresetSize.z + 1))
                    )
                {
                    return missionType;
                }
            }
        }

        // f is tested against running totals in the order minigame, challenging, survival,
        // encounter, random. With the defaults and no encounter share, f = 0.3 lands in the
        // survival band (0.25, 0.40], and any f above 0.55 stays combat.
        float f = SeedRandom.Value(SeedRandom.Generator.map);

        if (f <= chanceOfMinigame)
        {
            missionType = Mission.Type.minigame;
        }
        else if (f <= chanceOfMinigame + chanceOfChallengingCombat)
        {
            // If a band's type is barred in world 0, the result falls back to combat rather than
            // to another type.
            if (noChallengingCombatInWorld0 == false || WorldController.I.currentWorldIndex > 0)
            {
                missionType = Mission.Type.combat_challenging;
            }
        }
        else if (f <= chanceOfMinigame + chanceOfChallengingCombat + chanceOfSurvival)
        {
            if (noSurvivalInWorld0 == false || WorldController.I.currentWorldIndex > 0)
            {
                missionType = Mission.Type.survival;
            }
        }
        else if (f <= chanceOfMinigame + chanceOfChallengingCombat + chanceOfSurvival + chanceOfEncounter)
        {
            missionType = Mission.Type.encounter;
        }
        else if (f <= chanceOfMinigame + chanceOfChallengingCombat + chanceOfSurvival + chanceOfEncounter + chanceOfRandomMission)
        {
            if (noRandomInWorld0 == false || WorldController.I.currentWorldIndex > 0)
            {
                missionType = Mission.Type.random;
            }
        }

        return missionType;
    }

    public void SetMissionType(Mission.Type newMissionType)
    {
        if (missionType == newMissionType)
        {
            return;
        }

        // Each non-combat type shows its own visuals and hides the combat ones; combat and boss
        // leave the visuals as they are.
        switch (newMissionType)
        {
            case Mission.Type.combat_challenging:
                challengingVisuals.SetActive(true);
                combatVisuals.SetActive(false);

                break;
            case Mission.Type.minigame:
                minigameVisuals.SetActive(true);
                combatVisuals.SetActive(false);

                break;
            case Mission.Type.survival:
                survivalVisuals.SetActive(true);
                combatVisuals.SetActive(false);

                break;
            case Mission.Type.encounter:
                encounterVisuals.SetActive(true);
                combatVisuals.SetActive(false);

                break;
            case Mission.Type.random:
                randomVisuals.SetActive(true);
                combatVisuals.SetActive(false);

                break;
            case Mission.Type.combat:
                break;
            case Mission.Type.boss:
                break;
            default:
                Debug.LogError("Mission type not recognized: " + missionType);
                break;
        }

        _missionType = newMissionType;
    }

    public void StartMission()
    {
        // An inactive trigger, or an ended game, starts nothing here but still broadcasts and
        // disables the trigger below.
        if (missionActive && !GameController.I.gameHasEnded)
        {
            // Publishes this trigger's seeds and generators as the current mission's before the
            // mission is selected and started.
            GameController.I.seedC.currentMissionSeed = missionSeed;
            GameController.I.seedC.currentMissionRandom = missionRandom;
            GameController.I.seedC.currentMissionRewardsSeed = missionRewardsSeed;
            GameController.I.seedC.currentRewardsRandom = missionRewardsRandom;

            // A custom mission set in the inspector is used instead of picking one by missionType.
            Mission mission = customMission;
            if (!mission)
            {
                mission = GameController.I.missionC.SelectMission(missionType);
            }

            GameController.I.missionC.StartMission(mission, true);
        }
        else
        {
            Debug.Log("Mission triggered but not active so nothing happened");
        }

        Vector3 pos = transform.position;
        object[] data = new object[] { pos, true };

        // Sent reliably so every client disables the trigger.
        PhotonNetwork.RaiseEvent(NetworkingController.I.disableMapMissionTrigger, data, RaiseEventOptions.Default, SendOptions.SendReliable);

        // Photon's default event options deliver only to other clients, so the sender applies the
        // same disable directly.
        DisableTriggerFromEvent(true);
    }

    private void DisableTriggerFromEvent(bool isCurrentMission)
    {
        // On each client the in-progress trigger publishes its own copy of the seeds and records
        // its rounded position as the mission in progress.
        if (isCurrentMission)
        {
            GameController.I.seedC.currentMissionSeed = missionSeed;
            GameController.I.seedC.currentMissionRandom = missionRandom;
            GameController.I.seedC.currentMissionRewardsSeed = missionRewardsSeed;
            GameController.I.seedC.currentRewardsRandom = missionRewardsRandom;

            GameController.I.variables.inProgressMissionTriggerPosition = Vector3Int.RoundToInt(transform.position);
        }
        else
        {
            Vector3Int pos = Vector3Int.RoundToInt(transform.position);
            if (!GameController.I.variables.completedMissionTriggerPositions.Contains(pos))
            {
                GameController.I.variables.completedMissionTriggerPositions.Add(pos);
            }
        }
        missionActive = false;

        // Deactivating also runs OnDisable, which drops the event subscription.
        gameObject.SetActive(false);
    }

    private void NetworkingClient_EventReceived(EventData obj)
    {
        if (obj.Code == NetworkingController.I.disableMapMissionTrigger)
        {
            object[] data = (object[])obj.CustomData;
            // A missing payload is ignored; otherwise element 0 is the trigger position and
            // element 1 the in-progress flag, as built in StartMission.
            if (data == null)
            {
                return;
            }
            Vector3 otherPos = (Vector3)data[0];
            bool isCurrentMission = (bool)data[1];

            Vector3Int otherPosRounded = Vector3Int.RoundToInt(otherPos);
            if (Vector3Int.RoundToInt(transform.position) == otherPosRounded)
            {
                DisableTriggerFromEvent(isCurrentMission);
            }
        }
    }

    void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
