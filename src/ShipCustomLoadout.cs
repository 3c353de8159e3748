/*
 * Applies a preset ship setup picked by enum value. SetCustomLoadout finds the matching
 * CustomLoadout entry and then works through it in order: hull health, weapon and shield slots
 * filled with items of a set rarity, ammo upgrades loaded into the first ammo dispenser, crew
 * hired through the debug canvas, and mods activated. Upgrades for slotted items are not loaded
 * right away. A coroutine waits five seconds and then loads them into whatever interactable is in
 * the slot at that moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShipCustomLoadout : MonoBehaviour {
    [System.Serializable]
    public enum Loadout {
        endGame,
        endGame2,
        endGame3,
    }

    [System.Serializable]
    public enum Ship {
        defaultShip,
    }

    [Header("Loadouts")]
    [SerializeField] private CustomLoadout[] loadouts;

    public void SetCustomLoadout(Loadout newLoadout) {
        // Starts from the first entry and keeps it when no entry's name matches newLoadout, so the
        // array needs at least one loadout.
        CustomLoadout loadout = loadouts[0];
        //find desired loadout
        for (int a = 0; a < loadouts.Length; a++) {
            if (loadouts[a].name == newLoadout) {
                loadout = loadouts[a];
                break;
            }
        }
        //upgrade hull either to desired or maintain
        if (loadout.hullHealth > 0) {
            // UpgradeShipHull gets the gap between the target and the current max hull. For
            // example, a target of 300 with a current max of 200 passes 100. A hullHealth of zero
            // or less skips both this step and the healing below.
            GameController.I.upgradeC.UpgradeShipHull(loadout.hullHealth - GameController.I.variables.playerShip.health.maxHullHealth);
            foreach(Interactable inter in GameController.I.variables.playerShip.interactables) {
                if (inter.interactableHealth) {
                    // Every interactable that has a health component is set back to full health
                    // (percent 1).
                    inter.interactableHealth.SetHealthPercent(1);
                }
            }
        }
        //set slots for weapons/shields
        for (int a = 0; a < loadout.loadoutSlots.Length; a++) {
            InteractableSlot slot = loadout.loadoutSlots[a].slot;
            // When an entry names no slot, the slot at the same index in the global
            // interactableSlots list is used, so the entry order must line up with that list.
            if (slot == null) { //some cant be custom customized like thrusters
                slot = GameController.I.variables.interactableSlots[a];
            }
            if (loadout.loadoutSlots[a].customInteractable != null) {
                ShopItem item = loadout.loadoutSlots[a].customInteractable;
                // Stats are built from the prefab's name together with the rarity set on this
                // entry.
                InteractableStats stats = InteractableStats.CreateInteractableStatsInstance(item.interactablePrefab.name, loadout.loadoutSlots[a].rarity);
                slot.PutInteractableInSlot(item, stats);
                //set upgrades, if any
                if (loadout.loadoutSlots[a].upgradeTypes != null && loadout.loadoutSlots[a].upgradeRarities != null) {
                    List<Upgrade> upgrades = new List<Upgrade>();
                    for (int u = 0; u < loadout.loadoutSlots[a].upgradeTypes.Length; u++) {
                        // A type with no rarity at the same index is skipped, so the shorter of
                        // the two arrays decides how many upgrades are made.
                        if (loadout.loadoutSlots[a].upgradeRarities.Length > u) {
                            Upgrade upgrade = Upgrade.CreateUpgradeInstance(loadout.loadoutSlots[a].upgradeRarities[u], loadout.loadoutSlots[a].upgradeTypes[u]);
                            upgrades.Add(upgrade);
                        }
                    }
                    if (upgrades.Count > 0) {
                        // Loading is handed to InsertNewUpgradesAfterDelay rather than done
                        // straight after PutInteractableInSlot.
                        StartCoroutine(InsertNewUpgradesAfterDelay(slot, upgrades));
                    }
                }
            }
        }

        //install new ammo
        if (loadout.ammoUpgradeTypes != null && loadout.ammoUpgradeTypes.Length > 0) {
            List<Upgrade> upgrades = new List<Upgrade>();
            for (int u = 0; u < loadout.ammoUpgradeTypes.Length; u++) {
                // Pairs types with rarities the same way as slot upgrades. Only dispenser 0
                // receives the result.
                if (loadout.ammoUpgradeRarities.Length > u) {
                    Upgrade upgrade = Upgrade.CreateUpgradeInstance(loadout.ammoUpgradeRarities[u], loadout.ammoUpgradeTypes[u]);
                    upgrades.Add(upgrade);
                }
            }
            if (upgrades.Count > 0) {
                GameController.I.variables.playerShip.ammoDispensers[0].interactableUpgrade.LoadUpgradesIntoHolders(upgrades);
            }
        }
        //hire required crew member up to your capacity
        if (loadout.crewMembersToHire > 0) {
            for (int crewHired = 0; crewHired < loadout.crewMembersToHire; crewHired++) {
                // Each hire goes through the DebugCanvasGameplay found in the scene. When there is
                // none, no crew is hired.
                DebugCanvasGameplay debug = FindObjectOfType<DebugCanvasGameplay>();
                if (debug) {
                    debug.HireCrew();
                }
            }
        }
        //activate mods
        if (loadout.mods != null && loadout.mods.Length > 0) {
            for (int modIndex = 0; modIndex < loadout.mods.Length; modIndex++) {
                // Null mod entries are skipped.
                if (loadout.mods[modIndex] != null) {
                    GameController.I.modC.ActivateMod(loadout.mods[modIndex]);
                }
            }
        }
    }

    private IEnumerator InsertNewUpgradesAfterDelay(InteractableSlot slot, List<Upgrade> upgrades) {
        // After five seconds the upgrades are loaded only if the slot still holds an interactable.
        // If it was emptied in the meantime, the list is dropped.
        yield return new WaitForSeconds(5);
        if (slot.interactableInSlot) {
            slot.interactableInSlot.interactableUpgrade.LoadUpgradesIntoHolders(upgrades);
        }
    }
}
