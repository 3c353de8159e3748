/*
 * Serializable inspector data describing one ship loadout: hull health, slot contents, ammo
 * upgrade types and rarities, how many crew to hire, and mods.
 */
using System;
using UnityEngine;

[Serializable]
public class CustomLoadout
{
    public ShipCustomLoadout.Ship ship;
    public ShipCustomLoadout.Loadout name;

    [Header("Hull")]
    public float hullHealth;
    [Header("Slots")]
    public CustomLoadoutSlot[] loadoutSlots = null;
    public Upgrade.Type[] ammoUpgradeTypes = null;
    public Upgrade.Rarity[] ammoUpgradeRarities = null;
    [Header("Crew")]
    public int crewMembersToHire = 0;
    [Header("Mods")]
    public Mod[] mods = null;
}
