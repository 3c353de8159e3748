/*
 * Runs the achievements section of the game-over screen. On enable it saves, fills the summary
 * cards with this run's completed achievements, and shows the first one that has a reward after a
 * short delay. Each Next press walks on to the next achievement with a reward. When none remain,
 * or none had a reward, it opens the stats panel and disables itself. currentRewardIndex carries
 * the position between OnEnable and Next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using FMODUnity;
public class GameOverAchievements : MonoBehaviour
{
    [SerializeField]
    private string headerKey = "achievements";
    [SerializeField]
    private GameOverPanel gameOverPanel;
    [SerializeField]
    private AchievementCard rewardCard;
    [ReadOnly]
    [SerializeField]
    private List<Achievement> achievementsToShow = new List<Achievement>();

    [Header("Sound FX")]
    [EventRef]
    public string unlockedSound;

    [Header("Debug")]
    [Tooltip("Of the unlocked rewards, which is currently being displayed")]
    [ReadOnly]
    [SerializeField]
    private int currentRewardIndex;

    void OnEnable()
    {
        gameOverPanel.sectionHeader.key = headerKey;
        gameOverPanel.sectionHeader.UpdateLocalizedText();

        // Registers Next with the game-over panel so its button steps through the rewards.
        gameOverPanel.EnableNext(Next);

        // The property builds a fresh list, so this snapshot stays fixed even if progress changes
        // later.
        achievementsToShow = AchievementController.I.list.achievementsCompletedThisRun;
        SaveController.I.SaveAchievements(AchievementController.I.list.allAchievements);

        if (achievementsToShow.Count > 0)
        {
            gameOverPanel.summaryPanel.noAchievementsText.SetActive(false);

            // Show the achievements completed
            for (int i = 0; i < achievementsToShow.Count; ++i)
            {
                // Achievements beyond the number of summary cards get no card; the count check
                // below reports them instead.
                if (gameOverPanel.summaryPanel.completedAchievementCards.Length > i)
                {
                    gameOverPanel.summaryPanel.completedAchievementCards[i].UpdateCard(achievementsToShow[i]);
                    gameOverPanel.summaryPanel.completedAchievementCards[i].gameObject.SetActive(true);
                }
            }

            //If there are more achievements than can be displayed in the panel, show a "more" indicator
            if (achievementsToShow.Count > gameOverPanel.summaryPanel.completedAchievementCards.Length)
            {
                // With 7 completed achievements and 5 cards, the text reads "+2".
                int numberNotShown = achievementsToShow.Count - gameOverPanel.summaryPanel.completedAchievementCards.Length;
                gameOverPanel.summaryPanel.additionalAchievementsText.text = "+" + numberNotShown;
                gameOverPanel.summaryPanel.additionalAchievementsText.gameObject.SetActive(true);
            }

            // Show the first valid reward
            bool rewardShown = false;
            for (int i = 0; i < achievementsToShow.Count; ++i)
            {
                if (achievementsToShow[i].reward != null)
                {
                    currentRewardIndex = i;
                    rewardShown = true;

                    // Wait 0.8 seconds before showing a reward
                    StartCoroutine(ShowRewardCard(achievementsToShow[i], 0.8f));
                    break;
                }
            }
            // If all the achievements don't have a valid reward, skip the achievement screen
            if (!rewardShown)
            {
                gameOverPanel.statsPanel.gameObject.SetActive(true);
                this.gameObject.SetActive(false);
            }
        }
        else
        {
            gameOverPanel.statsPanel.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
        }
    }

    IEnumerator ShowRewardCard(Achievement achievement, float delay)
    {
        // The card is hidden during the delay. The unlock sound then plays as the new content
        // appears.
        rewardCard.gameObject.SetActive(false);

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        AudioController.I.PlayOneShot(unlockedSound, this.transform, Ship.Type.none);
        rewardCard.UpdateCard(achievement);
        rewardCard.gameObject.SetActive(true);

        yield return null;
    }

    private void Next()
    {
        // Check if there is another one that has a valid one
        if (achievementsToShow.Count > currentRewardIndex + 1)
        {
            // Go to the next available index
            currentRewardIndex++;
            // Skips achievements with no reward but stops at the last index, so the check below
            // decides between showing a reward and leaving. For rewards at [0, null, 2], Next from
            // 0 lands on 2; for [0, null] it stops on 1 and opens the stats panel.
            while (achievementsToShow[currentRewardIndex].reward == null && currentRewardIndex < achievementsToShow.Count - 1)
            {
                currentRewardIndex++;
            }

            // If the reward isn't empty, show it, otherwise move onto the stats screen
            if (achievementsToShow[currentRewardIndex].reward != null)
            {
                print(achievementsToShow[currentRewardIndex].requirementTextKey);
                StartCoroutine(ShowRewardCard(achievementsToShow[currentRewardIndex], 0f));
                // Registers Next again, so the following press continues the walk from the new
                // index.
                gameOverPanel.EnableNext(Next);
            }
            else
            {
                gameOverPanel.statsPanel.gameObject.SetActive(true);
                this.gameObject.SetActive(false);
            }
        }
        else
        {
            gameOverPanel.statsPanel.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
        }
    }
}
