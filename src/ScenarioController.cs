/*
 * A persistent singleton that holds the selectable scenarios and decides which one is current.
 * Reading currentScenario lazily syncs from the Photon room: when the room differs from the last
 * one synced, it reads the "sce" abbreviation and the "customScenario" array from the room's
 * custom properties. It then resolves them to a scenario, applies that scenario through
 * SetScenario and saves it. SetScenario also swaps the player ship's materials to the scenario's
 * skin. The class also spawns starting loot on the master client, resolves enemy override
 * interactables through the shop, looks scenarios up by asset name, and records completed scenario
 * and difficulty pairs in the saved stats.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Serialization;

public class ScenarioController : MonoBehaviour
{
    /// <summary>
    /// The live instance, assigned in Awake. Other scripts reach the controller only through this
    /// field.
    /// </summary>
    public static ScenarioController I;
    
    public List<Scenario> scenarios = new List<Scenario>();

    public Scenario defaultScenario;

    public Scenario customScenario;
    
    //public properties
    [Header("Debug")]
    [ReadOnly][SerializeField] private Scenario _currentScenario;

    /// <summary>
    /// Together with syncedRoom, records which room's properties were last applied. Any change of
    /// room object triggers another sync on the next read of currentScenario.
    /// </summary>
    [ReadOnly] private bool scenarioSynced;
    private Room syncedRoom;
    public Scenario currentScenario
    {
        get
        {
            // SyncScenario does nothing outside a room and leaves the flag unset, so every read
            // retries until a room exists. After leaving a room, the mismatch with null also calls
            // it, but it returns early and the last scenario stays current.
            if (!scenarioSynced || syncedRoom != PhotonNetwork.CurrentRoom)
            {
                SyncScenario();
            }

            // The fallback runs after the sync attempt, so a sync that set nothing still yields
            // defaultScenario rather than null.
            if (_currentScenario == null)
            {
                _currentScenario = defaultScenario;
            }
            
            return _currentScenario;
        }
    }
    
    //private functions
    private void Awake()
    {
        // A second copy, for example from reloading the scene that holds it, destroys its whole
        // game object and keeps the first instance.
        if (I != this && I != null)
        {
            Destroy(this.gameObject);
            return;
        }

        I = this;

        DontDestroyOnLoad(this.gameObject);
    }

    //set
    public void SetScenario(Scenario toScenario)
    {
        // A null argument falls back to defaultScenario. The skin check below dereferences the
        // result, so defaultScenario must be assigned.
        if (toScenario == null)
        {
            _currentScenario = defaultScenario;
        }
        else
        {
            _currentScenario = toScenario;
        }

        // A skin is applied only when the scenario has one and the player ship already exists.
        // Otherwise the ship's materials are left as they are.
        if (_currentScenario.skin)
        {
            if (GameController.I && GameController.I.variables && GameController.I.variables.playerShip)
            {
                var materialSwappers = GameController.I.variables.playerShip.GetComponentsInChildren<ShipMaterialSwapper>();

                if (materialSwappers != null && materialSwappers.Length > 0)
                {
                    for (int i = 0; i < materialSwappers.Length; i++)
                    {
                        materialSwappers[i].SwapMaterials(_currentScenario.skin);
                    }
                }
            }
        }
    }

    //multiplayer
    private void SyncScenario()
    {
        Room room = PhotonNetwork.CurrentRoom;

        if (room == null)
        {
            return;
        }

        // The flags are set before the properties are read, so a room without the keys still
        // counts as synced and is not re-read on every access.
        scenarioSynced = true;
        syncedRoom = room;

        Hashtable roomProperties = room.CustomProperties;

        if (roomProperties != null)
        {
            object scenarioAbbreviation = null;
            object customScenarioVariables = null;
            roomProperties.TryGetValue("sce", out scenarioAbbreviation);
            roomProperties.TryGetValue("customScenario", out customScenarioVariables);

            // Without an "sce" entry, the current scenario is left unchanged.
            if (scenarioAbbreviation != null)
            {
                Scenario receivedScenario = GetScenarioFromAbbreviation(scenarioAbbreviation, customScenarioVariables);
                
                SetScenario(receivedScenario);

                // The save receives receivedScenario itself. For an unknown abbreviation that is
                // null, even though SetScenario has already substituted the default.
                SaveController.I.SaveScenario(receivedScenario);
            }
        }
    }

    public void SpawnStartingItemsAndUpgrades(Scenario scenario)
    {
        // Only the master client spawns starting loot; every other client returns here.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        
        bool loadSavedItems = false;

        string[] savedItemNames = null;
        byte[] savedItemRarityArray = null;
        byte[] savedUpgradeTypeArray = null;
        byte[] savedUpgradeRarityArray = null;
        float[] savedUpgradeAmountArray = null;
        string[] savedModNames = null;

        // Each of the three groups below is filled only when its array is non-empty. Groups left
        // unset are passed on as null.
        if (GameController.I.variables.playerShip)
        {
            if (scenario.startingItems != null && scenario.startingItems.Length > 0)
            {
                savedItemNames = scenario.startingItems;
                savedItemRarityArray = scenario.startingItemRarities;
                loadSavedItems = true;
            }
            
            if (scenario.startingUpgrades != null && scenario.startingUpgrades.Length > 0)
            {
                savedUpgradeTypeArray = scenario.startingUpgrades;
                savedUpgradeRarityArray = scenario.startingUpgradeRarities;
                // Amounts are computed per index from the type and rarity. For example,
                // startingUpgrades {1} with rarities {2} gives one amount, from
                // CalculateUpgradeStat((Upgrade.Type)1, (Upgrade.Rarity)2).
                savedUpgradeAmountArray = new float[scenario.startingUpgrades.Length];

                for (int i = 0; i < scenario.startingUpgrades.Length; i++)
                {
                    savedUpgradeAmountArray[i] = GameController.I.upgradeC.CalculateUpgradeStat((Upgrade.Type) savedUpgradeTypeArray[i],
                        (Upgrade.Rarity) savedUpgradeRarityArray[i]);
                }

                loadSavedItems = true;
            }
            
            if (scenario.startingMods != null && scenario.startingMods.Length > 0)
            {
                savedModNames = scenario.startingMods;
                loadSavedItems = true;
            }

            // A single call delivers items, upgrades and mods together, so they end up in the same
            // loot box.
            if (loadSavedItems)
            {
                GameController.I.variables.playerShip.GetComponent<LootBoxController>().SpawnOrFillLootBox(savedUpgradeRarityArray, 
                    savedUpgradeTypeArray,
                    savedUpgradeAmountArray,
                    savedModNames,
                    savedItemNames,
                    savedItemRarityArray, 
                    false);
            }
        }
        
    }
    
    public GameObject GetEnemyOverrideInteractable(Scenario scenario)
    {
        // The shop lookup runs only for a non-empty override name and an existing GameController.
        // An unknown name or a shop item that isn't found returns null.
        if (scenario != null && 
            scenario.enemyInteractableOverride != "" &&
            GameController.I != null)
        {
            ShopItem itemToSpawn = GameController.I.shopC.GetShopItemFromName(scenario.enemyInteractableOverride);

            if (itemToSpawn)
            {
                return itemToSpawn.interactablePrefab;
            }
        }

        return null;
    }
    
    //private functions
    private Scenario GetScenarioFromAbbreviation(object abbreviationObject, object customScenarioVariables)
    {
        // Resolution order is the default abbreviation, then the custom abbreviation, then a
        // linear search of scenarios; no match returns null. A non-string abbreviation object
        // throws when cast.
        string abbreviation = "";
        object[] customScenarioVariablesArray = null;
        
        if (abbreviationObject != null)
        {
            abbreviation = (string)abbreviationObject;
        }

        if (customScenarioVariables != null)
        {
            customScenarioVariablesArray = (object[])customScenarioVariables;
        }
        
        if (abbreviation == defaultScenario.abbreviationKey)
        {
            return defaultScenario;
        }

        if (abbreviation == customScenario.abbreviationKey)
        {
            // This local shadows the customScenario field, which the condition above still refers
            // to. A new instance is built on each call and filled from the room's array. If the
            // array is missing or short, the conversion logs an error and the instance keeps its
            // defaults.
            Scenario customScenario = ScriptableObject.CreateInstance<Scenario>();
            
            customScenario.ConvertFromCustomScenarioObjectArray(customScenarioVariablesArray);
            
            return customScenario;
        }

        for (int i = 0; i < scenarios.Count; i++)
        {
            if (scenarios[i].abbreviationKey == abbreviation)
            {
                return scenarios[i];
            }
        }
        
        return null;
    }

    /// <summary>
    /// Matches on the asset's Object.name, not on its localization or abbreviation keys. An empty
    /// name returns null.
    /// </summary>
    public Scenario GetScenarioFromName(string scenarioName)
    {
        if (scenarioName != "")
        {
            if (scenarioName == defaultScenario.name)
            {
                return defaultScenario;
            }
            
            else if (scenarioName == customScenario.name)
            {
                // The custom name yields a fresh instance with default values, not the
                // customScenario asset itself.
                return ScriptableObject.CreateInstance<Scenario>();
            }

            else
            {
                for (int i = 0; i < scenarios.Count; i++)
                {
                    if (scenarioName == scenarios[i].name)
                    {
                        return scenarios[i];
                    }
                }
            }
        }

        return null;
    }

    public void CompleteScenario(Scenario scenario, DifficultyController.Difficulty difficulty)
    {
        if (scenario == null)
        {
            return;
        }

        // The saved names and difficulties are parallel lists, and entry i of one belongs to entry
        // i of the other. Both lists are appended together below to keep them aligned.
        PlayerScenarioStatsPersistentData data = SaveController.I.LoadPlayerScenarioStats();
        
        //check for duplicates
        string newName = scenario.name;

        if (data.scenarioNames.Count > 0)
        {
            for (int i = 0; i < data.scenarioNames.Count; i++)
            {
                // A pair counts as a duplicate only when both name and difficulty match.
                // Completing "A" on easy and then on hard stores two entries.
                if (data.scenarioNames[i] == newName && data.scenarioDifficulties[i] == difficulty)
                {
                    return;
                }
            }
        }

        data.scenarioNames.Add(newName);
        data.scenarioDifficulties.Add(difficulty);

        SaveController.I.SavePlayerScenarioStats(data);
    }

    public void ClearCompletedScenarios()
    {
        // Saving a fresh data object replaces all stored completions with empty lists.
        PlayerScenarioStatsPersistentData data = new PlayerScenarioStatsPersistentData();
        
        SaveController.I.SavePlayerScenarioStats(data);
    }
}
