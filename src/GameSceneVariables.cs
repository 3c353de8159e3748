/*
 * Gathers the references a game scene needs, such as players, ship, enemy positions, HUD, menus,
 * map and shop, in one component that GameController finds and caches. On Start it either hands
 * start-up to the networking component when connected or, offline, creates local players, loads
 * the ship and starts the missions. Debug runs may override the starting world once per session.
 * Each frame it checks every Rewired player's Pause button while unpaused. Local players come from
 * character-select assignments or, if none exist, from the keyboard and joysticks, and a helper
 * bot is added when at most one player is active.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;

public class GameSceneVariables : MonoBehaviour
{
    [Header("Debug")]
    [ReadOnly]
    public PlayerController[] players = new PlayerController[4];
    [ReadOnly]
    public List<Ship> activeEnemyShips = new List<Ship>();

    [Header("Players")]
    public Transform playersParent;
    public Transform[] playerStartingPositions;

    [Header("Ship")]
    public Ship playerShip;
    public CaptainsChair captainsChair;
    public HullBreach introHullBreach;
    public DoorInteractable introDoor;
    public Dispenser toolboxDispenser;

    [Header("Enemy Positioning")]
    public Transform enemyParent;
    public Transform enemySpawnPoint, enemyTargetPosition;
    public Transform enemySpawnPoint1of2, enemyTargetPosition1of2;
    public Transform enemySpawnPoint2of2, enemyTargetPosition2of2;
    public Transform enemySpawnPointRear, enemyTargetPositionRear;

    [Header("HUD")]
    public HUDController hud;
    public GameObject waitingForPlayersPanel;
    public DebugCanvasGameplay debugCanvas;

    [Header("Other Canvas")]
    public pauseMenu pauseCanvas;
    public GameObject gameOverPanel, demoGameOverPanel;

    [Header("Map")]
    public MapShipController mapShip;
    public WorldProgressSlider mapProgress;
    public ProDun.ProDunGenerator proDun;
    [TooltipAttribute("List of the positions of completed missions on the map")]
    public List<Vector3Int> completedMissionTriggerPositions = new List<Vector3Int>();
    public Vector3Int inProgressMissionTriggerPosition = Vector3Int.zero;

    [Header("Shop")]
    public InteractableSlot[] interactableSlots;
    public Animator[] shopHullBreachAnims; // Should be in the same order as the interactable slots
    private ShopMissionManager _shopVisuals;

    [Header("Other")]
    public CameraController cam;
    public Camera introCam;
    public Transform projectilesParent;
    public backgroundParallax background;
    public Transform upgradeLandingPointParent;
    public GameSceneNetworking networking;
    [ReadOnly]
    public int activeFriendlyBotCount;
    [ReadOnly]
    public int standardCombatMissionsCompletedThisWorld;
    [ReadOnly]
    public bool sceneResumedFromSave;

    void Start()
    {
        AudioController.I.SwitchMusicTrack(AudioController.MusicName.map);
        PlaytestController.I.StartPlaytestController();
        // Offline, players are created first because EnableFriendlyBots, run last, counts them.
        if (NetworkingController.I.isConnected)
        {
            networking.StartGameOnceEveryoneIsInGameScene(networking.GetNetworkedCharacterName());
        }
        else
        {
            InstantiateLocalPlayers();
            GameController.I.playerShipC.LoadShipState();
            GameController.I.missionC.StartGame();
            EnableFriendlyBots();
        }

        // DEBUG: Start in the chosen starting world
        if (PlaytestController.I.debugModeEnabled && !PlaytestController.I.hasSetUpFirstScene)
        {
            // hasSetUpFirstScene limits the debug world override to the first game scene of the
            // session.
            WorldController.I.currentWorldIndex = PlaytestController.I.startingWorldIndex;
            WorldController.I.SetWorldType(PlaytestController.I.startingWorldType);
            background.SetNebula(WorldController.I.currentWorldType); // For some reason the worldtype gets set back to default by a rebound to playersReady
            PlaytestController.I.hasSetUpFirstScene = true;
        }

        NetworkingController.I.sceneController.StartSceneTransition(true, "");
        AnalyticsController.I.GameSceneStart();
    }

    void Update()
    {
        // This check runs only while unpaused, so this handler only ever turns pause on.
        if(GameController.I.isPaused==false)
        {
            // Iterate through all rewired player IDs
            if(Rewired.ReInput.players.playerCount > 0)
            {
                for(int i=0; i < Rewired.ReInput.players.playerCount; i++)
                {
                    if(Rewired.ReInput.players.GetPlayer(i).GetButtonDown("Pause"))
                    {
                        GameController.I.TogglePause(!GameController.I.isPaused);
                        // Returning after the first press keeps two players who press in the same
                        // frame from toggling twice.
                        return;
                    }
                }
            }
        }
    }

    public ShopMissionManager shopVisuals
    {
        get
        {
            if(_shopVisuals==null)
            {
                _shopVisuals = FindObjectOfType<ShopMissionManager>();
            }
            return _shopVisuals;
        }
    }

    public int activePlayerCount
    {
        get
        {
            int count = 0;
            for(int i=0; i<players.Length; i++)
            {
                if(players[i]!=null)
                {
                    count += 1;
                }
            }
            return count;
        }
    }

    private void InstantiateLocalPlayers()
    {
        // Count the number of rewired players from CharacterSelectController
        int localPlayerCount = 0;
        // First pass: one player for each non-null Rewired slot from character select, using that
        // slot's character choice.
        if(CharacterSelectController.I.rewiredPlayers.Length > 0)
        {
            for(int rewiredPlayerIndex = 0; rewiredPlayerIndex < CharacterSelectController.I.rewiredPlayers.Length; rewiredPlayerIndex++)
            {
                if(CharacterSelectController.I.rewiredPlayers[rewiredPlayerIndex]!=null)
                {
                    networking.InstantiatePlayer(CharacterSelectController.I.characterChoices[rewiredPlayerIndex]);
                    localPlayerCount += 1;
                }
            }
        }

        // COTRIBUTOR: If the editor had no players ready loop through character choices and instantiate all of them.
        if(localPlayerCount <= 0)
        {
            // Counters to track player index
            int playerIndex = 0;
            // playerIndex is the next player slot, and joyStickPlayerIndex is the next joystick
            // index to test.
            int joyStickPlayerIndex = 0;

            // If were using keyboard (or if theres no controllers), create a keyboard player
            if (GameController.I.useKeyboardAsController1 || ReInput.controllers.joystickCount <= 0)
            {
                networking.InstantiatePlayer(CharacterSelectController.I.characterChoices[0]);
                // Find the keyboard player and put it in the player array
                Rewired.Player keyboardPlayer = null;
                // The first Rewired player holding the keyboard fills slot 0; if none holds it,
                // slot 0 is set to null.
                foreach(Rewired.Player player in Rewired.ReInput.players.GetPlayers(false))
                {
                    if(player.controllers.hasKeyboard)
                    {
                        keyboardPlayer = player;
                        break;
                    }
                }
                CharacterSelectController.I.rewiredPlayers[playerIndex] = keyboardPlayer;
                playerIndex += 1;
            }

            // Create remaining players from gamepads
            for(int i=playerIndex; i<4; i++)
            {
                // If the joystick player at index exists create a player using the joystick at the same index
                if(ReInput.controllers.IsJoystickAssigned(joyStickPlayerIndex))
                {
                    // An unassigned joystick index is tested again on every later pass, so filling
                    // stops at the first gap. With the keyboard and two joysticks, slots 1 and 2
                    // are filled and the pass for i = 3 adds nothing. Characters are taken by i,
                    // Rewired players by playerIndex.
                    networking.InstantiatePlayer(CharacterSelectController.I.characterChoices[i]);
                    CharacterSelectController.I.rewiredPlayers[playerIndex] = ReInput.players.GetPlayer(playerIndex);
                    playerIndex += 1;
                    joyStickPlayerIndex += 1;
                }
            }
        }
    }

    private void EnableFriendlyBots()
    {
        // Both branches run the same count and spawn and differ only in which enable flag is read:
        // the GameController one normally, the PlaytestController one in debug mode.
        if (!PlaytestController.I.debugModeEnabled)
        {
            // Spawn Jeevs if only 1 player is enabled
            if (GameController.I.enableJeevesForSinglePlayer)
            {
                int playerCount = 0;
                foreach (PlayerController player in players)
                {
                    if (player != null && player.gameObject.activeInHierarchy)
                    {
                        playerCount += 1;
                    }
                }

                // The first bot prefab is spawned only when at most one active player exists and
                // the ship has no bots yet.
                if (playerCount <= 1 && playerShip.botController.bots.Count <= 0)
                {
                    ShipCrewController playerCrew = playerShip.GetComponent<ShipCrewController>();
                    playerCrew.SpawnCrewMember(playerCrew.botPrefabs[0], false, null);
                }
            }
        }
        else
        {
            // Spawn Jeevs if only 1 player is enabled
            if (PlaytestController.I.enableJeevesForSinglePlayer)
            {
                int playerCount = 0;
                foreach (PlayerController player in players)
                {
                    if (player != null && player.gameObject.activeInHierarchy)
                    {
                        playerCount += 1;
                    }
                }

                if (playerCount <= 1 && playerShip.botController.bots.Count <= 0)
                {
                    ShipCrewController playerCrew = playerShip.GetComponent<ShipCrewController>();
                    playerCrew.SpawnCrewMember(playerCrew.botPrefabs[0], false, null);
                }
            }
        }        
    }
}
