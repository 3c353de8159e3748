using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Slot contents for one interactable slot; a null entry in the saved list marks an empty slot.
/// </summary>
[System.Serializable]
public class InteractableInSlotState
{
    public ShopItem shopItem;
    public InteractableStats stats;
}

//store this so what the icon looks like is persistent across a save/load
[System.Serializable]
public class DamageIndicatorState
{
    public int indicatorIndex; //which type of icon is it?
    public int indicatorSpriteIndex; //which sprite is is displaying? have to use number because there are strafe icons between distance icons
}

[System.Serializable]
public class InteractableUpgradeState
{
    public List<Upgrade> savedUpgrades;

    /// <summary>
    /// An empty list leaves savedUpgrades unset; a list holding only nulls stores default (null),
    /// so only a list with at least one real upgrade is kept, nulls included.
    /// </summary>
    public InteractableUpgradeState(List<Upgrade> upgradesToSave)
    {
        if (upgradesToSave.Count <= 0)
        {
            return;
        }

        bool upgradesExist = false;
        // make sure at least one upgrade exists
        for (int i = 0; i < upgradesToSave.Count; i++)
        {
            if (upgradesToSave[i] != null)
            {
                upgradesExist = true;
                break;
            }
        }

        if (upgradesExist)
        {
            savedUpgrades = upgradesToSave;
        }
        else
        {
            savedUpgrades = default;
        }
    }
}

/// <summary>
/// characterStats holds gun, repair and move points in that order when a BotExperience existed,
/// else it is null.
/// </summary>
[System.Serializable]
public class CrewMember
{
    public CharacterSelectController.CharacterName characterName = CharacterSelectController.CharacterName.shipAI;
    public byte[] characterStats;
    public Vector3 assignedInteractablePosRelativeToShip = Vector3.zero; //delegation assignments
}
