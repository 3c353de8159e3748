/*
 * Holds the catalogue of mods and the run's active list, and keeps active mods in step across the
 * Photon room. The set of mods is found by reflection over its own public mod fields, and at start
 * the unlocked ones become the random pool. ActivateMod applies a mod locally and raises a network
 * event carrying the mod's asset name. Receivers resolve that name and apply it through the same
 * path, which also fires modActivatedEvent. CalculateModReward fills the ship's loot box with a
 * random unheld mod and the translator.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

public class ModController : MonoBehaviour
{
    public GameObject modPackagePrefab;

    [Header("Debug")]
    [Tooltip("All possible mods, unlocked and locked")]
    [ReadOnly] [SerializeField] private List<Mod> _allMods = new List<Mod>();
    public List<Mod> allMods { get {
            // Built on first access and cached; later calls return the same list while it is
            // non-empty.
            if (_allMods.Count <= 0)
            {
                // GetFields with no flags returns public fields only, so the private lists are
                // left out.
                FieldInfo[] fields = GetType().GetFields();

                List<Mod> foundMods = new List<Mod>();

                for (int i = 0; i < fields.Length; i++)
                {
                    //only include mods and ones that derived from the mod class
                    if (fields[i].GetValue(this).GetType() == typeof(Mod) || fields[i].GetValue(this).GetType().BaseType == typeof(Mod))
                    {
                        Mod thisMod = fields[i].GetValue(this) as Mod;
                        foundMods.Add(thisMod);
                    }
                }

                _allMods = foundMods;
            }

            return _allMods;
        } }
    [Tooltip("Mods that are impacting the player's stats during gameplay")]
    [ReadOnly] public List<Mod> activeMods = new List<Mod>();
    [Tooltip("Mods that have been unlocked prior to this run beginning")]
    [ReadOnly] [SerializeField] private List<Mod> availableMods = new List<Mod>();

    [Header("Story Mods")]
    public Mod translatorMod;

    [Header("Timed Mods")]
    public Mod cooldownMod; 
    public Mod ammoMod;
    public Mod toolboxMod;
    public Mod respawnMod;
    public Mod bombMod;
    public Mod shieldMod;
    public Mod weakenMod;
    public Mod extinguishMod;
    public Mod fireAmmoMod;

    [HideInInspector]
    public UnityEvent modActivatedEvent;

    private void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    void Start()
    {
        for (int i = 0; i < allMods.Count; i++)
        {
            // Locked mods never enter availableMods, so GetRandomMod cannot offer them.
            if (allMods[i].CheckIfUnlocked())
            {
                availableMods.Add(allMods[i]);
            }
        }
    }

    public Mod GetRandomMod()
    {
        List<Mod> possibleMods = new List<Mod>();

        for (int i = 0; i < availableMods.Count; i++)
        {
            // Excludes mods that are already active, even those that allow multiples, and mods
            // flagged out of the random list.
            if (!activeMods.Contains(availableMods[i]) && !availableMods[i].removeFromRandomModList)
            {
                possibleMods.Add(availableMods[i]);
            }
        }

        if (possibleMods.Count > 0)
        {
            int randomNum = SeedRandom.Range(SeedRandom.Generator.mod, 0, possibleMods.Count);

            return possibleMods[randomNum];
        }
        else
        {
            Debug.LogError("Couldn't find suitable mod");

            // Callers receive null when every available mod is already taken or excluded.
            return null;
        }
    }

    public void ActivateMod(Mod mod)
    {
        //if ship already has this mod active, do nothing
        if (activeMods.Contains(mod) && !mod.canHaveMultiple)
        {
            return;
        }

        // Applied locally first; RaiseEventOptions.Default sends only to the other clients, so the
        // local player does not receive its own event.
        ActivateModFromEvent(mod.name);

        // Mods travel by asset name, and GetModFromName takes the first mod whose name matches.
        object[] dataToSend = new object[] { mod.name };
        PhotonNetwork.RaiseEvent(NetworkingController.I.activateShipMod, dataToSend, RaiseEventOptions.Default, SendOptions.SendReliable);
    }

    void ActivateModFromEvent(string modName)
    {
        Mod mod = GetModFromName(modName);

        if (mod == null) { Debug.LogError("Couldn't find mod with name: " + modName); return; }

        //if ship already has this mod active, do nothing
        if (activeMods.Contains(mod) && !mod.canHaveMultiple) { return; }

        activeMods.Add(mod);

        mod.ActivateMod();

        modActivatedEvent.Invoke();
    }

    public void CalculateModReward()
    {
        LootBoxController lootBoxC = GameController.I.variables.playerShip.GetComponent<LootBoxController>();

        Mod newMod = GetRandomMod();

        // When GetRandomMod finds no mod, only the translator is given.
        string[] modNames = newMod != null ? new string[] { newMod.name, translatorMod.name } : new string[] { translatorMod.name };
        // The last boss mission is the final entry of bossMissions.
        if (GameController.I.missionC.currentMission != null && GameController.I.missionC.currentMission == GameController.I.missionC.bossMissions[GameController.I.missionC.bossMissions.Length - 1])
        {
            modNames = new string[] { translatorMod.name }; //last boss mission *will* trigger loot box, but only give translator
        }

        lootBoxC.SpawnOrFillLootBox(null, null, null, modNames, null, null, false);
    }

    public Mod GetModFromName(string modName)
    {
        Mod modToActivate = null;

        // An empty name returns null without searching.
        if (modName != "")
        {
            //find which mod this relates to
            for (int i = 0; i < allMods.Count; i++)
            {
                if (allMods[i].name == modName) { modToActivate = allMods[i]; break; }
            }
        }

        return modToActivate;
    }

    public int GetCountOfMod(Mod mod)
    {
        int count = 0;

        // With the translator activated three times the count is 3; Mission uses this count to
        // pick a briefing.
        if (activeMods.Count > 0)
        {
            for (int i = 0; i < activeMods.Count; i++)
            {
                if (activeMods[i] == mod)
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Each saved mod is activated and broadcast one by one. Names that don't match a mod give
    /// null and are skipped.
    /// </summary>
    public void LoadSavedMods(List<string> savedModNames)
    {
        if (savedModNames == null || savedModNames.Count <= 0) { return; }

        for (int i=0; i< savedModNames.Count; i++)
        {
            Mod modToActivate = GetModFromName(savedModNames[i]);

            if (modToActivate == null) { Debug.LogError("Couldn't find mod with name: " + savedModNames[i]); continue; }

            // Each mod goes through ActivateMod, so a single-instance mod listed twice is applied
            // once, and every loaded mod is also sent to the other clients.
            ActivateMod(modToActivate);
        }
    }

    private void NetworkingClient_EventReceived(ExitGames.Client.Photon.EventData obj)
    {
        if (obj.Code == NetworkingController.I.activateShipMod)
        {
            object[] data = obj.CustomData as object[];
            // The payload must be an object array whose first entry is a non-empty string;
            // anything else is ignored.
            if (data == null || data.Length < 1) { return; }

            string modToActivateName = data[0] as string;
            if (string.IsNullOrEmpty(modToActivateName)) { return; }

            ActivateModFromEvent(modToActivateName);
        }
    }

    private void OnDisable()
    {
        // Matches the OnEnable subscription, so a disabled controller stops applying remote mods.
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
