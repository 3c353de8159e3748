/*
 * Fills the achievements part of the game over summary. On enable it turns off the panel's next
 * button and fills the next-time cards with achievements that have some progress but are not
 * complete, best first. When those are fewer than the cards, the list is topped up with shuffled
 * untouched achievements. The run stat and personal best text fields are public so
 * GameOverRunStats can write into them before this panel is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameOverSummary : MonoBehaviour
{
    [SerializeField] private GameOverPanel gameOverPanel;

    [Header("Progress Sub-Panel")]
    public Text levelText;
    public Slider levelSlider;
    public Image prestigeIcon;

    [Header("Run Stats Sub-Panel")]
    public Text missionsCompleteText;
    public Text enemiesKilledText;
    public Text durationText;
    public Text damageText;
    public Text repairedText;
    public Text purchasesText;

    public Text missionsCompletePBText;
    public Text enemiesKilledPBText;
    public Text durationPBText;
    public Text damagePBText;
    public Text repairedPBText;
    public Text purchasesPBText;

    [Header("Achievements Sub-Panel")]
    public GameObject noAchievementsText; // Show a message that you didn't complete any achievements this run, when none were completed
    public AchievementCard[] completedAchievementCards;
    public TMP_Text additionalAchievementsText;
    public GameObject noAchievementsToUnlockText;
    public AchievementCard[] nextTimeAchievementsCards;

    private void OnEnable()
    {
        // This is the last page, so no next action is offered.
        gameOverPanel.DisableNext();

        List<Achievement> partial = GetPartialAchievements();
        if (partial.Count > 0)
        {
            noAchievementsToUnlockText.SetActive(false);
            for (int i = 0; i < partial.Count; i++)
            {
                // The list can be longer than the card array, and the extra achievements are left
                // out. Cards past the list's count are not touched here.
                if (i < nextTimeAchievementsCards.Length)
                {
                    nextTimeAchievementsCards[i].UpdateCard(partial[i]);
                    nextTimeAchievementsCards[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            // Shown only when no achievement is either partly done or untouched, since the list
            // holds both kinds.
            noAchievementsToUnlockText.SetActive(true);
        }
    }

    private List<Achievement> GetPartialAchievements()
    {
        List<Achievement> completeList = new List<Achievement>();
        // find all achievements in progress
        for (int i = 0; i < AchievementController.I.list.allAchievements.Count; i++)
        {
            Achievement currentAchievement = AchievementController.I.list.allAchievements[i];
            // Untouched and completed achievements are skipped, so only partial ones are ranked at
            // this stage.
            if (currentAchievement.currentValue <= 0) { continue; }
            if (currentAchievement.currentValue >= currentAchievement.valueRequiredForCompletion) { continue; }
            completeList.Add(currentAchievement);
        }
        // sort by highest progress percentage
        if (completeList.Count > 0)
        {
            completeList.Sort(SortByPercentageComplete);
        }

        // fill with others if we don't have enough progress achievements
        if (completeList.Count < nextTimeAchievementsCards.Length)
        {
            List<Achievement> randomAchievements = new List<Achievement>();
            // find all achievements with no progress
            for (int i = 0; i < AchievementController.I.list.allAchievements.Count; i++)
            {
                Achievement currentAchievement = AchievementController.I.list.allAchievements[i];
                if (currentAchievement.currentValue <= 0)
                {
                    randomAchievements.Add(currentAchievement);
                }
            }
            // shuffle and add
            if (randomAchievements.Count > 0)
            {
                for (int i = 0; i < randomAchievements.Count; i++)
                {
                    // This is a Fisher-Yates shuffle: each slot swaps with a random slot at or
                    // after it, because the int overload of Random.Range excludes its upper bound.
                    int rnd = Random.Range(i, randomAchievements.Count);
                    var tempGO = randomAchievements[i];
                    randomAchievements[i] = randomAchievements[rnd];
                    randomAchievements[rnd] = tempGO;
                }
                for (int i = 0; i < randomAchievements.Count; i++)
                {
                    completeList.Add(randomAchievements[i]);
                }
            }
        }
        return completeList;
    }

    /// <summary>
    /// Sorts by fraction complete, highest first; for example, 3 of 4 (0.75) comes before 1 of 2
    /// (0.5).
    /// </summary>
    private int SortByPercentageComplete(Achievement a1, Achievement a2)
    {
        float p1 = (float)a1.currentValue / (float)a1.valueRequiredForCompletion;
        float p2 = (float)a2.currentValue / (float)a2.valueRequiredForCompletion;
        return p2.CompareTo(p1);
    }
}
