/*
 * Holds one run's autosave as plain public fields: setup options, ship state, map progress,
 * per-player data, run statistics and seed use counters. Every member is a field with a default
 * value and there is no logic, so the code that saves and loads a run decides what is written and
 * read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marked serializable so a serializer can write and read its public fields.
/// </summary>
[Serializable]
public class AutosavePersistentData
{
   [Header("Setup")]
   [Tooltip("Used to wipe autosave file without deleting it (because Steam Cloud saves would un-delete it), default to false unless actually saving data")]
   public bool hasAutosaveData = false;   
   public string gameSeed = "";
   public DifficultyController.Difficulty difficulty = DifficultyController.Difficulty.normal;
   public int nightmareLevel = 0;   
   public bool isOnlineGame = false; 
   public string scenarioName = "";
   public Scenario scenario;

   public string shipName = "";
   [Header("Ship")]
   public int shipType;
   public List<InteractableAutosaveFile> interactables = new List<InteractableAutosaveFile>();
   public InteractableAutosaveFile ammoDispenser;
   public float shipMaxHealth;    
   public float shipGreyDamage;
   public List<CharacterSelectController.CharacterName> crewNames = new List<CharacterSelectController.CharacterName>();
   /// <summary>
   /// Holds one byte array per entry; no size or layout is fixed here.
   /// </summary>
   public List<byte[]> crewStats = new List<byte[]>();
   public List<string> mods = new List<string>();
   public LootboxAutosaveFile lootbox;

   [Header("Progress")]
   public int worldIndex = 0;
   public WorldController.WorldType worldType;
   public float progressLevel = 1;
   public string currentSectorMod = "";
   public int standardCombatMissionsCompletedThisWorld = 0;  
   public List<string> completedAndSkippedMissions = new List<string>();   //Distinct names of missions to determine which missions to randomly choose next
   /// <summary>
   /// Trigger positions are stored as separate X and Z integer lists instead of vectors.
   /// </summary>
   public List<int> completedMissionTriggerXPositions = new List<int>();
   public List<int> completedMissionTriggerZPositions  = new List<int>();

   [Header("Players")]
   public CharacterSelectController.CharacterName[] players;
   public int[] walletBalances;
   public PlayerExperience[] playerExperienceStats; //Level, XP, Max HP upgrades

   [Header("Run Stats")]
   public float duration = 0;
   public int enemiesKilled = 0;
   public float damageDealt = 0;
   public float damageRepaired = 0;
   public int purchases = 0;

   [Header("Seeds")]
   public int mapSeed;
   public int mapSeedUses;
   public int mapSeedUsesWhenMapGenerated;
   public int crewSeedUses;
   public int shopSeedUses;
   public int modSeedUses;
   public int progressSeedUses;
   public int sectorSeedUses;
}
