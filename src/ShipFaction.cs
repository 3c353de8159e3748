/*
 * Switches a ship's look to a faction. SetShipFaction stores the faction and swaps materials on
 * every ShipMaterialSwapper child, inactive ones included, to that faction's skin. It then enables
 * only the matching faction's decoration parent and passes the faction to each
 * HullBreachDecorations child. currentFaction returns the settings entry for the stored faction.
 * TakeRepairableDamageEvent is a serializable UnityEvent that carries a float.
 */
using UnityEngine;
using UnityEngine.Events;

//http://answers.unity.com/answers/1123324/view.html
[System.Serializable]
public class TakeRepairableDamageEvent : UnityEvent<float> {
}

/// <summary>
/// Per-faction settings for one ship: whether the faction is offered, its decorations root, skin,
/// characters and name key.
/// </summary>
[System.Serializable]
public class ShipFactionAttribute {
    public ShipFaction.Faction faction = ShipFaction.Faction.standard;
    public bool factionAvailableForThisShip = true;
    public GameObject decorationsParent;
    public ShipSkin skin;
    public CharacterSelectController.CharacterName[] characters;
    public string nameKey = "enemy_ship";
}

public class ShipFaction : MonoBehaviour {

    [System.Serializable]
    public enum Faction {
        none,
        standard,
        norg,
        pirate,
        merchant,
    }
    [Header("Available Factions")]
    [SerializeField] private ShipFactionAttribute[] factions;
    [Header("Settings")]
    [SerializeField] bool updateDecorations = true;
    [SerializeField] bool updateSkin = true;

    public bool updateShipFaction = true;
    [SerializeField] Faction _shipFaction = Faction.standard;

    public ShipFactionAttribute currentFaction {
        get {
            // The first entry whose faction matches is returned. With no match it logs an error,
            // unless the faction is none, and returns null.
            for (int i = 0; i < factions.Length; i++) {
                if (_shipFaction == factions[i].faction) {
                    return factions[i];
                }
            }
            if (_shipFaction != Faction.none) {
                Debug.LogError("Couldn't find available faction for: " + _shipFaction);
            }
            return null;
        }
    }

    //used by ship controller to set pirate faction etc.
    public void SetShipFaction(Faction toFaction) {
        // When updateShipFaction is false every call does nothing. A value of none is also
        // ignored, so the previous faction stays.
        if (!updateShipFaction) {
            return;
        }
        if (toFaction == Faction.none) {
            return;
        }

        _shipFaction = toFaction;

        ShipMaterialSwapper[] mats = null;
        if (updateSkin) {
            mats = GetComponentsInChildren<ShipMaterialSwapper>(true);
            if (mats.Length > 0) {
                for (int i = 0; i < mats.Length; i++) {
                    // currentFaction is read after _shipFaction has been assigned, so it gives
                    // toFaction's entry.
                    mats[i].SwapMaterials(currentFaction.skin);
                }
            }
        }

        if (updateDecorations) {
            if (factions.Length > 0) {
                for (int i = 0; i < factions.Length; i++) {
                    //switch decorations for faction (it uses parents of child decorations for each faction only)
                    if (factions[i].faction == toFaction) {
                        factions[i].decorationsParent.SetActive(true);
                    } else {
                        factions[i].decorationsParent.SetActive(false);
                    }
                }
            }
            //remove hull breach decorations
            HullBreachDecorations[] hulls = GetComponentsInChildren<HullBreachDecorations>(true);
            // Hull breach decorations, inactive ones included, receive the new faction.
            if (hulls.Length > 0) {
                for (int i = 0; i < hulls.Length; i++) {
                    hulls[i].EnableDecorations(toFaction);
                }
            }
        }
    }
}
