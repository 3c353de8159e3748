/*
 * Tracks sector mods. Start sorts every mod from the sibling SectorModList into a regular pool and
 * a bonus pool. The master client picks a mod, applies it and broadcasts its name, and other
 * clients apply it through the Photon event. Applying a mod makes it current, adds it to the
 * history and removes it from the regular pool, so GetRandomSectorMods does not offer it again.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using FMODUnity;
using System.Collections.Generic;

public class SectorController : MonoBehaviour
{
    [Header("Debug")]
    public SectorMod currentlyActiveMod;
    [SerializeField]
    private List<SectorMod> previousSectorMods = new List<SectorMod>();
    [SerializeField]
    private List<SectorMod> availableSectorMods;
    [SerializeField]
    private List<SectorMod> availableBonusSectorMods;

    [HideInInspector]
    public SectorModList list;

    private void Awake()
    {
        list = GetComponent<SectorModList>();
    }

    void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    void Start()
    {
        for (int i = 0; i < list.allSectorMods.Count; i++)
        {
            if (list.allSectorMods[i].isBonusMod)
            {
                availableBonusSectorMods.Add(list.allSectorMods[i]);
            }
            else
            {
                availableSectorMods.Add(list.allSectorMods[i]);
            }
        }
    }

    public void ActivateSectorMod(SectorMod mod)
    {
        if (!mod)
        {
            return;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            // The placeholder random mod is swapped for one drawn from the regular pool, so
            // clients receive a concrete mod name.
            if (mod == list.randomMod)
            {
                mod = GetRandomSectorMods(false)[0];
            }

            // Applied locally first, because the default event options do not deliver to the
            // sender.
            ActivateSectorModFromEvent(mod.name);

            object[] data = new object[] { mod.name };
            PhotonNetwork.RaiseEvent(NetworkingController.I.activateSectorMod, data, RaiseEventOptions.Default, SendOptions.SendReliable);
        }
    }

    public void ActivateSectorModFromEvent(string modName)
    {
        SectorMod mod = GetSectorModByName(modName);

        currentlyActiveMod = mod;

        if (!previousSectorMods.Contains(mod))
        {
            previousSectorMods.Add(mod);
        }

        // Only the regular pool is pruned, so a bonus mod stays offerable after use.
        if (availableSectorMods.Contains(mod))
        {
            availableSectorMods.Remove(mod);
        }
    }

    public SectorMod GetSectorModByName(string name)
    {
        // An empty name returns null without logging; otherwise names are matched against the mod
        // assets' object names, and the first match wins.
        if (name == "")
        {
            return null;
        }

        for (int i = 0; i < list.allSectorMods.Count; i++)
        {
            if (list.allSectorMods[i].name == name)
            {
                return list.allSectorMods[i];
            }
        }

        Debug.LogError("Couldn't find sector mod with name: " + name);
        return null;
    }

    public GameObject GetSectorOverrideInteractable()
    {
        if (!currentlyActiveMod)
        {
            return null;
        }

        // Only interactable mods override; each read of interactablePrefab makes a fresh random
        // pick.
        if (currentlyActiveMod is SectorInteractableMod)
        {
            return (currentlyActiveMod as SectorInteractableMod).interactablePrefab;
        }

        return null;
    }

    public SectorMod[] GetRandomSectorMods(bool isBonusMod)
    {
        SectorMod[] pair = new SectorMod[2];

        List<SectorMod> __availableMods = availableSectorMods;
        if (isBonusMod)
        {
            __availableMods = availableBonusSectorMods;
        }

        // Two distinct indices need at least two mods. On a clash the second index is rerolled at
        // most three times, so both slots can still hold the same mod.
        if (__availableMods.Count > 1)
        {
            int mod1 = SeedRandom.Range(SeedRandom.Generator.sector, 0, __availableMods.Count);

            int mod2 = SeedRandom.Range(SeedRandom.Generator.sector, 0, __availableMods.Count);

            for (int i = 0; i < 3; i++)
            {
                if (mod2 == mod1)
                {
                    mod2 = SeedRandom.Range(SeedRandom.Generator.sector, 0, __availableMods.Count);
                }
            }

            pair[0] = __availableMods[mod1];
            pair[1] = __availableMods[mod2];
        }
        else
        {
            Debug.LogError("Couldn't find sufficient sector mods: " + isBonusMod);
            // The fallback takes the first two entries of the full list, whatever their pool or
            // bonus flag.
            pair[0] = list.allSectorMods[0];
            pair[1] = list.allSectorMods[1];
        }

        return pair;
    }

    public bool ShouldModsBeBonus()
    {
        return false;
    }

    private void NetworkingClient_EventReceived(EventData obj)
    {
        if (obj.Code == NetworkingController.I.activateSectorMod)
        {
            object[] data = (object[])obj.CustomData;
            if (data == null)
            {
                return;
            }
            // The payload's only element is the mod name sent by ActivateSectorMod.
            string modName = (string)data[0];

            ActivateSectorModFromEvent(modName);
        }
    }

    void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
