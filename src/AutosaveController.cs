/*
 * Saves a run's state (difficulty, seeds, scenario, ship, crew, map progress, player and run
 * stats) through Easy Save, reads it back into an AutosavePersistentData and applies it to the
 * running game. Save, which only the master client completes, writes each value under an 'aut_'
 * key into a cached ES3 file and mirrors it into currentData, then stores the cache in one step
 * and shows a timed canvas. LoadFileToMemory rebuilds currentData from the stored file by the same
 * keys. LoadGameScene then pushes that data into the game controllers and raises Photon events for
 * cleared mission triggers. ClearAutosaveFile marks the file empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// Autosave system created for online mode but could potentially be used to resume a single player game session from a crash.
/// 
/// Uses easyESave to write to file and uses photon as a long underlying system of running and loading games to/from this data.
/// 
/// Many many variables to go over each scene load but designed for online mode which could be extensive.
/// All variables saved and loaded via master client only.
/// </summary>

public class AutosaveController : MonoBehaviour
{
    /// <summary>
    /// When false, Save writes nothing, but on a non-master client it still clears the file first.
    /// </summary>
    [Header("Autosave")]
    [SerializeField] private bool autosaveEnabled = true;
    /// <summary>
    /// Copied into autosaveSettings.path in Awake and also passed directly to each ES3 read in
    /// LoadFileToMemory, so writes and reads only meet while both use this name; changing it after
    /// Awake only moves the reads.
    /// </summary>
    [Tooltip("DO NOT USE PREVIOUS VARIABLE NAMES AS IT WILL BREAK - autosave, autosave.es3")]
    [ReadOnly] public string autosaveFileName = "tmwAutosave.es3";

    [Header("Canvas")]
    [SerializeField] private GameObject autosaveCanvas;
    /// <summary>
    /// Seconds the autosave canvas stays visible after each save; zero or less hides it again in
    /// the same coroutine step without waiting.
    /// </summary>
    [SerializeField] private float autosaveCanvasDuration = 4f;

    /// <summary>
    /// Latest save data held in memory, filled by Save or LoadFileToMemory and set to null by
    /// ClearAutosaveFile or a failed or empty load; LoadGameScene treats null or a false
    /// hasAutosaveData as no save.
    /// </summary>
    [Header("Debug")]
    public AutosavePersistentData currentData;

    /// <summary>
    /// Handle of the running canvas coroutine, kept so a new save can stop the old one; the
    /// coroutine sets it back to null when it finishes.
    /// </summary>
    private IEnumerator autosaveCo;
    /// <summary>
    /// Built once in Awake; every ES3 write in this class goes through it.
    /// </summary>
    private ES3Settings autosaveSettings;
    
    private void Awake()
    {
    	// Cache location means ES3.Save only changes an in-memory copy of the file; nothing
    	// reaches storage until ES3.StoreCachedFile is called with these settings, as Save and
    	// ClearAutosaveFile do after their writes.
    	autosaveSettings = new ES3Settings(ES3.Location.Cache);
    	// Set the ES3File path automatically
    	autosaveSettings.path = autosaveFileName;
    }

    /// <summary>
    /// Each value is written twice: to the ES3 cache under an 'aut_' key that LoadFileToMemory
    /// reads back by the same name, and to a new AutosavePersistentData that becomes currentData,
    /// so the master client holds the data without rereading the file. Renaming a key here without
    /// the matching change on the load side leaves that field at its default when loaded.
    /// </summary>
    public void Save()
    {
        // Any save call ends a load-from-save phase, so the flag is dropped before the role and
        // state checks can return early.
        currentlyLoadingFromSave = false;

        if (!PhotonNetwork.IsMasterClient) // called when map generated but only master client has active data
        {
            ClearAutosaveFile();
        }
       
        if (!autosaveEnabled || !PhotonNetwork.IsMasterClient) // save on map generation
        return;

		// No run to save yet or the run is over; the file from the last completed save is left as
		// it was.
		if (GameController.I == null || GameController.I.variables == null || GameController.I.variables.playerShip == null || GameController.I.gameHasEnded)
        {
            return;
        }

		// Demo runs never write an autosave.
		if (DemoController.I.demoModeEnabled)
		{
			return;
		}

        // A probe read with ES3's default settings; if ES3 throws, the save is abandoned with an
        // error before any key is written.
        try
        {
            ES3.KeyExists("aut_currentDifficulty");
        }
        catch (Exception e)
        {
            Debug.LogError("Unable to save to autosave file");
            return;
        }

        // In-memory mirror of the written values; it becomes currentData only after the cache is
        // stored.
        AutosavePersistentData saveFile = new AutosavePersistentData();

        // ---MISC---
        // Difficulty, Nightmare Level, Online Game?
        ES3.Save("aut_currentDifficulty", GameController.I.difficultyC.currentDifficulty, autosaveSettings);
        saveFile.difficulty = GameController.I.difficultyC.currentDifficulty;
        ES3.Save("aut_nightmareLevel", GameController.I.difficultyC.currentNightmareLevel, autosaveSettings);
        saveFile.nightmareLevel = GameController.I.difficultyC.currentNightmareLevel;
        // The online flag is the networking controller's connection state at the moment of saving.
        ES3.Save("aut_isOnlineGame", NetworkingController.I.isConnected, autosaveSettings);
        saveFile.isOnlineGame = NetworkingController.I.isConnected;
		// Game seed and Scenario
		ES3.Save("aut_gameSeed", GameController.I.seedC.gameSeed, autosaveSettings);
        saveFile.gameSeed = GameController.I.seedC.gameSeed;
        // Only the name is needed for predefined scenarios; LoadFileToMemory compares it with the
        // custom scenario's name to choose between a name lookup and reading the custom scenario
        // data.
        ES3.Save("aut_scenarioName", ScenarioController.I.currentScenario.name, autosaveSettings);
        saveFile.scenarioName = ScenarioController.I.currentScenario.name;
        // Save custom scenario if currently running some sort of cusotm scenario
        SaveController.I.SaveScenario(ScenarioController.I.currentScenario, autosaveSettings);
        // The scenario object is kept in memory as is; the file holds only what SaveScenario wrote
        // with autosaveSettings, which lands in the same cached file and is stored with it.
        saveFile.scenario = ScenarioController.I.currentScenario;
        // Player ship name 
        ES3.Save("aut_shipName", GameController.I.variables.hud.playerShipNameText.text, autosaveSettings);
        // The ship name is read from the HUD label text, so it is whatever that label currently
        // shows.
        saveFile.shipName = GameController.I.variables.hud.playerShipNameText.text;
        // Interactables within slots
        List<InteractableAutosaveFile> autosaveInteractables = new List<InteractableAutosaveFile>();
        // Slots come in GetComponentsInChildren order, and the list keeps one entry per slot in
        // that same order.
        InteractableSlot[] slots = GameController.I.variables.playerShip.GetComponentsInChildren<InteractableSlot>();
        if (slots != null && slots.Length > 0)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i].interactableInSlot)
                {
                    InteractableAutosaveFile ai = CreateInteractableAutosaveFile(slots[i].interactableInSlot);
                    autosaveInteractables.Add(ai);
                }
                else
                {
                    // A null entry keeps list positions aligned with slot order for empty slots;
                    // CreateInteractableAutosaveFile also returns null for an incomplete
                    // interactable, so a null entry covers both cases.
                    autosaveInteractables.Add(null);
                }
            }
        }
        ES3.Save("aut_interactables", autosaveInteractables, autosaveSettings);
        saveFile.interactables = autosaveInteractables;
        // Ammo Dispenser
        InteractableAutosaveFile ammoSave = CreateInteractableAutosaveFile(GameController.I.variables.playerShip.ammoDispensers[0]);
        // Only the first ammo dispenser is saved, and its entry is null if
        // CreateInteractableAutosaveFile rejects it.
        ES3.Save("aut_ammoDispenser", ammoSave, autosaveSettings);
        saveFile.ammoDispenser = ammoSave;
        // Mods
        List<string> autosaveMods = new List<string>();
        // Mods are stored by name only; LoadGameScene hands the names to modC.LoadSavedMods to
        // switch them back on.
        if (GameController.I.modC.activeMods.Count > 0)
        {
            for (int i = 0; i < GameController.I.modC.activeMods.Count; i++)
            {
                autosaveMods.Add(GameController.I.modC.activeMods[i].name);
            }
        }
        ES3.Save("aut_mods", autosaveMods, autosaveSettings);
        saveFile.mods = autosaveMods;
        // Ship max health
        ES3.Save("aut_maxHullHealth", GameController.I.variables.playerShip.health.maxHullHealth, autosaveSettings);
        saveFile.shipMaxHealth = GameController.I.variables.playerShip.health.maxHullHealth;
        // Grey ship health if non Nightmare mode. (already included in max hull health value in Nightmare)
        ES3.Save("aut_currentGreyDamage", GameController.I.variables.playerShip.health.currentGreyDamage, autosaveSettings);
        saveFile.shipGreyDamage = GameController.I.variables.playerShip.health.currentGreyDamage;
        // Crew names and stats
        ShipCrewController crewC = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();

        List<CharacterSelectController.CharacterName> crewMemberNames = new List<CharacterSelectController.CharacterName>(); // crew names
        List<byte[]> crewMemberStats = new List<byte[]>(); //  class vars for crew stats
        // Names and stats are parallel lists: entry i of each belongs to crew member i, so both
        // are filled in the same loop and must stay the same length.
        if (crewC.crewMembers.Count > 0)
        {
            for (int i = 0; i < crewC.crewMembers.Count; i++)
            {
                crewMemberNames.Add(crewC.crewMembers[i].model.characterName);
                crewMemberStats.Add(crewC.crewMembers[i].experience.GetStats());

            }
        }
        ES3.Save("aut_crewMemberNames", crewMemberNames, autosaveSettings);
        ES3.Save("aut_crewMemberStats", crewMemberStats, autosaveSettings);
        saveFile.crewNames = crewMemberNames;
        saveFile.crewStats = crewMemberStats;
        // Current lootbox (not required if no saved game triggered)
        LootboxAutosaveFile lootBoxSave = GameController.I.playerShipC.SaveLootBoxState();
        // Lootbox state comes ready-made from playerShipC.SaveLootBoxState and is stored whole.
        ES3.Save("aut_lootBoxState", lootBoxSave, autosaveSettings);
        saveFile.lootbox = lootBoxSave;

        // ---MAP VARIABLES---
        // Current world, type, and progress
        ES3.Save("aut_currentWorldIndex", WorldController.I.currentWorldIndex, autosaveSettings);
        saveFile.worldIndex = WorldController.I.currentWorldIndex;
        ES3.Save("aut_currentWorldType", WorldController.I.currentWorldType, autosaveSettings);
        saveFile.worldType = WorldController.I.currentWorldType;
        ES3.Save("aut_currentProgressLevel", GameController.I.progressC.currentProgressLevel, autosaveSettings);
        saveFile.progressLevel = GameController.I.progressC.currentProgressLevel;
        // Current sector
        string sectorModName = "";
        if (GameController.I.sectorC.currentlyActiveMod != null) // was not a string so saving everything as a string for consistency
        {
            sectorModName = GameController.I.sectorC.currentlyActiveMod.name;
        }
        // An empty string stands for no active sector mod; LoadGameScene only activates a mod when
        // the saved name is not empty.
        ES3.Save("aut_sectorMod", sectorModName, autosaveSettings);
        saveFile.currentSectorMod = sectorModName;
        // Current completedAndSkippedMissions
        List<string> cM = new List<string>();
        // Missions are saved by name; LoadGameScene passes the list to
        // missionC.UpdateCompletedMissionList only when it is non-empty.
        if (GameController.I.missionC.completedAndSkippedMissions.Count > 0)
        {
            for (int i = 0; i < GameController.I.missionC.completedAndSkippedMissions.Count; i++)
            {
                cM.Add(GameController.I.missionC.completedAndSkippedMissions[i].name);
            }
        }
        ES3.Save("aut_completedAndSkippedMissions", cM, autosaveSettings);
        saveFile.completedAndSkippedMissions = cM;
        // Current standardCombatMissionsCompletedThisWorld
        ES3.Save("aut_standardCombatMissionsCompletedThisWorld", GameController.I.variables.standardCombatMissionsCompletedThisWorld, autosaveSettings);
        saveFile.standardCombatMissionsCompletedThisWorld = GameController.I.variables.standardCombatMissionsCompletedThisWorld;
        // Current Non shop missions completed
        List<int> cMX = new List<int>();
        List<int> cMZ = new List<int>();
        // Trigger positions are split into X and Z integer lists with matching indices, and Y is
        // dropped and rebuilt as 0 on load. For example, positions (3,0,5) and (7,0,1) become X
        // [3,7] and Z [5,1].
        if (GameController.I.variables.completedMissionTriggerPositions.Count > 0)
        {
            for (int i = 0; i < GameController.I.variables.completedMissionTriggerPositions.Count; i++)
            {
                cMX.Add(GameController.I.variables.completedMissionTriggerPositions[i].x);
                cMZ.Add(GameController.I.variables.completedMissionTriggerPositions[i].z);
            }
        }
        ES3.Save("aut_completedMissionTriggerXPositions", cMX, autosaveSettings);
        saveFile.completedMissionTriggerXPositions = cMX;
        ES3.Save("aut_completedMissionTriggerZPositions", cMZ, autosaveSettings);
        saveFile.completedMissionTriggerZPositions = cMZ;
        // Player names, wallets, levels, xp, points
        ES3.Save("aut_startingPlayers", GameController.I.startingPlayerCharacters, autosaveSettings);
        saveFile.players = GameController.I.startingPlayerCharacters;
        // One balance per player index; LoadGameScene sets saved balance i back on player i.
        int[] aPB = GameController.I.walletC.GetAllPlayerBalances();
        ES3.Save("aut_walletBalances", aPB, autosaveSettings);
        saveFile.walletBalances = aPB;
        // Experience is written as one array per stat (levels, XP, gun, repair, move and chosen
        // points), indexed by player; LoadFileToMemory zips these back into PlayerExperience
        // objects, while the in-memory copy below keeps the controller's objects directly.
        ES3.Save("aut_playerLevels", GameController.I.experienceC.GetAllPlayerLevels(), autosaveSettings);
        ES3.Save("aut_playerXPs", GameController.I.experienceC.GetAllPlayerXPs(), autosaveSettings);
        ES3.Save("aut_playerGunPoints", GameController.I.experienceC.GetAllPlayerPoints(ExperienceController.SkillType.gun), autosaveSettings);
        ES3.Save("aut_playerRepairPoints", GameController.I.experienceC.GetAllPlayerPoints(ExperienceController.SkillType.repair), autosaveSettings);
        ES3.Save("aut_playerMovePoints", GameController.I.experienceC.GetAllPlayerPoints(ExperienceController.SkillType.move), autosaveSettings);
        ES3.Save("aut_playerChosenPoints", GameController.I.experienceC.GetPlayerChosenPoints(), autosaveSettings);
        saveFile.playerExperienceStats = GameController.I.experienceC.playerExperienceStats;
        // END mission stats (duration, enemies killed, damage dealt, hull repaired, purchases)
        ES3.Save("aut_duration", GameController.I.missionC.totalRunDuration, autosaveSettings);
        // Run totals for the end-of-run stats, restored together through missionC.UpdateRunStats.
        saveFile.duration = GameController.I.missionC.totalRunDuration;
        ES3.Save("aut_enemiesKilled", GameController.I.missionC.enemiesKilled, autosaveSettings);
        saveFile.enemiesKilled = GameController.I.missionC.enemiesKilled;
        ES3.Save("aut_damageDealt", GameController.I.missionC.damageDealt, autosaveSettings);
        saveFile.damageDealt = GameController.I.missionC.damageDealt;
        ES3.Save("aut_hullDamageRepaired", GameController.I.missionC.hullDamageRepaired, autosaveSettings);
        saveFile.damageRepaired = GameController.I.missionC.hullDamageRepaired;
        ES3.Save("aut_itemsPurchasedThisRun", GameController.I.shopC.itemsPurchasedThisRun, autosaveSettings);
        saveFile.purchases = GameController.I.shopC.itemsPurchasedThisRun;
        
        // SEEDS
        ES3.Save("aut_mapSeed", GameController.I.seedC.mapSeed, autosaveSettings);
        // The map seed and each generator's use count are saved so LoadGameScene can hand them
        // back to seedC ahead of the other restore steps.
        saveFile.mapSeed = GameController.I.seedC.mapSeed;
        ES3.Save("aut_mapSeedUseCount", GameController.I.seedC.mapSeedUseCount, autosaveSettings);
        saveFile.mapSeedUses = GameController.I.seedC.mapSeedUseCount;
        ES3.Save("aut_mapSeedUsesWhenMapGenerated", GameController.I.seedC.mapSeedUsesWhenMapGenerated, autosaveSettings);
        // Use count taken when the map was generated; on load a value above zero is passed with
        // mapSeed to GenerateNewMapRandom.
        saveFile.mapSeedUsesWhenMapGenerated = GameController.I.seedC.mapSeedUsesWhenMapGenerated;
        ES3.Save("aut_crewSeedUseCount", GameController.I.seedC.crewSeedUseCount, autosaveSettings);
        saveFile.crewSeedUses = GameController.I.seedC.crewSeedUseCount;
        ES3.Save("aut_shopSeedUseCount", GameController.I.seedC.shopSeedUseCount, autosaveSettings);
        saveFile.shopSeedUses = GameController.I.seedC.shopSeedUseCount;
        ES3.Save("aut_modSeedUseCount", GameController.I.seedC.modSeedUseCount, autosaveSettings);
        saveFile.modSeedUses = GameController.I.seedC.modSeedUseCount;
        ES3.Save("aut_progressSeedUseCount", GameController.I.seedC.progressSeedUseCount, autosaveSettings);
        saveFile.progressSeedUses = GameController.I.seedC.progressSeedUseCount;
        ES3.Save("aut_sectorSeedUseCount", GameController.I.seedC.sectorSeedUseCount, autosaveSettings);
        saveFile.sectorSeedUses = GameController.I.seedC.sectorSeedUseCount;

        // --- AUTOSAVE DATA ---
        ES3.Save("aut_hasData", true, autosaveSettings);
        // hasData is written after every other key; the load side ignores the file unless this key
        // exists and reads true.
        saveFile.hasAutosaveData = true;
       
        // A single store writes the whole cached file, custom scenario data included, to storage;
        // before this point none of the writes above are in the file.
        ES3.StoreCachedFile(autosaveSettings);
        currentData = saveFile;

        // Stopping a running animation before starting a new one restarts the timer, so
        // back-to-back saves keep the canvas up for the full duration after the latest save.
        if (autosaveCo != null)
        {
            StopCoroutine(autosaveCo);
        }
        autosaveCo = ShowAutosaveAnimation();
        StartCoroutine(autosaveCo);
    }

    /// <summary>
    /// Shows the autosave canvas for autosaveCanvasDuration seconds, then hides it and clears
    /// autosaveCo to mark that no animation is running. When a new save stops it early, the canvas
    /// stays on until the replacement coroutine hides it.
    /// </summary>
    IEnumerator ShowAutosaveAnimation()
    {
        autosaveCanvas.SetActive(true);

        if (autosaveCanvasDuration > 0)
        {
            yield return new WaitForSeconds(autosaveCanvasDuration);
        }

        autosaveCanvas.SetActive(false);
        autosaveCo = null;
        yield return null;
    }

    /// <summary>
    /// Reads by autosaveFileName with ES3's default settings rather than autosaveSettings, so it
    /// sees only data that StoreCachedFile has already stored. Each load passes the fresh object's
    /// own field as the default, so a missing key leaves that field at its initial value instead of
    /// throwing. currentData ends null when the file is absent, unreadable, lacks the hasData key,
    /// or holds hasData false.
    /// </summary>
    public void LoadFileToMemory()
    {
        AutosavePersistentData persistentData = null;

        if (!ES3.FileExists(autosaveFileName))
        {
            currentData = null;
            return;
        }
        try
        {
            // A probe read; if ES3 throws while opening the file, currentData is cleared and
            // loading stops.
            ES3.KeyExists("aut_hasData", autosaveFileName);
        }
        catch (Exception e)
        {
            Debug.LogError("Unable to load autosave");
            currentData = null;
            return;
        }

        // Without the hasData key, persistentData stays null and the check at the end clears
        // currentData.
        if (ES3.KeyExists("aut_hasData", autosaveFileName))
        {
            persistentData = new AutosavePersistentData();
            // Difficulty, Nightmare level, online mode variables, game seed, scenario
            persistentData.difficulty = ES3.Load("aut_currentDifficulty", autosaveFileName, persistentData.difficulty);
            persistentData.nightmareLevel = ES3.Load("aut_nightmareLevel", autosaveFileName, persistentData.nightmareLevel);
            persistentData.isOnlineGame = ES3.Load("aut_isOnlineGame", autosaveFileName, persistentData.isOnlineGame);

            // The generic Load with no default is only called after KeyExists, since it throws on
            // a missing key.
            if (ES3.KeyExists("aut_gameSeed", autosaveFileName))
            {
                persistentData.gameSeed = ES3.Load<string>("aut_gameSeed", autosaveFileName);
            }
            // Scenario or custom scenario
            persistentData.scenarioName = ES3.Load("aut_scenarioName", autosaveFileName, persistentData.scenarioName);
            // If its custom scenario, load that data (else is auto normal or mods)    
            if (persistentData.scenarioName == ScenarioController.I.customScenario.name)
            {
                // When the saved name matches the custom scenario's name, the full scenario
                // written by SaveScenario is read back from the same file.
                persistentData.scenario = SaveController.I.LoadScenario(autosaveFileName);
            }
            else // easier to grab predefined names from scripted object (all other options are predefined string names)
            {
                persistentData.scenario = ScenarioController.I.GetScenarioFromName(persistentData.scenarioName);
            }
            // Ship name and Interactables      
            if (ES3.KeyExists("aut_shipName", autosaveFileName))
            {
                persistentData.shipName = ES3.Load<string>("aut_shipName", autosaveFileName);
            }
            persistentData.interactables = ES3.Load("aut_interactables", autosaveFileName, persistentData.interactables);
            persistentData.ammoDispenser = ES3.Load("aut_ammoDispenser", autosaveFileName, persistentData.ammoDispenser);
            // Mods
            persistentData.mods = ES3.Load("aut_mods", autosaveFileName, persistentData.mods);
            // Ship max and grey health
            persistentData.shipMaxHealth = ES3.Load("aut_maxHullHealth", autosaveFileName, persistentData.shipMaxHealth);
            persistentData.shipGreyDamage = ES3.Load("aut_currentGreyDamage", autosaveFileName, persistentData.shipGreyDamage);
            // Crew names and stats
            persistentData.crewNames = ES3.Load("aut_crewMemberNames", autosaveFileName, persistentData.crewNames);
            persistentData.crewStats = ES3.Load("aut_crewMemberStats", autosaveFileName, persistentData.crewStats);
            // Lootbox with class members of itsmaster, rarity and mod name
            persistentData.lootbox = ES3.Load("aut_lootBoxState", autosaveFileName, persistentData.lootbox);
            // World number, World type (safe colony or dangerous core), Progression level
            persistentData.worldIndex = ES3.Load("aut_currentWorldIndex", autosaveFileName, persistentData.worldIndex);
            persistentData.worldType = ES3.Load("aut_currentWorldType", autosaveFileName, persistentData.worldType);
            persistentData.progressLevel = ES3.Load("aut_currentProgressLevel", autosaveFileName, persistentData.progressLevel);
            // Current ScavZone, completedMissoons, skippedMissions, completedmissiontriggerpositions
            persistentData.currentSectorMod = ES3.Load("aut_sectorMod", autosaveFileName, persistentData.currentSectorMod);
            persistentData.completedAndSkippedMissions = ES3.Load("aut_completedAndSkippedMissions", autosaveFileName, persistentData.completedAndSkippedMissions);
            persistentData.standardCombatMissionsCompletedThisWorld = ES3.Load("aut_standardCombatMissionsCompletedThisWorld", autosaveFileName, persistentData.standardCombatMissionsCompletedThisWorld);
            persistentData.completedMissionTriggerXPositions = ES3.Load("aut_completedMissionTriggerXPositions", autosaveFileName, persistentData.completedMissionTriggerXPositions);
            persistentData.completedMissionTriggerZPositions = ES3.Load("aut_completedMissionTriggerZPositions", autosaveFileName, persistentData.completedMissionTriggerZPositions);
            // Player names, wallets, levels, xp, points
            persistentData.players = ES3.Load("aut_startingPlayers", autosaveFileName, persistentData.players);
            persistentData.walletBalances = ES3.Load("aut_walletBalances", autosaveFileName, persistentData.walletBalances);
            // Each stat array starts as four zeros, the fallback used if its key is missing; a
            // loaded array replaces it with whatever length was saved.
            int[] playerLevels = new int[4];
            int[] playerXPs = new int[4];
            int[] playerGunPoints = new int[4];
            int[] playerRepairPoints = new int[4];
            int[] playerMovePoints = new int[4];
            int[] playerChosenPoints = new int[4];
            playerLevels = ES3.Load("aut_playerLevels", autosaveFileName, playerLevels);
            playerXPs = ES3.Load("aut_playerXPs", autosaveFileName, playerXPs);
            playerGunPoints = ES3.Load("aut_playerGunPoints", autosaveFileName, playerGunPoints);
            playerRepairPoints = ES3.Load("aut_playerRepairPoints", autosaveFileName, playerRepairPoints);
            playerMovePoints = ES3.Load("aut_playerMovePoints", autosaveFileName, playerMovePoints);
            playerChosenPoints = ES3.Load("aut_playerChosenPoints", autosaveFileName, playerChosenPoints);
            // Entry i pairs the i-th value of every stat array with player index i; for example, a
            // level of 2 and XP of 150 at index 0 give PlayerExperience(0, 2, 150, ...).
            persistentData.playerExperienceStats = new PlayerExperience[4];
            for (int i = 0; i < playerLevels.Length; i++)
            {
                PlayerExperience ex = new PlayerExperience(i, playerLevels[i], playerXPs[i], playerGunPoints[i], playerRepairPoints[i], playerMovePoints[i], playerChosenPoints[i]);
                persistentData.playerExperienceStats[i] = ex;
            }
            // END mission stats (duration, enemies killed, damage dealt, hull repaired, purchases)
            persistentData.duration = ES3.Load("aut_duration", autosaveFileName, persistentData.duration);
            persistentData.enemiesKilled = ES3.Load("aut_enemiesKilled", autosaveFileName, persistentData.enemiesKilled);
            persistentData.damageDealt = ES3.Load("aut_damageDealt", autosaveFileName, persistentData.damageDealt);
            persistentData.damageRepaired = ES3.Load("aut_hullDamageRepaired", autosaveFileName, persistentData.damageRepaired);
            persistentData.purchases = ES3.Load("aut_itemsPurchasedThisRun", autosaveFileName, persistentData.purchases);
            // Seeds
            persistentData.mapSeed = ES3.Load("aut_mapSeed", autosaveFileName, persistentData.mapSeed);
            persistentData.mapSeedUses = ES3.Load("aut_mapSeedUseCount", autosaveFileName, persistentData.mapSeedUses);
            persistentData.mapSeedUsesWhenMapGenerated = ES3.Load("aut_mapSeedUsesWhenMapGenerated", autosaveFileName, persistentData.mapSeedUsesWhenMapGenerated);
            persistentData.crewSeedUses = ES3.Load("aut_crewSeedUseCount", autosaveFileName, persistentData.crewSeedUses);
            persistentData.shopSeedUses = ES3.Load("aut_shopSeedUseCount", autosaveFileName, persistentData.shopSeedUses);
            persistentData.modSeedUses = ES3.Load("aut_modSeedUseCount", autosaveFileName, persistentData.modSeedUses);
            persistentData.progressSeedUses = ES3.Load("aut_progressSeedUseCount", autosaveFileName, persistentData.progressSeedUses);
            persistentData.sectorSeedUses = ES3.Load("aut_sectorSeedUseCount", autosaveFileName, persistentData.sectorSeedUses);

            // hasData is read last; after ClearAutosaveFile it is false, which the check below
            // turns into a null currentData.
            persistentData.hasAutosaveData = ES3.Load("aut_hasData", autosaveFileName, persistentData.hasAutosaveData);

        }

        if (persistentData != null && persistentData.hasAutosaveData)
        {
            currentData = persistentData;
        }
        else
        {
            currentData = null;
        }
    }

    /// <summary>
    /// Writes hasData = false into the cached file and stores it, so LoadFileToMemory then treats
    /// the file as empty, while the other keys stay in the file.
    /// </summary>
    public void ClearAutosaveFile()
    {
        ES3.Save("aut_hasData", false, autosaveSettings);
        ES3.StoreCachedFile(autosaveSettings);
        // Dropping the in-memory copy means a following LoadGameScene rereads the file, finds
        // hasData false, logs an error and returns.
        currentData = null;
        currentlyLoadingFromSave = false;
    }

    /// <summary>
    /// Reset to false by Save and ClearAutosaveFile; this class only ever resets it.
    /// </summary>
    public bool currentlyLoadingFromSave;
    /// <summary>
    /// Applies currentData to the running game on the master client while still in the first world.
    /// Seed counters and map randomness go first, then the ship, mods, world, progression,
    /// missions, sector mod, trigger positions, wallets, experience and run stats, and
    /// sceneResumedFromSave is set only after all of them have run.
    /// </summary>
    public void LoadGameScene()
    {
        if (!PhotonNetwork.IsMasterClient || WorldController.I.currentWorldIndex > 0) // players load data slightly later in 08_GameBootUp after startingPlayers has loaded else they have no character data to check when we fire the events to resume from save
            return;                                                                   // so no data detected in currentData so we need to do a LoadFileToMemory call (which works as long as character names have been updated)
        
        // If nothing usable is in memory, the file is read once; a second miss logs an error and
        // leaves the game untouched.
        if (currentData == null || !currentData.hasAutosaveData)
        {
            LoadFileToMemory();

            if (currentData == null || !currentData.hasAutosaveData)
            {
                Debug.LogError("Trying to load autosave for game scene and no saved data detected");
                return;
            }
        }

        // Seed counters are restored ahead of every other step below.
        GameController.I.seedC.UpdatePlayerSeedUseCount(currentData);
        // A zero count means no map generation was recorded, so the map random is not regenerated.
        if (currentData.mapSeedUsesWhenMapGenerated > 0)
        {
            GameController.I.seedC.GenerateNewMapRandom(currentData.mapSeed, currentData.mapSeedUsesWhenMapGenerated); // map should already be resumed
        }

        GameController.I.playerShipC.LoadAutosaveData(currentData);
		GameController.I.modC.LoadSavedMods(currentData.mods); // pass in the mod string - master client will do call which sends events for everyone to turn on the right mods (including master's)
		// A saved worldIndex of 2 calls CompleteWorld(1); a saved 0 skips the call and stays in
		// the current world.
		if (currentData.worldIndex > 0)
        {
            WorldController.I.CompleteWorld(currentData.worldIndex - 1); // pass in completed world -1 which will then pivot/move us to that world
                                                                         // which will keep the 'variable' world type from save too
        }
        GameController.I.progressC.UpdateProgressionLevel(currentData.progressLevel);
        if (currentData.completedAndSkippedMissions.Count > 0)
        {
            GameController.I.missionC.UpdateCompletedMissionList(currentData.completedAndSkippedMissions);
        }

        GameController.I.variables.standardCombatMissionsCompletedThisWorld = currentData.standardCombatMissionsCompletedThisWorld;

        // An empty name means no sector mod was active at save time.
        if (currentData.currentSectorMod != "")
        {
			GameController.I.sectorC.ActivateSectorMod(GameController.I.sectorC.GetSectorModByName(currentData.currentSectorMod));
		}

        // The list is cleared first so the saved positions replace, rather than add to, any
        // already present.
        GameController.I.variables.completedMissionTriggerPositions.Clear();
        if (currentData.completedMissionTriggerXPositions.Count > 0)
        {
            for (int i = 0; i < currentData.completedMissionTriggerXPositions.Count; i++)
            {
                // X and Z lists are read at the same index, so they must hold the same count; Y is
                // always 0 here.
                Vector3Int tilePosition = new Vector3Int(currentData.completedMissionTriggerXPositions[i], 0, currentData.completedMissionTriggerZPositions[i]);
              
                GameController.I.variables.completedMissionTriggerPositions.Add(tilePosition);

                // Each trigger is sent as a plain Vector3 plus false in a reliable Photon event
                // under the disableMapMissionTrigger code with default options.
                Vector3 v = new Vector3(tilePosition.x, tilePosition.y, tilePosition.z);
                object[] content = new object[] { v, false };
                PhotonNetwork.RaiseEvent(NetworkingController.I.disableMapMissionTrigger, content, RaiseEventOptions.Default, SendOptions.SendReliable);
            }
        }

        // A null or empty array leaves every wallet unchanged.
        if (currentData.walletBalances != null && currentData.walletBalances.Length != 0)
        {
            for (int i = 0; i < currentData.walletBalances.Length; i++)
            {
                GameController.I.walletC.SetPlayerBalance(i, currentData.walletBalances[i]);
            }
        }

        // Receives the PlayerExperience array that LoadFileToMemory rebuilt, or the controller's
        // own objects when currentData came from Save.
        GameController.I.experienceC.LoadPlayerExperiences(currentData.playerExperienceStats);

        GameController.I.missionC.UpdateRunStats(currentData.duration, currentData.enemiesKilled, currentData.damageDealt, currentData.damageRepaired, currentData.purchases); 

        // Reached only when every step above has run.
        GameController.I.variables.sceneResumedFromSave = true;
    }

    /// <summary>
    /// Copies an interactable's item name, stats and filled upgrades into a serializable record;
    /// returns null when the interactable, its item name, its upgrade component or its stats are
    /// absent, which Save stores as a null entry.
    /// </summary>
    private InteractableAutosaveFile CreateInteractableAutosaveFile(Interactable interactable)
    {
        if (interactable == null || interactable.shopItem.name == null || interactable.interactableUpgrade == null || interactable.interactableUpgrade.interactableStats == null)
        {
            return null;
        }

        InteractableAutosaveFile iAF = new InteractableAutosaveFile();
        iAF.itemName = interactable.shopItem.name;
        iAF.rarity = interactable.interactableUpgrade.interactableStats.rarity;
        iAF.maxHealth = interactable.interactableUpgrade.interactableStats.maxHealth;
        iAF.capacity = interactable.interactableUpgrade.interactableStats.capacity;
        iAF.cooldown = interactable.interactableUpgrade.interactableStats.cooldown;
        iAF.damage = interactable.interactableUpgrade.interactableStats.damage;
        iAF.armor = interactable.interactableUpgrade.interactableStats.armor;
        
        // Empty upgrade slots are skipped, so the three upgrade lists stay parallel but can be
        // shorter than the slot array: slots [A, empty, B] give two entries, A at 0 and B at 1,
        // and the slot positions are not kept.
        if (interactable.interactableUpgrade.upgradeSlots.Length > 0)
        {
            for (int i = 0; i < interactable.interactableUpgrade.upgradeSlots.Length; i++)
            {
                if (interactable.interactableUpgrade.upgradeSlots[i].currentUpgradeInSlot)
                {
                    iAF.upgradeTypes.Add(interactable.interactableUpgrade.upgradeSlots[i].currentUpgradeInSlot.type);
                    iAF.upgradeRarities.Add(interactable.interactableUpgrade.upgradeSlots[i].currentUpgradeInSlot.rarity);
                    iAF.upgradeEffects.Add(interactable.interactableUpgrade.upgradeSlots[i].currentUpgradeInSlot.effectMultiplier);
                }
            }
        }

        return iAF;
    }

}

/// <summary>
/// Serializable so ES3 can store it inside the aut_interactables list and under aut_ammoDispenser;
/// the three upgrade lists are parallel, one entry per filled upgrade slot.
/// </summary>
[Serializable]
public class InteractableAutosaveFile //saved values and class variables in Interactable
{
    public string itemName = "";

    public Upgrade.Rarity rarity;
    public int maxHealth;
    public int capacity;
    
    public float cooldown;
    public float damage;
    public float armor;

    public List<Upgrade.Type> upgradeTypes = new List<Upgrade.Type>();
    public List<Upgrade.Rarity> upgradeRarities = new List<Upgrade.Rarity>();
    public List<float> upgradeEffects = new List<float>();
}

/// <summary>
/// Serializable record produced by playerShipC.SaveLootBoxState and stored under aut_lootBoxState;
/// every list starts empty rather than null, so a new instance serializes with empty lists.
/// </summary>
[Serializable]
public class LootboxAutosaveFile
{
    public List<string> shopItemNames = new List<string>();
    public List<Upgrade.Rarity> shopItemRarities = new List<Upgrade.Rarity>();
    public List<string> mods = new List<string>();
    public List<Upgrade.Type> upgradeTypes = new List<Upgrade.Type>();
    public List<Upgrade.Rarity> upgradeRarities = new List<Upgrade.Rarity>();
    public List<float> upgradeEffects = new List<float>();
}
