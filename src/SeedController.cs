/*
 * Derives the game's seeded random generators from one string seed and keeps networked clients
 * drawing from them in step. Awake takes the seed from the Photon room's "seed" property, a fresh
 * eight-digit number, or the serialized value. Setting gameSeed hashes it into gameRandom, which
 * draws six child seeds in a fixed order, each seeding its own generator. SeedRandom counts every
 * draw per child. On mission completion the master client broadcasts the seed and counts, and each
 * receiver advances its child generators until its counts match. Mission and reward generators are
 * assigned from outside.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using SeededRandom = System.Random;

/// <summary>
/// This script holds the master game seed and the child seeds used for random generation in Droneshavz.
/// </summary>
public class SeedController : MonoBehaviour
{

    [Header("Master Seed")]
    [SerializeField] private string _gameSeed = "DEFAULT";
    /// <summary>
    /// Consulted only when the room supplies no seed; false keeps the serialized _gameSeed.
    /// </summary>
    [SerializeField] private bool setRandomSeedOnStart = true;

    [Header("Current Mission Seed")]
    [ReadOnly] public int currentMissionSeed;
    [ReadOnly] public int currentMissionRewardsSeed;

    [Header("Child Seeds")]
    [ReadOnly] public int mapSeed;
    [ReadOnly] public int mapSeedUsesWhenMapGenerated;
    [Tooltip("How many times the map seed has been used to generate a random number")]
    [ReadOnly] public int mapSeedUseCount;
    [ReadOnly][SerializeField] private int crewSeed;
    [ReadOnly] public int crewSeedUseCount;
    [ReadOnly][SerializeField] private int shopSeed;
    [ReadOnly] public int shopSeedUseCount;
    [ReadOnly][SerializeField] private int modSeed;
    [ReadOnly] public int modSeedUseCount;
    [ReadOnly][SerializeField] private int progressSeed;
    [ReadOnly] public int progressSeedUseCount;
    [ReadOnly][SerializeField] private int sectorSeed;
    [ReadOnly] public int sectorSeedUseCount;
    public System.Random gameRandom;
    private System.Random _currentMissionRandom;
    private System.Random _currentRewardsRandom;
    public System.Random mapRandom;
    public System.Random crewRandom;
    public System.Random shopRandom;
    public System.Random modRandom;
    public System.Random progressRandom;
    public System.Random sectorRandom;

    [HideInInspector] public UnityEvent gameSeedUpdated;

    /// <summary>
    /// If nothing assigned a generator, the first read builds an unseeded one, so its draws do not
    /// follow from the game seed.
    /// </summary>
    public System.Random currentMissionRandom
    {
        get
        {
            if (_currentMissionRandom == null)
            {
                _currentMissionRandom = new SeededRandom();
                Debug.LogWarning("No currentMissionRandom generator set by mission trigger, creating new one at random");
            }
            return _currentMissionRandom;
        }
        set
        {
            _currentMissionRandom = value;
        }
    }

    public System.Random currentRewardsRandom
    {
        get
        {
            if (_currentRewardsRandom == null)
            {
                _currentRewardsRandom = new SeededRandom();
                Debug.LogWarning("No currentMissionRewardRandom generator set by mission trigger, creating new one at random");
            }
            return _currentRewardsRandom;
        }
        set
        {
            _currentRewardsRandom = value;
        }
    }

    /// <summary>
    /// The room seed wins over both local options, so all clients in a room share it.
    /// </summary>
    private void Awake()
    {
        string newGameSeed = GetGameSeedFromRoomProperties();
        if (newGameSeed == "")
        {
            if (setRandomSeedOnStart)
            {
                newGameSeed = GenerateRandomSeedNumber();
            }
            else
            {
                newGameSeed = gameSeed;
            }
        }
        // Assigned even when unchanged, because the setter is what builds gameRandom and the child
        // generators.
        gameSeed = newGameSeed;
    }

    private void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Relies on GameController.I and its mission controller already existing when Start runs.
        GameController.I.missionC.completeMissionEvent.AddListener(UpdatePlayerSeedUseCount);
    }

    public string gameSeed
    {
        get
        {
            return _gameSeed;
        }
        set
        {
            _gameSeed = value;
            // A fixed polynomial hash gives the same int on every machine, e.g. "AB" gives
            // 17*31+65=592, then 592*31+66=18418; unchecked lets long seeds wrap instead of
            // throwing.
            gameRandom = new System.Random(System.Linq.Enumerable.Aggregate(_gameSeed, 17, (hash, c) => unchecked(hash * 31 + c))); // stable across runs, unlike string.GetHashCode on .NET
            // Children are rebuilt before listeners are told, so listeners see the new generators;
            // use counts are not reset here.
            GenerateChildSeeds();
            gameSeedUpdated.Invoke();
        }
    }

    public string GetGameSeedFromRoomProperties()
    {
        string randomSeedOutput = "";
        object object_randomSeed = null;
        
        if (PhotonNetwork.CurrentRoom != null)
        {
            ExitGames.Client.Photon.Hashtable property_currentRoom = PhotonNetwork.CurrentRoom.CustomProperties;
            if (property_currentRoom != null)
            {
                property_currentRoom.TryGetValue("seed", out object_randomSeed);
                if (object_randomSeed != null)
                {
                    // The property is cast to string, so a seed stored as another type throws; no
                    // room, no properties or no key all return "", which Awake treats as absent.
                    randomSeedOutput = (string)object_randomSeed;
                }
            }
        }
        return randomSeedOutput;
    }

    public string GenerateRandomSeedNumber()
    {
        // The upper bound is exclusive, so values run from 0 to 99999998 and are zero-padded, e.g.
        // 42 becomes "00000042".
        return UnityEngine.Random.Range(0, 99999999).ToString("00000000");
    }

    /// <summary>
    /// The order of these Next calls fixes which value each child gets, so reordering changes every
    /// child seed for the same game seed.
    /// </summary>
    private void GenerateChildSeeds()
    {
        mapSeed = gameRandom.Next();
        mapRandom = new System.Random(mapSeed);
        crewSeed = gameRandom.Next();
        crewRandom = new System.Random(crewSeed);
        shopSeed = gameRandom.Next();
        shopRandom = new System.Random(shopSeed);
        modSeed = gameRandom.Next();
        modRandom = new System.Random(modSeed);
        progressSeed = gameRandom.Next();
        progressRandom = new System.Random(progressSeed);
        sectorSeed = gameRandom.Next();
        sectorRandom = new System.Random(sectorSeed);
    }

    /// <summary>
    /// Replays useCount draws on a fresh generator; each draw also adds one to mapSeedUseCount,
    /// which is not cleared first.
    /// </summary>
    public void GenerateNewMapRandom(int seed, int useCount)
    {
        mapRandom = new System.Random(seed);
        if (useCount > 0)
        {
            for (int i = 0; i < useCount; i++)
            {
                mapRandom.Next();
                SeedRandom.IncrementSeedUseCount(SeedRandom.Generator.map);
            }
        }
    }

    public void UpdatePlayerSeedUseCount()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;
        
        // The order map, crew, shop, mod, progress, sector must match the indices read in
        // UpdatePlayerSeedUseCountFromEvent.
        int[] childSeedUseCounts = { mapSeedUseCount, crewSeedUseCount, shopSeedUseCount, modSeedUseCount, progressSeedUseCount, sectorSeedUseCount };
        object[] rawContents = { gameSeed, childSeedUseCounts };
        PhotonNetwork.RaiseEvent(
                NetworkingController.I.syncRandomSeeds,
                rawContents,
                RaiseEventOptions.Default,
                SendOptions.SendReliable
                );
    }

    /// <summary>
    /// Sends the same payload shape as the overload above, with the seed and counts taken from
    /// saved data.
    /// </summary>
    public void UpdatePlayerSeedUseCount(AutosavePersistentData autosaveData)
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        int[] childSeedUseCounts = { autosaveData.mapSeedUses, autosaveData.crewSeedUses, autosaveData.shopSeedUses, autosaveData.modSeedUses, autosaveData.progressSeedUses, autosaveData.sectorSeedUses };
        object[] rawContents = { autosaveData.gameSeed, childSeedUseCounts };
        PhotonNetwork.RaiseEvent(
                NetworkingController.I.syncRandomSeeds,
                rawContents,
                RaiseEventOptions.Default,
                SendOptions.SendReliable
                );
    }

    private void UpdatePlayerSeedUseCountFromEvent(string mainGameSeed, int[] childSeedUseCounts)
    {
        // A different seed rebuilds every generator through the setter before the counts are
        // applied.
        if (gameSeed != mainGameSeed)
        {
            gameSeed = mainGameSeed;
        }
        // Six entries are required, one per child generator.
        if (childSeedUseCounts == null || childSeedUseCounts.Length < 6)
        {
            Debug.LogError("Child seed use counts not sent properly across event");
            return;
        }
        SyncChildSeedUseCount(SeedRandom.Generator.map, childSeedUseCounts[0]);
        SyncChildSeedUseCount(SeedRandom.Generator.crew, childSeedUseCounts[1]);
        SyncChildSeedUseCount(SeedRandom.Generator.shop, childSeedUseCounts[2]);
        SyncChildSeedUseCount(SeedRandom.Generator.mod, childSeedUseCounts[3]);
        SyncChildSeedUseCount(SeedRandom.Generator.progress, childSeedUseCounts[4]);
        SyncChildSeedUseCount(SeedRandom.Generator.sector, childSeedUseCounts[5]);
    }

    private void SyncChildSeedUseCount(SeedRandom.Generator childSeed, int toUseCount)
    {
        // A zero or negative target leaves that generator untouched.
        if (toUseCount <= 0)
        {
            return;
        }
        int currentUses = 0;
        int remainingUses = 0;
        if (childSeed == SeedRandom.Generator.map)
        {
            currentUses = mapSeedUseCount;
        }
        else if (childSeed == SeedRandom.Generator.crew)
        {
            currentUses = crewSeedUseCount;
        }
        else if (childSeed == SeedRandom.Generator.shop)
        {
            currentUses = shopSeedUseCount;
        }
        else if (childSeed == SeedRandom.Generator.mod)
        {
            currentUses = modSeedUseCount;
        }
        else if (childSeed == SeedRandom.Generator.progress)
        {
            currentUses = progressSeedUseCount;
        }
        else if (childSeed == SeedRandom.Generator.sector)
        {
            currentUses = sectorSeedUseCount;
        }
        else
        {
            // An unknown generator keeps currentUses at 0.
            Debug.LogError("Child seed not recognized: " + childSeed);
        }
        // Only moves forward. For example, a local count of 3 and a sent count of 10 gives 7 extra
        // draws, leaving the count at 10. A local count ahead of the sent one leaves it unchanged.
        remainingUses = toUseCount - currentUses;
        if (remainingUses <= 0)
        {
            return;
        }
        // Each draw goes through IncrementSeedUseCount, so the local counter ends equal to
        // toUseCount.
        System.Random childRandomGenerator = SeedRandom.GetRandomGenerator(childSeed);
        for (int i = 0; i < remainingUses; i++)
        {
            childRandomGenerator.Next();
            SeedRandom.IncrementSeedUseCount(childSeed);
        }

    }

    private void NetworkingClient_EventReceived(EventData obj)
    {
        if (obj.Code == NetworkingController.I.syncRandomSeeds)
        {
            // The payload is expected as [seed string, int[] counts], matching what
            // UpdatePlayerSeedUseCount sends.
            object[] eventContent = (object[])obj.CustomData;
            if (eventContent == null)
                return;

            string mainGameSeed = (string)eventContent[0];
            int[] mainChildSeedUseCounts = (int[])eventContent[1];
            UpdatePlayerSeedUseCountFromEvent(mainGameSeed, mainChildSeedUseCounts);
        }
    }

    private void OnDisable()
    {
        // Both subscriptions are removed here, the network one paired with OnEnable and the
        // mission one with Start.
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
        GameController.I.missionC.completeMissionEvent.RemoveListener(UpdatePlayerSeedUseCount);
    }
}
