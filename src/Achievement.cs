/*
 * Holds one achievement's progress toward a target count and the reward it grants. SetCurrentValue
 * detects the first crossing of the target. During play it routes completion through
 * AchievementController. When restoring saved data it only reports to steamAchievements and
 * unlocks a missing reward, skipping sound, popup and save.
 */
using UnityEngine;

[System.Serializable]
public class Achievement
{
    public string requirementTextKey = ""; // translation key for localization
    [Tooltip("The number of missions/damage/enemies/etc etc required to complete this achievement (if any)")]
    public int valueRequiredForCompletion = 1;
    [Tooltip("The item unlocked when achievement is reached")]
    public Reward reward;

    [Tooltip("How many of the required value have been completed")]
    [SerializeField]
    private int _currentValue = 0;

    [Tooltip("How many of the required value had been completed at the start of the current run")]
    public int valueAtStartOfRun = 0;

    [Tooltip("Should the game save a record of how far you got on this achievement between runs")]
    public bool saveProgressBetweenRuns = false;

    public int currentValue { get { return _currentValue; } }

    public void SetCurrentValue(int value, bool loadFromFile = false)
    {
        // The crossing test compares against the old stored value, before the clamp below. With a
        // target of 5, setting 7 completes and stores 5, and setting -2 stores 0.
        if (value >= valueRequiredForCompletion && _currentValue < valueRequiredForCompletion)
        {
            // newly unlocked
            if (!loadFromFile)
            {
                AchievementController.I.CompleteAchievement(this);
            }
            else
            {
                AchievementController.I.steamAchievements.CompleteAchievement(requirementTextKey);

                if (reward && !AchievementController.I.CheckIfRewardUnlocked(reward))
                {
                    AchievementController.I.UnlockReward(reward);
                }
            }
        }

        _currentValue = Mathf.Clamp(value, 0, valueRequiredForCompletion);
    }

    public void SetCurrentValueToCompletion()
    {
        // Skips the crossing check, so it fires no completion by itself.
        _currentValue = valueRequiredForCompletion;
    }

    public float GetCompletionPercent()
    {
        // For example, 3 of 4 gives 0.75.
        var per = Mathf.Clamp((float)_currentValue / (float)valueRequiredForCompletion, 0f, 1f);

        if(reward != null && AchievementController.I.CheckIfRewardUnlocked(reward))
        {
            // if reward is unlocked, should always show 100%
            per = 1f;
        }

        return per;
    }
}
