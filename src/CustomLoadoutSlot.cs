/*
 * Serializable settings for one loadout slot: its shop item, rarity, and upgrade type and rarity
 * arrays.
 */
using System;
using UnityEngine;

[Serializable]
public class CustomLoadoutSlot
{
    public InteractableSlot slot;
    public ShopItem customInteractable;
    public Upgrade.Rarity rarity;
    [Header("Upgrades")]
    public Upgrade.Type[] upgradeTypes = null;
    public Upgrade.Rarity[] upgradeRarities = null;
}
