using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;  // Alias

/// <summary>
/// Spawns enemy or player ship bots as networked room objects on the owning client and tracks the
/// non-helper bots on board.
/// </summary>
public class ShipBotController : MonoBehaviourPun
{
    [SerializeField]
    private int botsToSpawn = 0;
    [SerializeField]
    private GameObject[] botPrefabs = null;
    [Header("Starting")]
    [Tooltip("Should the bots be frozen on start (e.g. so ship can move into position)")]
    public bool freezeBotsOnStart = false;
    public Transform botParent = null;
    public Transform[] botSpawnPositions = null;

    [Header("Bot Modifiers")]
    [Tooltip("Slows or speeds up movement for all bots spawned on this ship")]
    [SerializeField]
    private float moveSpeedModifier = 1f;

    [Header("Debug"), ReadOnly, Tooltip("Non-helper bots currently on board ship")]
    public List<Bot> bots = new List<Bot>();

    private Ship _ship;
    private Ship ship
    {
        get
        {
            if (_ship == null)
            {
                _ship = GetComponent<Ship>();
            }
            return _ship;
        }
    }

    private void Start()
    {
        if(!photonView.IsMine)
        {
            return;
        }

        if (botsToSpawn > 0)
        {
            if (ship && ship.shipType == Ship.Type.enemyShip)
            {
                // The crew mod adds one bot before the scenario multiplier, so 3 bots with a 1.5
                // multiplier become ceil(4 * 1.5) = 6.
                if (GameController.I.sectorC.currentlyActiveMod == GameController.I.sectorC.list.crewMod)
                {
                    botsToSpawn++;
                }
                if (ScenarioController.I.currentScenario.enemyCrew != 1f)
                {
                    botsToSpawn = Mathf.CeilToInt((float)botsToSpawn * ScenarioController.I.currentScenario.enemyCrew);
                }
            }

            for (int i = 0; i < botsToSpawn; i++)
            {
                // Each bot needs its own spawn point; any bots beyond the number of points are
                // skipped with an error.
                if(botSpawnPositions.Length > i)
                {
                    SpawnBot(botSpawnPositions[i]);
                }
                else
                {
                    Debug.LogError("Not enough spawn positions for number of bots to spawn");
                }
            }
        }
    }

    // Spawns a single bot into the ship's interior at the specified location
    private void SpawnBot(Transform spawnPosition)
    {
        if(!photonView.IsMine)
        {
            return;
        }

        // The first prefab is the fallback when no faction is set or no prefab matches the chosen
        // character.
        GameObject botToSpawn = botPrefabs[0];

        // Look at this ship's faction for a list of bots to pick from
        // Ships that belong to a specific faction only spawn bots specific to that faction
        // Ships that belong to no factions can spawn any faction (this is kind of like a 'wildcard' faction)
        ShipFaction factionComponent = GetComponent<ShipFaction>();
        if (factionComponent != null && factionComponent.currentFaction != null && factionComponent.currentFaction.faction != ShipFaction.Faction.none)
        {
            // Randomly select a bot frm this ship's faction pool
            CharacterSelectController.CharacterName characterName = factionComponent.currentFaction.characters[UnityEngine.Random.Range(0, factionComponent.currentFaction.characters.Length)];
            for (int i = 0; i < botPrefabs.Length; i++)
            {
                // Parse the prefab list to find the name we're looking for
                if (botPrefabs[i].GetComponent<Character>().model.characterName == characterName)
                {
                    botToSpawn = botPrefabs[i];
                    break;
                }
            }
        }

        int myPhotonViewID = photonView.ViewID;
        // The bot reads this owner view ID and speed modifier from its instantiation data, so
        // order and types must stay in step.
        object[] spawnData = new object[]
        {
            myPhotonViewID,
            moveSpeedModifier
        };

        // A room object stays in the room when its creator leaves.
        PhotonNetwork.InstantiateRoomObject(botToSpawn.name, spawnPosition.position, spawnPosition.rotation, 0, spawnData);
    }

    private void OnDestroy()
    {
        if(photonView.IsMine)
        {
            if (bots.Count > 0)
            {
                for (int i = 0; i < bots.Count; i++)
                {
                    // Disabling AI stops bots from acting on a ship that no longer exists.
                    bots[i].ai.enabled = false;
                }
            }
        }
    }
}
