/*
 * Awards and shows the XP for the finished run. On enable it records the player's starting level
 * and XP, works out run completion, difficulty and personal-best XP, applies the total through
 * GainXP at once, and writes the final level into the summary panel. Two chained coroutines then
 * animate the result: ShowXPStats counts up the rows and hands over to ShowLevelProgress, which
 * fills the level slider from the old values to the new ones. The coroutine fields double as
 * running flags, so the first Next press jumps to the final values and a later press opens the
 * achievements or stats section.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using Rewired;

public class GameOverProgress : MonoBehaviour {
    [SerializeField] private GameOverPanel gameOverPanel;
    [SerializeField] private string headerLocalizationKey = "progress"; // Used by GameOverPanel to check what this section is using when header has been updated
    [SerializeField] private float waitBetweenRows = 0.8f;
    [SerializeField] private float totalXPScrollDuration = 1f;
    [Tooltip("How long the slider takes to go from 0 to full")] [SerializeField] private float sliderFillDuration = 2f;

    [Header("XP Stats")]
    [SerializeField] private Text runCompletionText;
    [SerializeField] private Text difficultyText;
    [SerializeField] private Text pbText;
    [SerializeField] private Text totalXPText;

    [Header("Level Slider")]
    [SerializeField] private Text levelNumberText;
    [SerializeField] private Image prestigeIcon;
    [SerializeField] private Slider xpSlider;
    [SerializeField] private WorldProgressSlider worldProgressSlider;
    
    [Header("Debug")]
    [ReadOnly] [SerializeField] private int runCompletionXP;
    [ReadOnly] [SerializeField] private int difficultyXP;
    [ReadOnly] [SerializeField] private int personalBestXP;
    [ReadOnly] [SerializeField] private int totalXP;
    [ReadOnly] [SerializeField] private float difficultyMultiplier = 1;
    [ReadOnly] [SerializeField] private float personalBestMultiplier = 1;
    /// <summary>
    /// The currentPlayer values start as the pre-run state and are advanced by ShowLevelProgress;
    /// the newPlayer values hold the state after GainXP.
    /// </summary>
    [ReadOnly] [SerializeField] private int currentPlayerPrestigeLevel = 0;
    [ReadOnly] [SerializeField] private int currentPlayerXP = 0;
    [ReadOnly] [SerializeField] private int newPlayerXP;
    [ReadOnly] [SerializeField] private int currentPlayerLevel = 1;
    [ReadOnly] [SerializeField] private int newPlayerLevel = 1;


    // Coroutines
    private IEnumerator xpStatsCoroutine;
    private IEnumerator playerLevelCoroutine;
    
    private void OnEnable() {
        gameOverPanel.sectionHeader.key = headerLocalizationKey;
        gameOverPanel.sectionHeader.UpdateLocalizedText();

        // Registering Next also restarts the short delay before the Next button appears.
        gameOverPanel.EnableNext(Next);

        // Store starting level and XP info
        currentPlayerLevel = AchievementController.I.playerLevel.playerLevel;
        currentPlayerPrestigeLevel = AchievementController.I.playerLevel.playerPrestigeLevel;
        currentPlayerXP = AchievementController.I.playerLevel.playerXP;
        
        levelNumberText.text = currentPlayerLevel.ToString();
        xpSlider.value = currentPlayerXP / AchievementController.I.playerLevel.xpGraphs.GetXPValue("xpRequiredPerLevel", currentPlayerLevel);
        if (currentPlayerPrestigeLevel > 0) {
            prestigeIcon.sprite = AchievementController.I.playerLevel.GetPrestigeSprite(currentPlayerPrestigeLevel);
            prestigeIcon.gameObject.SetActive(true);
        }

        // Calculate XP You Earned
        float actualProgress = worldProgressSlider.UpdatePercentThroughWorld();
        // Overall progress counts ten steps per world. Example: world index 2 with the slider
        // reporting 0.4 gives (2 + 0.4) × 10 = 24, which is rounded and looked up in the
        // xpPerWorld graph.
        float overallProgress = (WorldController.I.currentWorldIndex + actualProgress) * 10;
        float overallXPValue = AchievementController.I.playerLevel.xpGraphs.GetXPValue("xpPerWorld", Mathf.RoundToInt(overallProgress));
        runCompletionXP = Mathf.RoundToInt(overallXPValue);

        // Bonus rows are the extra part of each multiplier applied to the run completion XP.
        // Example: 200 completion XP with xpModifier 1.5 gives 100 difficulty XP; a personal-best
        // multiplier of 1.25 adds 50, for a total of 350.
        difficultyXP = Mathf.RoundToInt(runCompletionXP * (GameController.I.difficultyC.xpModifier - 1));

        personalBestMultiplier = 1;
        if (CheckIfPersonalBest()) {
            personalBestMultiplier = AchievementController.I.playerLevel.personalBestXPMultiplier;
        }
        personalBestXP = Mathf.RoundToInt(runCompletionXP * (personalBestMultiplier - 1));

        totalXP = runCompletionXP + difficultyXP + personalBestXP;
            
        // XP is granted here, before any animation, so skipping or leaving the section early does
        // not change what the player receives.
        AchievementController.I.playerLevel.GainXP(totalXP);
        newPlayerLevel = AchievementController.I.playerLevel.playerLevel;
        newPlayerXP = AchievementController.I.playerLevel.playerXP;

        // The summary panel is given the post-run level, fill fraction and prestige icon here.
        gameOverPanel.summaryPanel.levelText.text = (newPlayerLevel).ToString();
        float xpFillTillNextLevel = newPlayerXP / (float)AchievementController.I.playerLevel.xpGraphs.GetXPValue("xpRequiredPerLevel", newPlayerLevel);
        gameOverPanel.summaryPanel.levelSlider.value = xpFillTillNextLevel;
        if (AchievementController.I.playerLevel.playerPrestigeLevel > 0) {
            gameOverPanel.summaryPanel.prestigeIcon.sprite = AchievementController.I.playerLevel.GetPrestigeSprite(AchievementController.I.playerLevel.playerPrestigeLevel);
            gameOverPanel.summaryPanel.prestigeIcon.gameObject.SetActive(true);
        }

        xpStatsCoroutine = ShowXPStats();
        StartCoroutine(xpStatsCoroutine);
    }

    private IEnumerator ShowXPStats() {
        // Waits out the world progress slider's delay so the count starts when that slider starts
        // filling.
        if (worldProgressSlider.sliderFillDelay > 0) {
            yield return new WaitForSeconds(worldProgressSlider.sliderFillDelay);
        }

        // Match the time it takes for the world progress slider to fill up
        float scrollDuration = worldProgressSlider.sliderFillDuration;

        // Start incrementing the run completion bonus number
        StartCoroutine(IncrementNumber(0, runCompletionXP, runCompletionText, scrollDuration));
        yield return new WaitForSeconds(scrollDuration);

        // Show each row after a wait
        WaitForSeconds delayBetweenRows = new WaitForSeconds(waitBetweenRows);
        yield return delayBetweenRows;

        // Percent rows show only the extra part of the multiplier: an xpModifier of 1.5 reads
        // "+50%".
        difficultyText.text = "+" + Mathf.RoundToInt((GameController.I.difficultyC.xpModifier - 1) * 100) + "%";
        yield return delayBetweenRows;

        pbText.text = "+" + Mathf.RoundToInt((personalBestMultiplier - 1) * 100) + "%";
        yield return delayBetweenRows;

        StartCoroutine(IncrementNumber(0, totalXP, totalXPText, totalXPScrollDuration));
        yield return new WaitForSeconds(totalXPScrollDuration);
        yield return delayBetweenRows;

        // The level animation starts before xpStatsCoroutine is cleared, so Next sees at least one
        // of the two fields set until the level animation ends.
        playerLevelCoroutine = ShowLevelProgress();
        StartCoroutine(playerLevelCoroutine);

        // Set coroutine to null so that the "Next" button is aware that it isn't running
        xpStatsCoroutine = null;
        yield return null;
    }

    private IEnumerator ShowLevelProgress() {
        // A lower new level means the level wrapped round through prestige, so the target is
        // counted on past level 10, where the prestige step runs at 11.
        int targetPlayerLevel = newPlayerLevel;
        if (newPlayerLevel < currentPlayerLevel) {
            targetPlayerLevel = newPlayerLevel + 10;
        }


        // Catch up to level if multiple levels should have been gained
        while (currentPlayerLevel < targetPlayerLevel) {
            // Fill up the slider
            xpSlider.value += Time.deltaTime / sliderFillDuration;
            yield return null;

            // Slider is now full, start a new level
            if (xpSlider.value >= 1) {
                currentPlayerLevel += 1;
                currentPlayerXP = 0;
                xpSlider.value = 0;

                if (currentPlayerLevel == 11) {
                    currentPlayerPrestigeLevel += 1;
                    prestigeIcon.sprite = AchievementController.I.playerLevel.GetPrestigeSprite(currentPlayerPrestigeLevel);
                    prestigeIcon.gameObject.SetActive(true);
                    prestigeIcon.GetComponent<GrowObject>().GrowGameObject();
                    levelNumberText.text = "1";
                }
                else {
                    // Levels past 10 are displayed minus 10, so the counter matches the
                    // post-prestige numbering.
                    levelNumberText.text = (currentPlayerLevel > 10 ? currentPlayerLevel - 10 : currentPlayerLevel).ToString();
                }
            }
        }

        // Fill up to new target level
        float leftoverXPPercent = newPlayerXP / AchievementController.I.playerLevel.xpGraphs.GetXPValue("xpRequiredPerLevel", newPlayerLevel);
        while (xpSlider.value < leftoverXPPercent) {
            xpSlider.value += Time.deltaTime / sliderFillDuration;
            yield return null;
        }

        // Set emergency back up values
        currentPlayerXP = newPlayerXP;
        // Snaps to the exact fraction in case the last frame overshot it.
        xpSlider.value = leftoverXPPercent;
        playerLevelCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// A run counts as a personal best only if it beats every stored run at the same base
    /// difficulty; a tie with any earlier run is not a best. With no stored runs, or with an
    /// unrecognized difficulty leaving the list null, it returns true.
    /// </summary>
    private bool CheckIfPersonalBest() {
        float progressThisRun = gameOverPanel.statsPanel.CalculateProgressThisRun();
        PersonalBestsPersistentData pb = SaveController.I.LoadPBStats();
        System.Collections.Generic.List<float> previousRunProgressBaseDifficulty = null;

        if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.easy) {
            previousRunProgressBaseDifficulty = pb.easyPreviousRunProgress;
        }
        else if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.normal) {
            previousRunProgressBaseDifficulty = pb.mediumPreviousRunProgress;
        }
        else if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.hard) {
            previousRunProgressBaseDifficulty = pb.hardPreviousRunProgress;
        }
        else {
            Debug.LogError("Difficulty not recognized: " + GameController.I.difficultyC.currentDifficulty);
        }

        if (previousRunProgressBaseDifficulty != null && previousRunProgressBaseDifficulty.Count > 0) {
            for (int i = 0; i < previousRunProgressBaseDifficulty.Count; i++) {
                if (previousRunProgressBaseDifficulty[i] >= progressThisRun) {
                    // Not a personal best, a previous run had higher progress at given difficulty
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Counts a label from startingNumber to targetNumber over duration seconds, with timer running
    /// from 0 to 1. Example: 0 to 350 at timer 0.5 shows 175; rounding up means any progress above
    /// zero shows at least 1.
    /// </summary>
    private IEnumerator IncrementNumber(int startingNumber, int targetNumber, Text textToUpdate, float duration) {
        int originalTextSize = textToUpdate.fontSize;

        int safetyCheck = 0;
        float timer = 0;
        int currentNumber = startingNumber;
        while (timer < 1) {
            currentNumber = startingNumber + Mathf.CeilToInt((targetNumber - startingNumber) * timer);
            
            textToUpdate.text = currentNumber.ToString();
            timer += Time.deltaTime / duration;

            safetyCheck++;
            // Past 9999 frames this only logs an error each frame; the loop still ends only when
            // timer reaches 1.
            if (safetyCheck > 9999) {
                Debug.LogError("Game over player level loop error");
            }

            yield return null;
        }

        // The last frame can stop short of the target, so the exact value is written once the loop
        // ends, and the font size captured at the start is restored.
        textToUpdate.text = targetNumber.ToString();
        textToUpdate.fontSize = originalTextSize;
        yield return null;
    }

    private void Next() {
        // Stores player's values in case player skips past some, if they skip past XP rows just update everything
        if (xpStatsCoroutine != null || playerLevelCoroutine != null) {
            StopAllCoroutines();
            xpStatsCoroutine = null;
            playerLevelCoroutine = null;
            runCompletionText.text = runCompletionXP.ToString();
            string diffText = "+" + Mathf.RoundToInt((GameController.I.difficultyC.xpModifier - 1) * 100) + "%";
            difficultyText.text = diffText;
            string pbText = "+" + Mathf.RoundToInt((personalBestMultiplier - 1) * 100) + "%";
            this.pbText.text = pbText;
            totalXPText.text = totalXP.ToString();
            levelNumberText.text = newPlayerLevel.ToString();
            float targetPercentFilled = newPlayerXP / (float)AchievementController.I.playerLevel.xpGraphs.GetXPValue("xpRequiredPerLevel", newPlayerLevel);
            xpSlider.value = targetPercentFilled;
        }
        else { // If player pressed next again after XP stats are shown
            // Later press: opens achievements if any were completed this run, otherwise stats,
            // then hides this section.
            bool showAchievementsPanel = AchievementController.I.list.achievementsCompletedThisRun.Count > 0;

            // We use this event to trigger next text to appear, so set it false and the other panel true
            if (showAchievementsPanel) {
                gameOverPanel.achievementsPanel.gameObject.SetActive(true);
            }
            else {
                gameOverPanel.statsPanel.gameObject.SetActive(true);
            }
            this.gameObject.SetActive(false);
        }
    }
}
