/*
 * Central, scene-persistent record of achievements and unlocked rewards, reached through the
 * static I. Start restores saved rewards, then achievement progress and totals, and finally resets
 * run-based achievements. Completion flows from Achievement.SetCurrentValue into
 * CompleteAchievement, which marks the achievement complete, reports it to analytics, audio and
 * steamAchievements, saves it, unlocks its reward and shows the popup. Unlocked rewards are kept
 * as RewardActive entries with an on/off flag. In demo mode every reward reads as locked, and
 * every achievement except the demo prologue reads as incomplete.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementController : MonoBehaviour
{
    public static AchievementController I;

    public bool achievementsEnabled = true;
    [SerializeField]
    private bool loadAchievementsOnStart = true;
    [SerializeField]
    private bool loadRewardsOnStart = true;
    [Tooltip("Sprite used if achievement/reward has no set sprite")]
    public Sprite defaultAchievementSprite;

    public AchievementList list;
    public AchievementSteamController steamAchievements;
    public PlayerLevelController playerLevel;

    public AchievementPopUpPanel popUpPanel;
    [FMODUnity.EventRef]
    public string achievementCompleteSound;

    [Header("Achievement Variables")]
    public int totalCombatMissionsCompleted;
    public int totalMinigameMissionsCompleted;
    public int totalSurvivalMissionsCompleted;
    public int totalMoneySpent;

    [Header("Rewards")]
    public List<Reward> allRewards = new List<Reward>();
    [Header("Debug")]
    [ReadOnly]
    public List<RewardActive> unlockedRewards = new List<RewardActive>();

    private void Awake()
    {
        if (I != this && I != null)
        {
            Destroy(gameObject);
        }
        else
        {
            I = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    private void Start()
    {
        // Load Rewards/Achievements. Rewards come first: a loaded complete achievement unlocks
        // (and saves) its reward as active when it is missing, which would overwrite the saved
        // active flags before they are read.
        if (loadRewardsOnStart)
        {
            var rewardData = SaveController.I.LoadRewards(); // always loads rewards, must clear them if user wants to

            if(rewardData != null && rewardData.rewardNames.Count > 0)
            {
                for (int i = 0; i < rewardData.rewardNames.Count; i++)
                {
                    // Names and active flags are parallel lists; entries with an empty name or no
                    // matching flag are skipped.
                    if (rewardData.rewardNames[i] != null && rewardData.rewardNames[i] != "" && rewardData.rewardsActive.Count > i)
                    {
                        // Saved rewards are matched by asset name against allRewards, so a reward
                        // missing from that list is dropped with a warning.
                        Reward rewardToAdd = GetRewardFromName(rewardData.rewardNames[i]);
                        if (rewardToAdd != null)
                        {
                            RewardActive thisRewardActive = new RewardActive(rewardToAdd, rewardData.rewardsActive[i]);
                            // Stops duplicates of a reward saved twice. In demo mode this check
                            // always returns false, so nothing stops duplicates there.
                            if (!CheckIfRewardUnlocked(rewardToAdd))
                            {
                                unlockedRewards.Add(thisRewardActive);
                            }
                        }
                    }
                }
            }
        }

        if (loadAchievementsOnStart)
        {
            var achievementData = SaveController.I.LoadAchievements();
            if (achievementData.requirementKeys.Count > 0)
            {
                for (int i = 0; i < list.allAchievements.Count; i++)
                {
                    var achievement = list.allAchievements[i];
                    // Each achievement is matched to saved data by requirementTextKey, and if a
                    // key appears twice the later entry wins. Passing true restores completion
                    // without the popup, sound or achievement save.
                    for (int j = 0; j < achievementData.requirementKeys.Count; j++)
                    {
                        if (achievement.requirementTextKey == achievementData.requirementKeys[j])
                        {
                            achievement.SetCurrentValue(achievementData.currentValues[j], true);
                            achievement.valueAtStartOfRun = achievementData.valuesAtStartOfRun[j];
                        }
                    }
                }
            }

            // Totals are copied even when no achievement keys were saved.
            totalCombatMissionsCompleted = achievementData.totalCombatMissionsCompleted;
            totalMinigameMissionsCompleted = achievementData.totalMinigameMissionsCompleted;
            totalSurvivalMissionsCompleted = achievementData.totalSurvivalMissionsCompleted;
            totalMoneySpent = achievementData.totalMoneySpent;

        }

        // Runs after loading, so saved per-run progress is zeroed and the reset state is saved
        // back.
        ResetRunBasedAchievements();
    }

    public void CompleteAchievement(Achievement achievement)
    {
        // ignore if achievements are disabled or is null
        if (!achievementsEnabled || achievement == null) { return; }

        // ignore if demo enabled and this is a non-prologue achievement
        if (DemoController.I.demoModeEnabled && achievement != list.demoPrologueComplete) {
            return;
        }

        // When called from Achievement.SetCurrentValue, the stored value has not changed yet, so a
        // newly crossed achievement still reads as incomplete here and takes the full completion
        // path. An achievement that is already complete only gets its missing reward unlocked.
        if (CheckIfAchievementComplete(achievement))
        {
            // app loads up as 'complete' if reward is already unlocked
            if(achievement.reward && !CheckIfRewardUnlocked(achievement.reward))
            {
                UnlockReward(achievement.reward);
            }
            
            return;
        }

        // Marking it complete first means a repeat call takes the early branch above instead of
        // replaying the sound and popup.
        achievement.SetCurrentValueToCompletion();

        // analytics
        AnalyticsController.I.GainAchievement(achievement);

        AudioController.I.PlayOneShot(achievementCompleteSound, transform, Ship.Type.none);

        // steam
        steamAchievements.CompleteAchievement(achievement.requirementTextKey);

        // local save
        SaveController.I.SaveAchievements(list.allAchievements);

        if (achievement.reward)
        {
            // Achievements are saved before the reward; UnlockReward saves the reward list
            // separately.
            UnlockReward(achievement.reward);
        }

        // show popup
        popUpPanel.ShowAchievement(achievement);
    }

    public void UnlockReward(Reward reward)
    {
        if(reward == null) { return; }

        if (CheckIfRewardUnlocked(reward)) { return; } // already unlocked

        // Newly unlocked rewards start active.
        unlockedRewards.Add(new RewardActive(reward, true));
        SaveController.I.SaveRewards(unlockedRewards);
    }

    public void ToggleUnlockedRewardIsActive(Reward reward, bool isActive)
    {
        if (CheckIfRewardUnlocked(reward))
        {
            if(unlockedRewards.Count > 0)
            {
                for (int i = 0; i < unlockedRewards.Count; i++)
                {
                    // Only the first entry for the reward is changed, and the list is saved
                    // whichever branch ran.
                    if(unlockedRewards[i] != null && unlockedRewards[i].reward == reward)
                    {
                        unlockedRewards[i].isActive = isActive;
                        break;
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Trying to toggle reward isActive but reward not unlocked: " + reward.name);
        }

        SaveController.I.SaveRewards(unlockedRewards);
    }

    public bool CheckIfRewardUnlocked(Reward reward)
    {
        if (DemoController.I.demoModeEnabled)
        {
            // while in demo mode, nothing is unlocked, all rewards must wait until the demo is over
            return false;
        }

        if (reward != null && unlockedRewards.Count > 0)
        {
            for (int i = 0; i < unlockedRewards.Count; i++)
            {
                if (unlockedRewards[i].reward == reward)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool CheckIfRewardIsActive(Reward reward)
    {
        // The demo check comes first, so in demo mode even a null reward reads as inactive.
        if (DemoController.I.demoModeEnabled)
        {
            // while in demo mode, nothing is unlocked, all rewards must wait until the demo is over
            return false;
        }
        // Outside demo mode, a null reward counts as active, while a locked reward reads as
        // inactive.
        if (reward == null) { return true; }

        if (unlockedRewards.Count > 0)
        {
            for (int i = 0; i < unlockedRewards.Count; i++)
            {
                if (unlockedRewards[i].reward == reward)
                {
                    return unlockedRewards[i].isActive;
                }
            }
        }

        return false;
    }

    public bool CheckIfAchievementComplete(Achievement achievement)
    {

        // while in demo mode, all achievements are locked
        if (DemoController.I.demoModeEnabled && achievement != list.demoPrologueComplete)
        {
            return false;
        }

        // Stored values are clamped to the target, so equality is the usual completed case.
        if (achievement.currentValue >= achievement.valueRequiredForCompletion)
        {
            return true;
        }

        return false;
    }

    // used for debugging
    public Achievement GetAchievementFromReward(Reward reward)
    {
        // Returns the first achievement granting this reward, or null.
        for (int i = 0; i < list.allAchievements.Count; i++)
        {
            if(list.allAchievements[i].reward == reward)
            {
                return list.allAchievements[i];
            }
        }
        return null;
    }

    public Reward GetRewardFromName(string rewardName)
    {
        Reward item = null;

        // Takes the first reward whose asset name matches; a miss logs a warning and returns null.
        for (int i = 0; i < allRewards.Count; i++)
        {
            if(allRewards[i] != null && allRewards[i].name == rewardName)
            {
                item = allRewards[i];
                break;
            }
        }

        if(item == null)
        {
            Debug.LogWarning("Reward not found with name: " + rewardName);
        }

        return item;
    }

    public void ResetRunBasedAchievements()
    {
        for (int i = 0; i < I.list.allAchievements.Count; i++)
        {

            var achievement = I.list.allAchievements[i];

            // For example, an incomplete per-run achievement at 2 of 3 drops to 0. One that keeps
            // progress between runs, or is already complete, keeps its value as the run's starting
            // point.
            if (achievement.saveProgressBetweenRuns || achievement.currentValue >= achievement.valueRequiredForCompletion)
            {
                // save progress between runs or is already completed
                achievement.valueAtStartOfRun = achievement.currentValue;
            }
            else
            {
                // completion is based on doing a certain thing within a single run, which has already been reset
                achievement.SetCurrentValue(0, false);
                achievement.valueAtStartOfRun = 0;
            }
        }

        // save the reset achievements
        SaveController.I.SaveAchievements(I.list.allAchievements);
    }

    public void ClearAllAchievements()
    {
        for (int i = 0; i < list.allAchievements.Count; i++)
        {
            // Setting 0 can never cross the target, so no completion fires while clearing.
            list.allAchievements[i].SetCurrentValue(0, false);
            list.allAchievements[i].valueAtStartOfRun = 0;
            // steamAchievements is cleared for each achievement too, not only local data.
            steamAchievements.ClearAchievement(list.allAchievements[i].requirementTextKey);
        }

        // clear reward
        unlockedRewards.Clear();

        // clear achievement stats
        totalCombatMissionsCompleted = 0;
        totalMinigameMissionsCompleted = 0;
        totalSurvivalMissionsCompleted = 0;
        totalMoneySpent = 0;

        // save everything
        SaveController.I.SaveRewards(unlockedRewards);
        SaveController.I.SaveAchievements(list.allAchievements);
    }

    public void CompleteAllAchievements()
    {
        foreach (var achievement in list.allAchievements)
        {
            // Disabling achievements stops the loop at the next achievement.
            if (!achievementsEnabled)
            {
                return;
            }
            if (CheckIfAchievementComplete(achievement))
            {
                continue;
            }
            // Goes through SetCurrentValue, so each achievement takes the normal completion path
            // with analytics, sound, save, reward and popup.
            achievement.SetCurrentValue(achievement.valueRequiredForCompletion, false);
        }
    }
}
