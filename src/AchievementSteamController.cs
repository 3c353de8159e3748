/*
 * Wraps Steamworks.NET SteamUserStats calls for achievements and stats. Each call returns at once
 * while SteamManager is not initialized. Stats are named through the Stat enum, which GetStatName
 * maps to the API names below. Only CompleteAchievement calls StoreStats, so SetStat and
 * ClearAchievement changes stay local until a later StoreStats uploads them.
 */
using UnityEngine;
using Steamworks;

public class AchievementSteamController : MonoBehaviour
{
    /// <summary>
    /// These strings must match the stat API names configured for the app in Steamworks.
    /// </summary>
    private string amountSpentName = "amount_spent";
    private string minigamesName = "minigames_complete";
    private string combatName = "combat_complete";
    private string survivalName = "survival_complete";
    private string levelName = "player_level";
    private string prestigeName = "prestige_level";

    public enum Stat
    {
        amountSpent,
        minigames,
        combat,
        survival,
        level,
        prestige
    }

    public void CompleteAchievement(string achievementName)
    {
        if (!SteamManager.Initialized) { return; }

        // Call SteamUserStats.SetAchievement("achievement_name"); then a SteamUserStats.StoreStats(); call to sync it with the Steam server & Steam client.
        bool success = SteamUserStats.SetAchievement(achievementName);

        // Store it on the Steam servers
        SteamUserStats.StoreStats();
    }

    public void ClearAchievement(string achievementName)
    {
        if (!SteamManager.Initialized) { return; }
        bool success = SteamUserStats.ClearAchievement(achievementName);
    }

    public void SetStat(Stat stat, int value)
    {
        if (!SteamManager.Initialized) { return; }
        SteamUserStats.SetStat(GetStatName(stat), value);
    }

    /// <summary>
    /// Each Stat value maps to one field above; any value outside the enum falls to the default
    /// branch.
    /// </summary>
    private string GetStatName(Stat stat)
    {
        switch (stat)
        {
            case Stat.amountSpent:
                return amountSpentName;
            case Stat.minigames:
                return minigamesName;
            case Stat.combat:
                return combatName;
            case Stat.survival:
                return survivalName;
            case Stat.level:
                return levelName;
            case Stat.prestige:
                return prestigeName;
            default:
                return "";
        }
    }
}  
