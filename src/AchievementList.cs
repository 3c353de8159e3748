/*
 * Tracks one player's achievement progress. Gameplay code calls the event methods below, which
 * write new values into the serialized Achievement fields through SetCurrentValue. Some of these
 * methods also keep lifetime totals on the sibling AchievementController, send a Steam stat and
 * save the whole list. Per-run counters add to the achievement's own currentValue, while lifetime
 * ones copy the controller's totals. allAchievements finds the assigned achievements by reflection
 * and caches them, and the completed-list properties and the key lookup all read that cache.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

public class AchievementList : MonoBehaviour
{
    /// <summary>
    /// Filled lazily by the controller property and read nowhere else in this class.
    /// </summary>
    private AchievementController _controller;
    #region Demo Achievements
    [Header("Demo Achievements")]
    [SerializeField]
    private Achievement _demoPrologueComplete;
    /// <summary>
    /// This is the only achievement exposed on its own; the others are reached through
    /// allAchievements or GetAchievementFromKey.
    /// </summary>
    public Achievement demoPrologueComplete { get { return _demoPrologueComplete; } }
    #endregion

    #region Mission Achievements
    /// <summary>
    /// CompleteBossMission credits one boss achievement per world index from 0 to 2. The WithPants
    /// and WithIan variants count only when the local player uses that character.
    /// </summary>
    [Header("Mission Achievements")]
    [SerializeField]
    private Achievement defeat1stBoss;
    [SerializeField]
    private Achievement defeat2ndBoss;
    [SerializeField]
    private Achievement defeat2ndBossWithPants;
    [SerializeField]
    private Achievement defeat2ndBossWithIan;
    [SerializeField]
    private Achievement defeat3rdBoss;
    [SerializeField]
    private Achievement defeat3rdBossWithPants;
    [SerializeField]
    private Achievement defeat3rdBossWithIan;

    /// <summary>
    /// The InARun achievements add one to their own currentValue, while the others copy lifetime
    /// totals kept on AchievementController.
    /// </summary>
    [SerializeField]
    private Achievement complete5CombatMissionsInARun;
    [SerializeField]
    private Achievement complete10CombatMissionsInARun;
    [SerializeField]
    private Achievement complete30CombatMissions;
    [SerializeField]
    private Achievement complete50CombatMissions;

    [SerializeField]
    private Achievement complete3SurvivalMissionsInARun;
    [SerializeField]
    private Achievement complete10SurvivalMissions;

    [SerializeField]
    private Achievement complete3MinigamesInARun;
    [SerializeField]
    private Achievement complete10Minigames;
    #endregion

    #region Scenario Achievements
    /// <summary>
    /// Scenario completions are set straight to their required value rather than incremented.
    /// </summary>
    [Header("Scenario Achievements")]
    [SerializeField]
    private Achievement defeatFinalBoss;
    [SerializeField]
    private Achievement defeatFinalBossOnHard;
    [SerializeField]
    private Achievement completeDefaultScenario;
    [SerializeField]
    private Achievement completeScenario1;
    [SerializeField]
    private Achievement completeScenario1_2;
    [SerializeField]
    private Achievement completeScenario2;
    [SerializeField]
    private Achievement completeScenario2_2;
    [SerializeField]
    private Achievement completeScenario3;
    [SerializeField]
    private Achievement completeScenario3_2;
    [SerializeField]
    private Achievement completeScenario4;
    [SerializeField]
    private Achievement completeScenario4_2;
    #endregion

    #region Combat Achievements
    [Header("Combat Achievements")]
    [SerializeField]
    private Achievement surviveWith10PercentHealth;
    [SerializeField]
    private Achievement putOutAFire;
    [SerializeField]
    private Achievement friendlyFire;
    #endregion

    #region Shop Achievements
    [Header("Shop Achievements")]
    [SerializeField]
    private Achievement completeAPurchase;
    [SerializeField]
    private Achievement spendOver1000InARun;
    [SerializeField]
    private Achievement spendOver10000;
    [SerializeField]
    private Achievement leaveMoneyInTheShop;
    [SerializeField]
    private Achievement earnMoneyFromIncinerator;
    #endregion

    #region Level Achievements
    /// <summary>
    /// Every level or prestige achievement receives the same raw level, and each one's own
    /// valueRequiredForCompletion decides whether it counts as reached.
    /// </summary>
    [Header("Level Achievements")]
    [SerializeField]
    private Achievement reachLevel2;
    [SerializeField]
    private Achievement reachLevel3;
    [SerializeField]
    private Achievement reachLevel4;
    [SerializeField]
    private Achievement reachLevel5;
    [SerializeField]
    private Achievement reachLevel6;
    [SerializeField]
    private Achievement reachLevel7;
    [SerializeField]
    private Achievement reachLevel8;
    [SerializeField]
    private Achievement reachLevel9;
    [SerializeField]
    private Achievement reachPrestige1;
    [SerializeField]
    private Achievement reachPrestige2;
    [SerializeField]
    private Achievement reachPrestige3;
    [SerializeField]
    private Achievement reachPrestige4;
    [SerializeField]
    private Achievement reachPrestige5;
    #endregion

    /// <summary>
    /// Looks up AchievementController on the same GameObject on first use. If none is attached, the
    /// field stays null and the lookup repeats on every access.
    /// </summary>
    private AchievementController controller
    {
        get
        {
            if (_controller == null)
            {
                _controller = GetComponent<AchievementController>();
            }
            return _controller;
        }
    }

    #region Debug
    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private List<Achievement> _allAchievements = new List<Achievement>();

    public List<Achievement> allAchievements
    {
        get
        {
            // The scan runs only while the cache is empty, so fields reassigned after the first
            // scan are not picked up. If every field is null, the scan repeats on each access.
            if (_allAchievements.Count <= 0)
            {
                // Use reflection to find the achievements since the finite number are created above
                FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                for (int i = 0; i < fields.Length; i++)
                {
                    // The type must match exactly, so null fields, subclasses of Achievement, this
                    // list itself and _controller are all skipped.
                    if (fields[i].GetValue(this) != null && fields[i].GetValue(this).GetType() == typeof(Achievement))
                    {
                        Achievement achievement = fields[i].GetValue(this) as Achievement;
                        _allAchievements.Add(achievement);
                    }
                }
            }
            return _allAchievements;
        }
    }

    public List<Achievement> completedAchievements
    {
        get
        {
            // A new list is built on each call, so callers can change the returned list without
            // touching the cache.
            List<Achievement> completedAchievements = new List<Achievement>();
            for (int i = 0; i < allAchievements.Count; ++i)
            {
                if (allAchievements[i].currentValue >= allAchievements[i].valueRequiredForCompletion)
                {
                    completedAchievements.Add(allAchievements[i]);
                }
            }
            return completedAchievements;
        }
    }

    public List<Achievement> achievementsCompletedThisRun
    {
        get
        {
            List<Achievement> completedAchievements = new List<Achievement>();
            for (int i = 0; i < allAchievements.Count; ++i)
            {
                // If it wasn't complete at the start of the run, but it IS complete now
                if (allAchievements[i].currentValue >= allAchievements[i].valueRequiredForCompletion && allAchievements[i].valueAtStartOfRun < allAchievements[i].valueRequiredForCompletion)
                {
                    // With required 5, start 3 and current 6 the achievement is listed; with start
                    // 5 it is not, because it was already complete when the run began.
                    completedAchievements.Add(allAchievements[i]);
                }
            }
            return completedAchievements;
        }
    }
    #endregion

    #region Mission specific methods
    /// <summary>
    /// Unlike the mission counters below, this method neither saves nor sends a Steam stat.
    /// </summary>
    public void CompleteBossMission()
    {
        // In demo mode any boss kill sets the prologue achievement to 1.
        if(DemoController.I.demoModeEnabled)
        {
            _demoPrologueComplete.SetCurrentValue(1);
        }

        // Get the world index before it's been advanced
        int prevWorldIndex = WorldController.I.currentWorldIndex;
        // Indices 0 to 2 map to the first three bosses. Other indices give no per-boss credit but
        // can still reach the final-boss check below.
        switch (prevWorldIndex)
        {
            case 0:
                // Deafeated 1st Boss
                defeat1stBoss.SetCurrentValue(defeat1stBoss.currentValue + 1);
                break;
            case 1:
                // Defeated 2nd Boss
                defeat2ndBoss.SetCurrentValue(defeat2ndBoss.currentValue + 1);

                // Find if current player has pants or ian
                for (int i = 0; i < GameController.I.variables.players.Length; ++i)
                {
                    // Only the local player's character counts: null slots and players owned by
                    // other clients (photonView.IsMine false) are skipped. A character other than
                    // pants or ian gets only the plain boss credit.
                    if (GameController.I.variables.players[i] != null && GameController.I.variables.players[i].photonView.IsMine)
                    {
                        if (GameController.I.variables.players[i].model.characterName == CharacterSelectController.CharacterName.pants)
                        {
                            defeat2ndBossWithPants.SetCurrentValue(defeat2ndBossWithPants.currentValue + 1);
                        }
                        else if (GameController.I.variables.players[i].model.characterName == CharacterSelectController.CharacterName.ian)
                        {
                            defeat2ndBossWithIan.SetCurrentValue(defeat2ndBossWithIan.currentValue + 1);
                        }

                    }
                }
                break;
            case 2:
                // Defeated 3rd Boss
                defeat3rdBoss.SetCurrentValue(defeat3rdBoss.currentValue + 1);
                // Find if current player has pants or ian
                for (int i = 0; i < GameController.I.variables.players.Length; ++i)
                {
                    if (GameController.I.variables.players[i] != null && GameController.I.variables.players[i].photonView.IsMine)
                    {
                        if (GameController.I.variables.players[i].model.characterName == CharacterSelectController.CharacterName.pants)
                        {
                            defeat3rdBossWithPants.SetCurrentValue(defeat3rdBossWithPants.currentValue + 1);
                        }
                        else if (GameController.I.variables.players[i].model.characterName == CharacterSelectController.CharacterName.ian)
                        {
                            defeat3rdBossWithIan.SetCurrentValue(defeat3rdBossWithIan.currentValue + 1);
                        }

                    }
                }
                break;
            default:
                break;
        }

        // With 4 worlds, index 3 counts as the final boss. With 3 worlds, index 2 credits both
        // defeat3rdBoss and defeatFinalBoss.
        if (prevWorldIndex >= WorldController.I.totalNumberOfWorlds - 1)
        {
            // Defeated Final Boss
            defeatFinalBoss.SetCurrentValue(defeatFinalBoss.currentValue + 1);

            // Unlock next scenario
            if (ScenarioController.I.currentScenario == ScenarioController.I.defaultScenario)
            {
                // Setting the required value completes the achievement whatever its earlier
                // progress. A currentScenario that matches none of these branches completes no
                // scenario achievement.
                completeDefaultScenario.SetCurrentValue(completeDefaultScenario.valueRequiredForCompletion);
            }
            else if (ScenarioController.I.currentScenario == ScenarioController.I.scenarios[0])
            {
                completeScenario1.SetCurrentValue(completeScenario1.valueRequiredForCompletion);
                completeScenario1_2.SetCurrentValue(completeScenario1_2.valueRequiredForCompletion);
            }
            else if (ScenarioController.I.currentScenario == ScenarioController.I.scenarios[1])
            {
                completeScenario2.SetCurrentValue(completeScenario2.valueRequiredForCompletion);
                completeScenario2_2.SetCurrentValue(completeScenario2_2.valueRequiredForCompletion);
            }
            else if (ScenarioController.I.currentScenario == ScenarioController.I.scenarios[2])
            {
                completeScenario3.SetCurrentValue(completeScenario3.valueRequiredForCompletion);
                completeScenario3_2.SetCurrentValue(completeScenario3_2.valueRequiredForCompletion);
            }
            else if (ScenarioController.I.currentScenario == ScenarioController.I.scenarios[3])
            {
                completeScenario4.SetCurrentValue(completeScenario4.valueRequiredForCompletion);
                completeScenario4_2.SetCurrentValue(completeScenario4_2.valueRequiredForCompletion);
            }

            // Check if on hard mode
            if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.hard)
            {
                defeatFinalBossOnHard.SetCurrentValue(defeatFinalBossOnHard.valueRequiredForCompletion);
                // Check if on the correct nightmare level
                if (GameController.I.difficultyC.currentNightmareLevel >= controller.playerLevel.nightmareLevel)
                {
                    controller.playerLevel.IncreaseNightmareLevel(GameController.I.difficultyC.currentNightmareLevel + 1);
                }
            }
        }
    }

    public void CompleteCombatMission()
    {
        // The total is bumped first so the lifetime achievements below copy the new value: 29
        // becomes 30, and complete30CombatMissions receives 30.
        controller.totalCombatMissionsCompleted++;

        complete5CombatMissionsInARun.SetCurrentValue(complete5CombatMissionsInARun.currentValue + 1);
        complete10CombatMissionsInARun.SetCurrentValue(complete10CombatMissionsInARun.currentValue + 1);
        complete30CombatMissions.SetCurrentValue(controller.totalCombatMissionsCompleted);
        complete50CombatMissions.SetCurrentValue(controller.totalCombatMissionsCompleted);

        // Pushes the new lifetime total to Steam, then saves every cached achievement.
        controller.steamAchievements.SetStat(AchievementSteamController.Stat.combat, controller.totalCombatMissionsCompleted);
        SaveController.I.SaveAchievements(allAchievements);
    }

    public void CompleteMinigameMission()
    {
        // Follows the same order as CompleteCombatMission: bump the lifetime total, update both
        // achievements, send the Steam stat, save.
        controller.totalMinigameMissionsCompleted++;

        complete3MinigamesInARun.SetCurrentValue(complete3MinigamesInARun.currentValue + 1);
        complete10Minigames.SetCurrentValue(controller.totalMinigameMissionsCompleted);

        controller.steamAchievements.SetStat(AchievementSteamController.Stat.minigames, controller.totalMinigameMissionsCompleted);
        SaveController.I.SaveAchievements(allAchievements);
    }

    public void CompleteSurvivalMission()
    {
        controller.totalSurvivalMissionsCompleted++;

        complete3SurvivalMissionsInARun.SetCurrentValue(complete3SurvivalMissionsInARun.currentValue + 1);
        complete10SurvivalMissions.SetCurrentValue(controller.totalSurvivalMissionsCompleted);

        controller.steamAchievements.SetStat(AchievementSteamController.Stat.survival, controller.totalSurvivalMissionsCompleted);
        SaveController.I.SaveAchievements(allAchievements);
    }

    #endregion

    #region Combat Achievements
    public void DealDamage(float damage)
    {
    }

    public void TakeDamage(float damage)
    {
    }

    public void SurviveWithXPercentHealth(float remainingHealthPercent)
    {
        // The argument is compared with 0.1, so it is treated as a fraction: 0.08 counts, 0.15
        // does not.
        if (remainingHealthPercent <= 0.1)
        {
            surviveWith10PercentHealth.SetCurrentValue(surviveWith10PercentHealth.currentValue + 1);
        }
    }
    public void PutOutFire()
    {
        putOutAFire.SetCurrentValue(putOutAFire.currentValue + 1);
    }

    public void FriendlyFire()
    {
        friendlyFire.SetCurrentValue(friendlyFire.currentValue + 1);
    }
    #endregion

    #region Shop Achievements
    public void PurchaseSomethingInShop(int price)
    {
        controller.totalMoneySpent += price;

        completeAPurchase.SetCurrentValue(completeAPurchase.currentValue + 1);
        // The in-run spend adds the price to the achievement's current value instead of reading
        // the lifetime total.
        spendOver1000InARun.SetCurrentValue(spendOver1000InARun.currentValue + price);
        // The lifetime achievement is only ever raised here, and the Steam stat is sent only when
        // it rises. After returns lower the total, nothing is sent again until spending passes the
        // stored value.
        if (spendOver10000.currentValue < controller.totalMoneySpent)
        {
            spendOver10000.SetCurrentValue(controller.totalMoneySpent);

            controller.steamAchievements.SetStat(AchievementSteamController.Stat.amountSpent, controller.totalMoneySpent);
        }
        SaveController.I.SaveAchievements(allAchievements);
    }

    public void ReturnSomethingToShop(int price)
    {
        controller.totalMoneySpent -= price;

        // Refunds lower progress only while an achievement is still incomplete, so a completed one
        // stays complete. With required 1000, a current 1200 stays 1200, while a current 800 with
        // a refund of 100 becomes 700. Nothing is saved here.
        if(spendOver1000InARun.currentValue < spendOver1000InARun.valueRequiredForCompletion)
        {
            spendOver1000InARun.SetCurrentValue(spendOver1000InARun.currentValue - price);
        }
        if(spendOver10000.currentValue < spendOver10000.valueRequiredForCompletion)
        {
            spendOver10000.SetCurrentValue(spendOver10000.currentValue - price);
        }
    }
    public void LeaveMoneyInTheShop()
    {
        leaveMoneyInTheShop.SetCurrentValue(leaveMoneyInTheShop.currentValue + 1);
    }

    public void EarnMoneyFromIncinerator()
    {
        earnMoneyFromIncinerator.SetCurrentValue(earnMoneyFromIncinerator.currentValue + 1);
    }
    #endregion

    #region Level Achievements
    public void LevelUp(int toLevel)
    {
        // Each level achievement is raised to toLevel only when below it, so progress never drops.
        // With all at 3, LevelUp(5) sets each to 5, and LevelUp(2) changes none.
        if (reachLevel2.currentValue < toLevel)
        {
            reachLevel2.SetCurrentValue(toLevel);
        }
        if (reachLevel3.currentValue < toLevel)
        {
            reachLevel3.SetCurrentValue(toLevel);
        }
        if (reachLevel4.currentValue < toLevel)
        {
            reachLevel4.SetCurrentValue(toLevel);
        }
        if (reachLevel5.currentValue < toLevel)
        {
            reachLevel5.SetCurrentValue(toLevel);
        }
        if (reachLevel6.currentValue < toLevel)
        {
            reachLevel6.SetCurrentValue(toLevel);
        }
        if (reachLevel7.currentValue < toLevel)
        {
            reachLevel7.SetCurrentValue(toLevel);
        }
        if (reachLevel8.currentValue < toLevel)
        {
            reachLevel8.SetCurrentValue(toLevel);
        }
        if (reachLevel9.currentValue < toLevel)
        {
            reachLevel9.SetCurrentValue(toLevel);
        }

        // The Steam stat is sent as toLevel even when that is lower than the stored achievement
        // values.
        controller.steamAchievements.SetStat(AchievementSteamController.Stat.level, toLevel);
        SaveController.I.SaveAchievements(allAchievements);
    }

    public void Prestige(int toPrestigeLevel)
    {
        // Unlike LevelUp, prestige values are overwritten unconditionally, so a lower
        // toPrestigeLevel lowers them.
        reachPrestige1.SetCurrentValue(toPrestigeLevel);
        reachPrestige2.SetCurrentValue(toPrestigeLevel);
        reachPrestige3.SetCurrentValue(toPrestigeLevel);
        reachPrestige4.SetCurrentValue(toPrestigeLevel);
        reachPrestige5.SetCurrentValue(toPrestigeLevel);

        controller.steamAchievements.SetStat(AchievementSteamController.Stat.prestige, toPrestigeLevel);
        SaveController.I.SaveAchievements(allAchievements);
    }
    #endregion

    #region Methods
    public Achievement GetAchievementFromKey(string requirementKey)
    {
        // Linear search that returns the first achievement whose requirementTextKey matches. When
        // none matches it logs an error and returns null, so callers must handle null.
        for (int i = 0; i < allAchievements.Count; ++i)
        {
            if (allAchievements[i].requirementTextKey == requirementKey)
            {
                return allAchievements[i];
            }
        }
        Debug.LogError("Couldn't find achievement with key: " + requirementKey);
        return null;
    }
    #endregion
}
