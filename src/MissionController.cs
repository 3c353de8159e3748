/*
 * Runs the mission flow of a networked run: it chooses missions, starts and completes them, opens
 * the map between them and keeps the run statistics. StartMission, CompleteMission and OpenMap act
 * only on the Photon master client, which applies the change locally and then raises a reliable
 * event. Every other client applies the same change through NetworkingClient_EventReceived, which
 * is subscribed in OnEnable and removed in OnDisable. Missions travel over the network by asset
 * name and are resolved again through allMissions, so a mission can only be started remotely if it
 * appears in one of the serialized fields that list adds. A typical loop is StartGame,
 * StartMission, CompleteMission, then OpenMap(true), which unloads the old scene and manager, and
 * then the next StartMission. Throughout the loop these steps share currentMission,
 * currentMissionManager, missionComplete, missionDurations and completedAndSkippedMissions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Photon.Pun;
using ExitGames.Client.Photon;
using FMODUnity;
using RaiseEventOptions = Photon.Realtime.RaiseEventOptions;


/// <summary>
/// Expects EnemyShipBuilder and EnemyShipFactionController on the same GameObject, because the lazy
/// properties below fetch them with GetComponent and never search anywhere else.
/// </summary>
public class MissionController : MonoBehaviour
{
    [Header("Mission Types")]
    public Mission combatMission;
    /// <summary>
    /// SelectMission returns this instead of combatMission while
    /// standardCombatMissionsCompletedThisWorld is zero or less, except in demo challenge mode,
    /// which always gets combatMission.
    /// </summary>
    public Mission norgFirstCombatMission;
    /// <summary>
    /// Pool for the combat_challenging type and one of the four pools the random type can draw
    /// from; an entry is picked with the seeded currentMission generator.
    /// </summary>
    public Mission[] combatChallengingMissions;
    public Mission[] survivalMissions;
    /// <summary>
    /// Indexed by the current world index in SelectMission. With three entries, worlds 0 to 2 get
    /// their own boss and any later world reuses the last entry.
    /// </summary>
    public Mission[] bossMissions;
    /// <summary>
    /// Entries here and in encounterMissions are filtered in SelectMission: missions already in
    /// completedAndSkippedMissions, or whose tagsRequired the dialogue controller does not report,
    /// are left out.
    /// </summary>
    public Mission[] minigameMissions;
    public Mission[] encounterMissions;

    [Space(10)]
    public Mission shop;
    public Mission worldExit;
    public Mission finalBossExhaust;
    public Mission epilogue;
    public Mission newCrewMission;
    public Mission lootboxMission;
    public Mission tradeMission;
    public Mission trainingMission;
    public Mission swapMission;

    [Header ("Debug Missions")]
    public Mission debugMission;
    /// <summary>
    /// Not read by SelectMission; these are only added to allMissions, so that name lookup can
    /// resolve them when they are started by name.
    /// </summary>
    public Mission[] customMissions;

    [Header("Intro")]
    public Mission intro;
    [SerializeField]
    bool onlyPlayIntroOncePerSession;
    public Mission demoChallengeIntro;
    public Mission scenarioIntro;

    [Header("Team Stats")]
    [Tooltip ("Tracks player stats throughout the playthrough, to be displayed on game over screen")]
    [ReadOnly]
    public int missionsComplete = 0;
    [ReadOnly]
    public int enemiesKilled = 0;
    [ReadOnly]
    public float totalRunDuration;
    [ReadOnly]
    public float damageDealt;
    [ReadOnly]
    public float hullDamageRepaired;

    [ReadOnly]
    public List<Mission> completedAndSkippedMissions = new List<Mission>();

    [Header("Debug")]
    [ReadOnly]
    public Mission currentMission;
    [ReadOnly]
    [Tooltip("The gameobject currently managing the mission (if any)")]
    public GameObject currentMissionManager;

    EnemyShipBuilder _enemyShipBuilder;
    /// <summary>
    /// Cached on first access. If the component is missing, every access repeats the GetComponent
    /// search and returns null.
    /// </summary>
    public EnemyShipBuilder enemyShipBuilder
    {
        get
        {
            if (_enemyShipBuilder == null)
            {
                _enemyShipBuilder = GetComponent<EnemyShipBuilder>();
            }
            return _enemyShipBuilder;
        }
    }

    ProDun.ProDunGenerator _proDun;
    /// <summary>
    /// Resolved on first use by searching the scene for GameSceneVariables. If no such object
    /// exists, reading .proDun on the null result throws.
    /// </summary>
    ProDun.ProDunGenerator proDun
    {
        get
        {
            if (_proDun == null)
            {
                _proDun = FindObjectOfType<GameSceneVariables>().proDun;
            }
            return _proDun;
        }
    }

    EnemyShipFactionController _factionController;
    public EnemyShipFactionController factionController
    {
        get
        {
            if (_factionController == null)
            {
                _factionController = GetComponent<EnemyShipFactionController>();
            }
            return _factionController;
        }
    }

    [ReadOnly]
    [SerializeField]
    List<float> missionDurations = new List<float>();

    /// <summary>
    /// False from a mission's start until CompleteMissionFromEvent. While it is false, Update keeps
    /// timing the newest missionDurations entry.
    /// </summary>
    public bool missionComplete = false;
    [ReadOnly]
    public bool mapIsOpen = false;

    [Header("SFX")]
    [Tooltip("Sound that plays when players complete a mission")]
    [EventRef]
    [SerializeField]
    string missionCompletedSuccessfullySound = "";
    [Tooltip("Sound that plays when players fail a mission")]
    [EventRef]
    [SerializeField]
    string missionFailedSound = "";

    [HideInInspector]
    public UnityEvent openMap;

    [HideInInspector]
    public UnityEvent startMissionEvent;

    [HideInInspector]
    public UnityEvent completeMissionEvent;

    /// <summary>
    /// A mission started without a briefing invokes exactly one of the type events: combat covers
    /// both combat types, and startNonCombatMission catches every other type, such as shop,
    /// tutorial or encounter.
    /// </summary>
    [HideInInspector]
    public UnityEvent startCombatMission;

    [HideInInspector]
    public UnityEvent startSurvivalMission;

    [HideInInspector]
    public UnityEvent startMinigameMission;

    [HideInInspector]
    public UnityEvent startNonCombatMission;

    [HideInInspector]
    public UnityEvent startBossMission;

    [HideInInspector]
    public UnityEvent openShop;

    [ReadOnly]
    public bool currentMissionCompletedSuccessfully = true;

    private void OnEnable()
    {
        // Pairs with the unsubscribe in OnDisable, so a disabled or destroyed controller stops
        // receiving Photon events.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    void Start()
    {
        AudioController.I.ToggleListeningToMissionController(true);
    }

    /// <summary>
    /// Marks the run as started, builds the dungeon and then picks what comes first, checking
    /// branches in order. Debug mode may start a specific mission, a scenario intro, the debug
    /// mission or shop, or the intro. Otherwise a save resume opens the map, a later world saves
    /// and starts the shop, and a scenario, demo challenge or plain start gets its own intro.
    /// StartMission itself ignores non-master callers, so on other clients only the map and spawn
    /// branches have a local effect.
    /// </summary>
    public void StartGame()
    {
        // Set first so that Update starts adding to totalRunDuration from this frame.
        gameHasStarted = true;

        if (SaveController.I.autosaveController.currentlyLoadingFromSave)
        {
            SaveController.I.autosaveController.LoadGameScene();
        }

        // The demo dungeon is only built for the first world, index 0 or below; later demo worlds
        // use the normal dungeon.
        if (DemoController.I.demoModeEnabled && WorldController.I.currentWorldIndex <= 0)
        {
            proDun.BuildDemoDungeon(DemoController.I.gameMode);
        }
        else
        {
            proDun.BuildDungeon();
        }

        if (PlaytestController.I.debugModeEnabled)
        {
            // The progress level is overridden before any mission starts, so the difficulty of the
            // first mission already uses the playtest value.
            GameController.I.progressC.currentProgressLevel = PlaytestController.I.startingProgressLevel;
            if (PlaytestController.I.loadSpecificMissionOnStart)
            {
                StartMission(PlaytestController.I.specificMissionToLoad, true);
            }
            else if (PlaytestController.I.specificScenarioToLoad)
            {
                ScenarioController.I.SetScenario(PlaytestController.I.specificScenarioToLoad);
                ScenarioController.I.SpawnStartingItemsAndUpgrades(ScenarioController.I.currentScenario);
                StartMission(scenarioIntro, true);
            }
            else if (PlaytestController.I.skipIntro || (SaveController.I.hasCompletedTutorialThisSession && onlyPlayIntroOncePerSession))
            {
                // When the intro is skipped, the first world goes straight to the debug mission
                // and any later world goes to the shop.
                if (WorldController.I.currentWorldIndex <= 0)
                {
                    StartMission(debugMission, true);
                }
                else
                {
                    StartMission(shop, true);
                }
            }
            else if (PhotonNetwork.IsMasterClient)
            {
                StartMission(intro, true);
            }
        }
        else
        {
            // A run resumed from a save opens the map without starting any mission, so
            // currentMission stays null and no duration entry is added.
            if (variables.sceneResumedFromSave)
            {
                OpenMap(false);
            }
            else
            {
                if (WorldController.I.currentWorldIndex > 0)
                {
                    // The save is taken before the shop starts, so the autosave captures the start
                    // of the world ahead of its first mission.
                    SaveController.I.autosaveController.Save();
                    StartMission(shop, true);
                }
                else if (ScenarioController.I.currentScenario == ScenarioController.I.currentScenario.isCustomScenario)
                {
                    ScenarioController.I.SpawnStartingItemsAndUpgrades(ScenarioController.I.currentScenario);
                    OpenMap(false);
                }
                else if (ScenarioController.I.scenarios.Contains(ScenarioController.I.currentScenario))
                {
                    ScenarioController.I.SpawnStartingItemsAndUpgrades(ScenarioController.I.currentScenario);
                    StartMission(scenarioIntro, true);
                }
                else if (DemoController.I.demoModeEnabled && DemoController.I.gameMode == DemoController.Mode.challenge)
                {
                    // Like the intro setup in StartMissionFromEvent, this disables every present
                    // player's input and stops the ship hovering before the demo challenge intro
                    // plays.
                    for (int i = 0; i < variables.players.Length; i++)
                    {
                        if (variables.players[i] != null)
                        {
                            variables.players[i].input.inputEnabled = false;
                        }
                    }
                    variables.playerShip.GetComponent<Hover>().ToggleHovering(false, false);
                    StartMission(demoChallengeIntro, true);
                }
                else
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        StartMission(intro, true);
                    }
                }
            }
        }
    }

    [ReadOnly]
    [SerializeField]
    bool gameHasStarted = false;

    void Update()
    {
        // The Count check keeps Update from indexing entry -1 before the first mission has
        // started.
        if (missionDurations.Count > 0 && !missionComplete)
        {
            missionDurations[missionDurations.Count - 1] += Time.deltaTime;
        }

        if (gameHasStarted && !GameController.I.gameHasEnded)
        {
            totalRunDuration += Time.deltaTime;
        }
    }




    GameSceneVariables _variables;
    GameSceneVariables variables
    {
        get
        {
            if (_variables == null)
            {
                _variables = GameController.I.variables;
            }
            return _variables;
        }
    }

    /// <summary>
    /// Only the master starts missions. It runs the start locally first, then sends the name and
    /// the briefing flag. RaiseEventOptions.Default delivers to the other clients only, so the
    /// master does not run the start twice.
    /// </summary>
    public void StartMission (Mission mission, bool showBriefing = true)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        StartMissionFromEvent(mission.name, showBriefing);

        object[] content = new object[] {mission.name,showBriefing };

        PhotonNetwork.RaiseEvent(NetworkingController.I.startMission, content, RaiseEventOptions.Default, SendOptions.SendReliable);
    }

    /// <summary>
    /// Runs on every client with a mission resolved from its name. If a briefing is shown, only the
    /// dialogue appears: no enemies, scene, manager, HUD mode, type event or duration entry are set
    /// up in this call.
    /// </summary>
    void StartMissionFromEvent (string missionName, bool showBriefing)
    {
        Mission mission = GetMissionFromName(missionName);

        // The intro additionally switches to the intro camera, hides the hull and player panels,
        // disables player input and stops hovering.
        if (mission == intro)
        {
            variables.introCam.gameObject.SetActive(true);

            variables.hud.playerHull.gameObject.SetActive(false);
            variables.hud.playerPanels[0].transform.parent.gameObject.SetActive(false);

            foreach (PlayerController player in GameController.I.variables.players)
            {
                if (player != null)
                {
                    player.input.inputEnabled = false;
                }
            }

            variables.playerShip.GetComponent<Hover>().ToggleHovering(false, false);
        }


        missionComplete = false;
        currentMission = mission;

        // In demo mode, once past world 0, any mission other than the shop ends the game as a win.
        // currentMission is already set by then, but startMissionEvent never fires. For example,
        // in world 1 the shop runs normally and the next mission ends the demo.
        if (DemoController.I.demoModeEnabled && WorldController.I.currentWorldIndex > 0 && mission != shop)
        {
            GameController.I.EndGame(true);
            return;
        }

        startMissionEvent.Invoke();

        // Forces a full garbage collection on every client at each mission start, before enemies
        // and the mission scene are created.
        System.GC.Collect();

        bool showingBriefing = false;
        DialogueObject briefing = mission.GetBriefing();

        // A briefing is only shown when the mission has one and the caller asked for it.
        // StartMission defaults showBriefing to true.
        if (briefing != null && showBriefing)
        {
            showingBriefing = true;
        }

        if (showingBriefing)
        {
            //display briefing
            if (PhotonNetwork.IsMasterClient)
            {
                GameController.I.variables.hud.ChangeHUDMode(HUDController.HUDMode.dialogue);
                GameController.I.variables.hud.dialoguePanel.PopulateDialoguePanel(briefing);
            }
        }
        else
        {
            //Hide Damage indiciator arrows
            if (PhotonNetwork.IsMasterClient)
            {
                GameController.I.variables.playerShip.health.damageController.ToggleIndicatorRepairability(false);
            }



            if (PhotonNetwork.IsMasterClient)
            {
                GameController.I.variables.hud.ChangeHUDMode(HUDController.HUDMode.none);

                variables.captainsChair.Deactivate();

                // Tutorials, shops, encounters, the debug mission, the intro and finalBossExhaust
                // use the fast escape chair mode; every other mission uses the slow escape mode.
                if (mission.type == Mission.Type.tutorial
                    || mission.type == Mission.Type.shop
                    || mission.type == Mission.Type.encounter
                    || mission == debugMission
                    || mission == intro
                    || mission == finalBossExhaust
                    )
                {
                    variables.captainsChair.ChangeMode(CaptainsChair.Mode.fastEscape);
                }
                else
                {
                    variables.captainsChair.ChangeMode(CaptainsChair.Mode.slowEscape);
                }

                // For a challenging combat mission the extra difficulty is added on top of the
                // progress level. For example, level 3 plus 2 gives 5, which both selects and
                // rounds the enemies below.
                float difficultyLevelForCurrentMission = GameController.I.progressC.currentProgressLevel;
                if (mission.type == Mission.Type.combat_challenging)
                {
                    difficultyLevelForCurrentMission += GameController.I.progressC.challengingCombatAdditionalDifficulty;
                }


                // A mission-specific faction wins; none falls back to the faction controller's
                // pick. SelectEnemies repeats this same lookup.
                ShipFaction.Faction missionFaction = mission.specificEnemyFaction;
                if (missionFaction == ShipFaction.Faction.none)
                {
                    missionFaction = factionController.GetEnemyFaction();
                }

                // A fixed enemy list takes priority and is spawned at the unadjusted progress
                // level, rounded, so 3.6 becomes 4. Enemies are only auto-selected for combat and
                // survival missions that have no manager to spawn.
                if (mission.enemiesToSpawn.Length > 0)
                {
                    List<GameObject> enemiesToSpawn = new List<GameObject>(mission.enemiesToSpawn);
                    enemyShipBuilder.InstantiateEnemies(enemiesToSpawn, Mathf.RoundToInt(GameController.I.progressC.currentProgressLevel), missionFaction);
                }
                else
                {
                    if (mission.type == Mission.Type.combat || mission.type == Mission.Type.combat_challenging || mission.type == Mission.Type.survival)
                    {
                        if (mission.missionManagerToSpawn == null)
                        {
                            SelectEnemies(difficultyLevelForCurrentMission);
                            // Enemies are instantiated only if the builder actually selected some;
                            // an empty selection spawns nothing.
                            if (enemyShipBuilder.enemiesToSpawn.Count > 0)
                            {
                                enemyShipBuilder.InstantiateEnemies(enemyShipBuilder.enemiesToSpawn, Mathf.RoundToInt(difficultyLevelForCurrentMission), missionFaction);
                            }
                        }
                    }
                }
            }


            // Unlike the master-only HUD change above, this runs on every client.
            SelectMissionHUD(mission);

            if (mission.type == Mission.Type.shop)
            {
                foreach (PlayerPanel panel in GameController.I.variables.hud.playerPanels)
                {
                    panel.ToggleShopPanel(true);
                }
                variables.captainsChair.ToggleArrow(true);
            }
            else
            {
                foreach (PlayerPanel panel in GameController.I.variables.hud.playerPanels)
                {
                    panel.ToggleShopPanel(false);
                }
                variables.captainsChair.ToggleArrow(false);
            }

            // An empty sceneToLoad means no scene. Otherwise each client loads the scene
            // additively on its own, keeping the game scene loaded alongside it; the load is not
            // limited to the master.
            if (mission.sceneToLoad != "")
            {

                {
                    SceneManager.LoadScene(mission.sceneToLoad, LoadSceneMode.Additive);///MISSION SCENE LOAD
                }

            }


            //Start mission manager
            if (mission.missionManagerToSpawn != null && PhotonNetwork.IsMasterClient)
            {
                // Photon instantiates a room object from the prefab's name, so the manager prefab
                // must be loadable by that name through PUN. The resulting object belongs to the
                // room rather than to the master player.
                GameObject managerGO = PhotonNetwork.InstantiateRoomObject(mission.missionManagerToSpawn.name, Vector3.zero, Quaternion.identity);
                currentMissionManager = managerGO;
            }

            if (mission.type == Mission.Type.combat || mission.type == Mission.Type.combat_challenging)
            {
                startCombatMission.Invoke();
            }
            else if (mission.type == Mission.Type.survival)
            {
                startSurvivalMission.Invoke();
            }
            else if (mission.type == Mission.Type.boss)
            {
                startBossMission.Invoke();
            }
            else if (mission.type == Mission.Type.minigame)
            {
                startMinigameMission.Invoke();
            }
            else
            {
                startNonCombatMission.Invoke();
            }

            variables.cam.ChangeShipPosition(mission.playerShipPosition);

            AnalyticsController.I.MissionStart(GameController.I.progressC.currentProgressLevel);

            // A fresh duration entry is added at 0; Update times it until missionComplete becomes
            // true.
            missionDurations.Add(0);

            if (currentMission && currentMission.type == Mission.Type.boss)
            {
                AnalyticsController.I.BossStart(WorldController.I.currentWorldIndex);
            }
        }
    }

    /// <summary>
    /// Fills enemyShipBuilder.enemiesToSpawn, which the caller reads right afterwards. This reads
    /// currentMission, so it must run after currentMission has been assigned. Missions with a fixed
    /// enemy list, or with a type other than combat, challenging, survival or boss, leave the
    /// builder untouched.
    /// </summary>
    void SelectEnemies (float targetDifficulty)
    {
        if (currentMission.enemiesToSpawn.Length > 0)
        {
            return;
        }

        ShipFaction.Faction missionFaction = currentMission.specificEnemyFaction;
        if (missionFaction == ShipFaction.Faction.none)
        {
            missionFaction = factionController.GetEnemyFaction();
        }

        if (currentMission.type == Mission.Type.combat 
            || currentMission.type == Mission.Type.combat_challenging
            || currentMission.type == Mission.Type.survival
            || currentMission.type == Mission.Type.boss
            )
        {
            enemyShipBuilder.SelectEnemies(targetDifficulty, currentMission.type, missionFaction, false);
        }
    }

    /// <summary>
    /// Maps both combat types to the combat HUD, survival and minigame to their own HUDs, and every
    /// other type to no HUD.
    /// </summary>
    void SelectMissionHUD (Mission mission)
    {
        if (mission.type == Mission.Type.combat || mission.type == Mission.Type.combat_challenging)
        {
            variables.hud.ChangeHUDModeSynced((int)HUDController.HUDMode.combat);
        }
        else if (mission.type == Mission.Type.survival)
        {
            variables.hud.ChangeHUDModeSynced((int)HUDController.HUDMode.survival);
        }
        else if (mission.type == Mission.Type.minigame)
        {
            variables.hud.ChangeHUDModeSynced((int)HUDController.HUDMode.minigame);
        }
        else
        {
            variables.hud.ChangeHUDModeSynced((int)HUDController.HUDMode.none);
        }
    }






    /// <summary>
    /// Master only: applies the completion locally, then sends the result to the other clients,
    /// which run the same method from the event.
    /// </summary>
    public void CompleteMission(bool missionCompletedSuccessfully)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        CompleteMissionFromEvent(missionCompletedSuccessfully);

        object[] content = new object[] {missionCompletedSuccessfully};

        PhotonNetwork.RaiseEvent(NetworkingController.I.completeMission, content, RaiseEventOptions.Default, SendOptions.SendReliable);
    }

    /// <summary>
    /// Runs on every client. It is ignored once the game has ended, so a late completion cannot
    /// change rewards or stats.
    /// </summary>
    public void CompleteMissionFromEvent (bool missionCompletedSuccessfully)
    {
        if (GameController.I.gameHasEnded)
        {
            return;
        }

        // Vector3Int.zero means no map trigger is in progress. Otherwise the trigger is recorded
        // as completed, once only, and the marker is reset.
        if (GameController.I.variables.inProgressMissionTriggerPosition != Vector3Int.zero)
        {
            if (!GameController.I.variables.completedMissionTriggerPositions.Contains(GameController.I.variables.inProgressMissionTriggerPosition))
            {
                GameController.I.variables.completedMissionTriggerPositions.Add(GameController.I.variables.inProgressMissionTriggerPosition);
            }
            GameController.I.variables.inProgressMissionTriggerPosition = Vector3Int.zero;
        }

        currentMissionCompletedSuccessfully = missionCompletedSuccessfully;
        completeMissionEvent.Invoke();

        if (currentMission != null)
        {
            if (missionCompletedSuccessfully)
            {
                // Upgrade rewards depend on success, but the boss mod reward and the crew level-up
                // below are granted even when a boss mission fails.
                GameController.I.upgradeC.CalculateUpgradeRewards(currentMission.type);
            }
            if (currentMission.type == Mission.Type.boss)
            {
                GameController.I.modC.CalculateModReward();

                ShipCrewController shipCrewController = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
                if (shipCrewController != null)
                {
                    shipCrewController.LevelUpAllCrew();
                }
            }

            // Only completions of the combatMission asset itself increase this counter, which
            // SelectMission reads to choose between it and norgFirstCombatMission.
            if (currentMission == combatMission)
            {
                variables.standardCombatMissionsCompletedThisWorld++;
            }

            // Wallet rewards and missionsComplete are applied whether or not the mission
            // succeeded.
            GameController.I.walletC.CalculateMissionRewards(currentMission);
            missionsComplete++;

            
            // Tutorials and shops skip the mission-complete screen; every other type shows a title
            // that reflects success or failure.
            if (currentMission.type != Mission.Type.tutorial
                && currentMission.type != Mission.Type.shop
                )
            {
                variables.hud.ChangeMissionCompleteTitle(missionCompletedSuccessfully);
                variables.hud.ChangeHUDMode(HUDController.HUDMode.missionComplete);
            }
            
        }


        // Runs after any completion, even with no current mission: the chair goes to fast escape
        // with its arrow shown, and the camera moves left.
        variables.captainsChair.ChangeMode(CaptainsChair.Mode.fastEscape);
        variables.captainsChair.ToggleArrow(true);


        variables.cam.ChangeShipPosition(CameraController.ShipPosition.left);

        if (missionCompletedSuccessfully)
        {
            AudioController.I.PlayOneShot(missionCompletedSuccessfullySound, transform, Ship.Type.none);
        }
        else
        {
            AudioController.I.PlayOneShot(missionFailedSound, transform, Ship.Type.none);
        }

        // Setting this stops Update from adding time to the last missionDurations entry.
        missionComplete = true;

        //Show Damage indiciator arrows
        GameController.I.variables.playerShip.health.damageController.ToggleIndicatorRepairability(true);


        if (currentMission != null)
        {
            // Failed missions are recorded too, so a failed minigame or encounter is not offered
            // again until its pool resets in SelectMission.
            completedAndSkippedMissions.Add(currentMission);
        }

        if (missionCompletedSuccessfully)
        {
            CalculateMissionCompleteAchievements();
        }

        AnalyticsController.I.MissionComplete(GameController.I.progressC.currentProgressLevel);

        if (currentMission && currentMission.type == Mission.Type.boss)
        {
            AnalyticsController.I.BossComplete(WorldController.I.currentWorldIndex);
        }

        // Every client autosaves at the end of each completion, after all the stats and lists
        // above are updated.
        SaveController.I.autosaveController.Save();
    }

    /// <summary>
    /// The health ratio is the current hull over the maximum hull, so 30 of 120 gives 0.25. A boss
    /// completed in the last world, where the index is at least the total minus one, also completes
    /// the current scenario. For example, with 3 worlds that happens at index 2.
    /// </summary>
    void CalculateMissionCompleteAchievements ()
    {
        float healthPercent = variables.playerShip.health.currentHullHealth / variables.playerShip.health.maxHullHealth;
        AchievementController.I.list.SurviveWithXPercentHealth(healthPercent);

        if (currentMission)
        {
            if (currentMission.type == Mission.Type.combat || currentMission.type == Mission.Type.combat_challenging)
            {
                AchievementController.I.list.CompleteCombatMission();
            }
            else if (currentMission.type == Mission.Type.minigame)
            {
                AchievementController.I.list.CompleteMinigameMission();
            }
            else if (currentMission.type == Mission.Type.survival)
            {
                AchievementController.I.list.CompleteSurvivalMission();
            }
            if (currentMission.type == Mission.Type.boss)
            {
                AchievementController.I.list.CompleteBossMission();

                if (WorldController.I.currentWorldIndex >= WorldController.I.totalNumberOfWorlds - 1)
                {
                    ScenarioController.I.CompleteScenario(ScenarioController.I.currentScenario, GameController.I.difficultyC.currentDifficulty);
                }
            }
        }
    }

    public void CompleteGame()
    {
        variables.gameOverPanel.SetActive(true);
    }






    //Masterclient only
    public void OpenMap(bool isLeavingMission)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        object[] content = new object[] { isLeavingMission };
        // The map event is sent reliably, like the other mission events; the master opens its
        // own map locally.
        PhotonNetwork.RaiseEvent(NetworkingController.I.openMap, content, RaiseEventOptions.Default, SendOptions.SendReliable);

        StartCoroutine(OpenMapCoroutine(isLeavingMission));
    }

    /// <summary>
    /// The mission and its manager are captured before any wait, so the unload targets the mission
    /// being left. When leaving, every client raises the progress level itself, waits one second,
    /// starts the unload and then clears currentMission.
    /// </summary>
    IEnumerator OpenMapCoroutine (bool isLeavingMission)
    {
        mapIsOpen = true;

        Mission mission = currentMission;
        GameObject missionManager = currentMissionManager;

        openMap.Invoke();


        variables.cam.ChangeShipPosition(CameraController.ShipPosition.left);

        if (isLeavingMission)
        {
            if (GameController.I.variables.playerShip != null)
            {
                GameController.I.variables.playerShip.health.damageController.ToggleIndicatorRepairability(true);
            }

            // The new level is the current level plus the increase. For example, if the increase
            // is 0.5 at level 4, the level becomes 4.5.
            float increase = GameController.I.progressC.CalculateProgressLevelIncrease();
            GameController.I.progressC.UpdateProgressionLevel(GameController.I.progressC.currentProgressLevel + increase);

            yield return new WaitForSeconds(1f);

            // With no mission, for example when the map opens after a save resume, there is
            // nothing to unload.
            if (mission)
            {
                StartCoroutine(UnloadMissionScene(mission, missionManager));
            }



            currentMission = null;
        }

        if (variables != null)
        {
            if (variables.captainsChair)
            {
                // The chair is not switched again while players are already navigating the
                // map, so reopening the map keeps that mode.
                if (variables.captainsChair.mode != CaptainsChair.Mode.navigatingMap)
                {
                    variables.captainsChair.ChangeModeSynced((int)CaptainsChair.Mode.navigatingMap);
                }
            }

            // The map HUD mode is set on every client, whether or not a mission is being left.
            variables.hud.ChangeHUDMode(HUDController.HUDMode.map);
        }

        yield return null;
    }

    /// <summary>
    /// A coroutine, so callers must start it with StartCoroutine. It is not limited to the master.
    /// Unlike OpenMapCoroutine it neither raises the progress level nor clears currentMission;
    /// after one second it starts the unload and completes the current world.
    /// </summary>
    public IEnumerator LeaveToLoadingScene()
    {
        Mission mission = currentMission;
        GameObject missionManager = currentMissionManager;

        openMap.Invoke();

        yield return new WaitForSeconds(1);

        if (mission)
        {
            StartCoroutine(UnloadMissionScene(mission, missionManager));
        }

        WorldController.I.CompleteWorld(WorldController.I.currentWorldIndex);

        yield return null;
    }

    /// <summary>
    /// Waits two seconds before unloading; when called from OpenMapCoroutine this comes after its
    /// own one-second wait. The master then destroys the old manager and any package that has
    /// arrived, or has no flight component, and whose FloorCheck reports inSpace. Packages without
    /// a FloorCheck are kept. Each client then unloads its own copy of the mission scene.
    /// </summary>
    IEnumerator UnloadMissionScene (Mission mission, GameObject missionManager)
    {
        yield return new WaitForSeconds(2);

        //Unload old mission manager
        if (PhotonNetwork.IsMasterClient)
        {
            if (missionManager != null)
            {
                PhotonNetwork.Destroy(missionManager);
            }

        }


        //Destroy placed packages
        if (PhotonNetwork.IsMasterClient && GameController.I.variables.playerShip.packagesParent.childCount > 0)
        {
            foreach (Transform child in GameController.I.variables.playerShip.packagesParent)
            {
                PackageFlyToDestination packageTravel = child.GetComponent<PackageFlyToDestination>();
                if (packageTravel == null || packageTravel.destinationReached)
                {
                    FloorCheck floorCheck = child.GetComponent<FloorCheck>();
                    if (floorCheck != null && floorCheck.state == FloorCheck.State.inSpace)
                    {
                        PhotonNetwork.Destroy(child.gameObject);
                    }
                }
            }
        }
        //Unload old mission scene
        if (mission != null && mission.sceneToLoad != "")
        {
            // Only unloads the scene if it is actually loaded, so an already unloaded or never
            // loaded scene is skipped.
            if (SceneManager.GetSceneByName(mission.sceneToLoad).isLoaded)
            {
                SceneManager.UnloadSceneAsync(mission.sceneToLoad);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Maps a type to a pool of candidates, then picks one. Single-mission types fill a one-slot
    /// array, while pooled types point at the serialized arrays themselves. Minigame and encounter
    /// picks filter out used missions, a boss is chosen by world index, and everything else draws a
    /// seeded index into the pool.
    /// </summary>
    public Mission SelectMission(Mission.Type missionType)
    {
        Mission[] selectableMissions = new Mission [1];
        if (missionType == Mission.Type.combat)
        {
            selectableMissions[0] = combatMission;
            if (variables.standardCombatMissionsCompletedThisWorld <= 0)
            {
                selectableMissions[0] = norgFirstCombatMission;
            }
            if (DemoController.I.demoModeEnabled && DemoController.I.gameMode == DemoController.Mode.challenge)
            {
                selectableMissions[0] = combatMission;
            }
        }
        else if (missionType == Mission.Type.combat_challenging)
        {
            selectableMissions = combatChallengingMissions;
        }
        else if (missionType == Mission.Type.boss)
        {
            selectableMissions = bossMissions;
        }
        else if (missionType == Mission.Type.minigame)
        {
            selectableMissions = minigameMissions;
        }
        else if (missionType == Mission.Type.survival)
        {
            selectableMissions = survivalMissions;
        }
        else if (missionType == Mission.Type.encounter)
        {
            selectableMissions = encounterMissions;
        }
        else if (missionType== Mission.Type.shop)
        {
            selectableMissions[0] = shop;
        }
        else if (missionType == Mission.Type.worldExit)
        {
            selectableMissions[0] = worldExit;
        }
        else if (missionType == Mission.Type.epilogue)
        {
            selectableMissions[0] = epilogue;
        }
        else if (missionType == Mission.Type.random)
        {
            // UnityEngine.Random.Range with ints excludes the upper bound, so this gives 0 to 3
            // and chooses one of the four pools evenly. Because the later branches test
            // missionType, a random pick never goes through the completed-mission filter.
            int randomNumber = Random.Range(0, 4);
            if (randomNumber == 0)
            {
                selectableMissions = combatChallengingMissions;
            }
            else if (randomNumber == 1)
            {
                selectableMissions = minigameMissions;
            }
            else if (randomNumber == 2)
            {
                selectableMissions = survivalMissions;
            }
            else
            {
                selectableMissions = encounterMissions;
            }
        }
        else
        {
            Debug.LogError("Couldn't select mission of currentMission type");
        }


        Mission selectedMission = null;

        // A pool of one entry returns that entry directly, without any filtering.
        if (selectableMissions.Length <= 1)
        {
            selectedMission = selectableMissions[0];
        }
        else if (missionType == Mission.Type.minigame || missionType == Mission.Type.encounter)
        {
            List<Mission> trimmedMissions = new List<Mission>();

            foreach (Mission mission in selectableMissions)
            {
                if ((!completedAndSkippedMissions.Contains(mission)) && GameController.I.dialogueC.CheckIfHasTag(mission.tagsRequired))
                {
                    trimmedMissions.Add(mission);
                }
            }

            // When every mission in the pool is either used or lacks its tags, the pool's entries
            // are removed from completedAndSkippedMissions and the pool is rebuilt using the tag
            // check only. For example, three encounters that have all been completed become
            // available again.
            if (trimmedMissions.Count <= 0)
            {
                foreach (Mission mission in selectableMissions)
                {
                    completedAndSkippedMissions.Remove(mission);
                    if (GameController.I.dialogueC.CheckIfHasTag(mission.tagsRequired))
                    {
                        trimmedMissions.Add(mission);
                    }
                }
            }

            // If even the tag check leaves nothing, selectedMission stays null and the error below
            // is logged.
            if (trimmedMissions.Count > 0)
            {
                int index = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, trimmedMissions.Count);
                selectedMission = trimmedMissions[index];
            }
        }
        else if (missionType == Mission.Type.boss)
        {
            // Picks the boss by world index, clamped to the last entry. For example, with 3 bosses
            // in world 4 the pick is bossMissions[2].
            if (WorldController.I.currentWorldIndex < bossMissions.Length)
            {
                selectedMission = bossMissions[WorldController.I.currentWorldIndex];
            }
            else
            {
                selectedMission = bossMissions[bossMissions.Length - 1];
            }
        }
        else
        {
            int index = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, selectableMissions.Length);
            selectedMission = selectableMissions[index];
        }

        // The shop type always returns the shop asset, whatever the selection above produced.
        if (missionType == Mission.Type.shop)
        {
            selectedMission = shop;
        }

        if (selectedMission == null)
        {
            Debug.LogError("Couldn't find a suitable mission");
        }

        return selectedMission;
    }

    /// <summary>
    /// Not limited to the master. It applies the names locally and sends them as a string array,
    /// which the receiving clients cast back in NetworkingClient_EventReceived.
    /// </summary>
    public void UpdateCompletedMissionList (List<string> missionNames)
    {
        string[] tempArray = missionNames.ToArray();
        UpdateCompletedMissionListFromEvent(tempArray);

        object[] content = new object[] { tempArray };
        PhotonNetwork.RaiseEvent(NetworkingController.I.loadCompletedMissions, content, RaiseEventOptions.Default, SendOptions.SendReliable);
    }

    /// <summary>
    /// Appends to the existing list without clearing it. A name that GetMissionFromName cannot
    /// resolve adds a null entry.
    /// </summary>
    void UpdateCompletedMissionListFromEvent (string[] missionNames)
    {
        if (missionNames == null || missionNames.Length <= 0)
        {
            return;
        }

        for (int i = 0; i < missionNames.Length; i++)
        {
            Mission tempMission = GameController.I.missionC.GetMissionFromName(missionNames[i]);
            completedAndSkippedMissions.Add(tempMission);
        }

        // The count is overwritten rather than added to. For example, five loaded names set it to
        // 5.
        missionsComplete = missionNames.Length;
    }

    /// <summary>
    /// Applies loaded run statistics locally and broadcasts them. The purchase count goes to the
    /// shop controller instead of a field here.
    /// </summary>
    public void UpdateRunStats (float duration, int enemiesKilled, float damageDealt, float damageRepaired, int purchases)
    {
        UpdateRunStatsFromEvent(duration, enemiesKilled, damageDealt, damageRepaired, purchases);

        object[] content = new object[] { duration, enemiesKilled, damageDealt, damageRepaired, purchases };
        PhotonNetwork.RaiseEvent(NetworkingController.I.loadRunStats, content, RaiseEventOptions.Default, SendOptions.SendReliable);
    }

    /// <summary>
    /// Every value is replaced, not accumulated, including itemsPurchasedThisRun on the shop
    /// controller.
    /// </summary>
    void UpdateRunStatsFromEvent (float duration, int killed, float dealt, float repaired, int purchases)
    {
        totalRunDuration = duration;
        enemiesKilled = killed;
        damageDealt = dealt;
        hullDamageRepaired = repaired;
        GameController.I.shopC.itemsPurchasedThisRun = purchases;
    }


    /// <summary>
    /// Searches allMissions linearly by asset name, and the first match wins. An empty name returns
    /// null without logging; an unknown name logs an error and returns null.
    /// </summary>
    public Mission GetMissionFromName(string missionName)
    {
        if (missionName != "")
        {
            foreach (Mission mission in allMissions)
            {
                if (mission.name == missionName)
                {
                    return mission;
                }
            }
            Debug.LogError("Couldn't find mission named: " + missionName);
        }
        return null;
    }

    /// <summary>
    /// The list is built on first read only while it is empty. Because it is serialized, entries
    /// already saved on the component stop it from being rebuilt. tradeMission, trainingMission and
    /// swapMission are not added, so name lookup cannot resolve them.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    List<Mission> _allMissions = new List<Mission>();
    //Builds a list of all the missions for easy referencing
    public List<Mission> allMissions
    {
        get
        {
            if (_allMissions.Count <= 0)
            {
                _allMissions.Add(combatMission);
                _allMissions.Add(norgFirstCombatMission);

                _allMissions.Add(shop);
                _allMissions.Add(newCrewMission);
                _allMissions.Add(lootboxMission);


                _allMissions.Add(intro);
                _allMissions.Add(scenarioIntro);
                _allMissions.Add(demoChallengeIntro);
                _allMissions.Add(worldExit);

                _allMissions.Add(finalBossExhaust);
                _allMissions.Add(epilogue);


                _allMissions.Add(debugMission);
                

                for (int i = 0; i < combatChallengingMissions.Length; i++)
                {
                    _allMissions.Add(combatChallengingMissions[i]);
                }

                for (int i = 0; i < survivalMissions.Length; i++)
                {
                    _allMissions.Add(survivalMissions[i]);
                }

                for (int i = 0; i < bossMissions.Length; i++)
                {
                    _allMissions.Add(bossMissions[i]);
                }

                for (int i = 0; i < minigameMissions.Length; i++)
                {
                    _allMissions.Add(minigameMissions[i]);
                }

                for (int i = 0; i < encounterMissions.Length; i++)
                {
                    _allMissions.Add(encounterMissions[i]);
                }

                for (int i = 0; i < customMissions.Length; i++)
                {
                    _allMissions.Add(customMissions[i]);
                }
            }

            return _allMissions;
        }
    }

    /// <summary>
    /// Dispatches on the event code. Each cast must match the object[] layout its sender builds: a
    /// bool for the map and completion events, a name and a bool for a mission start, a string[]
    /// for loaded missions, and five values for run stats.
    /// </summary>
    void NetworkingClient_EventReceived(EventData obj)
    {
        if (obj.Code == NetworkingController.I.openMap)
        {
            bool isLeavingMission = (bool)((object[])obj.CustomData)[0];
            StartCoroutine(OpenMapCoroutine(isLeavingMission));
        }
        else if (obj.Code == NetworkingController.I.startMission)
        {
            object[] content = (object[])obj.CustomData;
            string missionName = (string)content[0];
            bool showBriefing = (bool)content[1];
            StartMissionFromEvent(missionName, showBriefing);
        }
        else if (obj.Code == NetworkingController.I.completeMission)
        {
            bool missionCompletedSuccessfully = (bool)((object[])obj.CustomData)[0];
            CompleteMissionFromEvent(missionCompletedSuccessfully);
        }
        else if (obj.Code == NetworkingController.I.loadCompletedMissions)
        {
            string[] missionNames = (string[])((object[])obj.CustomData)[0];
            UpdateCompletedMissionListFromEvent(missionNames);
        }
        else if (obj.Code == NetworkingController.I.loadRunStats)
        {
            object[] content = (object[])obj.CustomData;
            float duration = (float)content[0];
            int killed = (int)content[1];
            float dealt = (float)content[2];
            float repaired = (float)content[3];
            int purchases = (int)content[4];

            UpdateRunStatsFromEvent(duration, killed, dealt, repaired, purchases);
        }
        else if (obj.Code == NetworkingController.I.disableMapMissionTrigger)
        {
            object[] content = (object[])obj.CustomData;
            // The trigger's world position is rounded to grid cells, so (2.4, 0, 5.6) becomes (2,
            // 0, 6). Only a false value records the cell as completed, without duplicates; true is
            // ignored here.
            Vector3 worldPosition = (Vector3)content[0];
            bool value = (bool)content[1];

            Vector3Int gridPosition = Vector3Int.RoundToInt(worldPosition);
            if (!value)
            {
                if (!variables.completedMissionTriggerPositions.Contains(gridPosition))
                {
                    variables.completedMissionTriggerPositions.Add(gridPosition);
                }
            }
        }
    }

    private void OnDisable()
    {
        // Unsubscribes the handler added in OnEnable, so events arriving after the component is
        // disabled are not handled.
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
