/*
 * Runs the run-stats page of the game over screen. On enable it sets the section header, shows the
 * stored personal bests and saves this run into them. It then fills the summary page's run figures
 * and starts a coroutine that counts each stat up from zero in turn. Because the bests are shown
 * before SavePBs runs, the page shows them as they stood before this run. The panel's next button
 * is pointed at Next: the first press skips the count-up to the final numbers, and a later press
 * hands over to the summary panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameOverRunStats : MonoBehaviour
{
    [SerializeField] private GameOverPanel gameOverPanel;

    [SerializeField] private string headerKey = "run_stats";

    [Header("Stats")]
    [SerializeField] private float delayBeforeStats = 1.5f;
    [SerializeField] private float delayBetweenStats = 0.5f;
    [SerializeField] private Text missionsCompleteText;
    [SerializeField] private Text enemiesKilledText;
    [SerializeField] private Text durationMinutesText;
    [SerializeField] private Text durationSecondsText;
    [SerializeField] private GameObject durationTextSeparator;
    [SerializeField] private Text damageText;
    [SerializeField] private Text repairedText;
    [SerializeField] private Text purchasesText;

    [Header("Other")]
    [SerializeField] private float numberIncrementingDuration = 0.5f;
    [SerializeField] private int textSizeIncreaseWhenIncrementing = 5;

    [SerializeField] private Text missionsCompletePBText;
    [SerializeField] private Text enemiesKilledPBText;
    [SerializeField] private Text durationPBText;
    [SerializeField] private Text damagePBText;
    [SerializeField] private Text repairedPBText;
    [SerializeField] private Text purchasesPBText;

    // Coroutines
    private IEnumerator statsCoroutine;

    void OnEnable()
    {
        gameOverPanel.sectionHeader.key = headerKey;
        gameOverPanel.sectionHeader.UpdateLocalizedText();

        // Must run before SavePBs, or the bests shown would already include this run.
        UpdatePBs();
        SavePBs();
        UpdateSummaryPageStats();

        // Start animations coroutine after a certain amount of time
        statsCoroutine = StatsCoroutine();
        StartCoroutine(statsCoroutine);

        // change `next` button to skip animations
        gameOverPanel.EnableNext(Next);
    }


    #region Personal Bests

    private void UpdatePBs()
    {
        // Check PBs
        PersonalBestsPersistentData data = SaveController.I.LoadPBStats();
        missionsCompletePBText.text = data.missionsComplete.ToString();
        gameOverPanel.summaryPanel.missionsCompletePBText.text = data.missionsComplete.ToString();

        enemiesKilledPBText.text = data.enemiesKilled.ToString();
        gameOverPanel.summaryPanel.enemiesKilledPBText.text = data.enemiesKilled.ToString();

        float duration = data.runDuration;
        // Minutes are floored and seconds rounded from the remainder; for example, 125.4 seconds
        // gives 2 minutes and 5, shown as "2 : 05".
        int minutes = Mathf.RoundToInt(Mathf.Floor(duration / 60));
        int seconds = Mathf.RoundToInt(duration % 60);
        durationPBText.text = minutes + " : " + seconds.ToString("00");
        gameOverPanel.summaryPanel.durationPBText.text = minutes + ":" + seconds.ToString("00");

        damagePBText.text = Mathf.RoundToInt(data.damageDealt).ToString();
        gameOverPanel.summaryPanel.damagePBText.text = Mathf.RoundToInt(data.damageDealt).ToString();

        repairedPBText.text = Mathf.RoundToInt(data.damageRepaired).ToString();
        gameOverPanel.summaryPanel.repairedPBText.text = Mathf.RoundToInt(data.damageRepaired).ToString();

        purchasesPBText.text = (data.itemsPurchased).ToString();
        gameOverPanel.summaryPanel.purchasesPBText.text = (data.itemsPurchased).ToString();
    }

    /// <summary>
    /// Every field is given this run's value; the data's setters keep it only when it is higher, so
    /// the stored bests only rise.
    /// </summary>
    private void SavePBs()
    {
        PersonalBestsPersistentData data = SaveController.I.LoadPBStats();

        data.missionsComplete = GameController.I.missionC.missionsComplete;
        data.enemiesKilled = GameController.I.missionC.enemiesKilled;
        data.runDuration = GameController.I.missionC.totalRunDuration;
        data.damageDealt = GameController.I.missionC.damageDealt;
        data.damageRepaired = GameController.I.missionC.hullDamageRepaired;
        data.upgradesInstalled = GameController.I.upgradeC.totalUpgradesApplied;
        data.itemsPurchased = GameController.I.shopC.itemsPurchasedThisRun;

        // add progress for this run to lists
        float progressThisRun = CalculateProgressThisRun();
        if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.easy)
        {
            if (!data.easyPreviousRunProgress.Contains(progressThisRun))
            {
                data.easyPreviousRunProgress.Add(progressThisRun);
            }
        }
        else if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.normal)
        {
            if (!data.mediumPreviousRunProgress.Contains(progressThisRun))
            {
                data.mediumPreviousRunProgress.Add(progressThisRun);
            }
        }
        else if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.hard)
        {
            if (!data.hardPreviousRunProgress.Contains(progressThisRun))
            {
                data.hardPreviousRunProgress.Add(progressThisRun);
            }
        }
        else { Debug.LogError("Difficulty not recognized: " + GameController.I.difficultyC.currentDifficulty); }

        // save!
        SaveController.I.SavePBStats(data);
    }

    private void UpdateSummaryPageStats()
    {
        gameOverPanel.summaryPanel.missionsCompleteText.text = GameController.I.missionC.missionsComplete.ToString();

        float duration = GameController.I.missionC.totalRunDuration;
        int minutes = Mathf.RoundToInt(Mathf.Floor(duration / 60));
        int seconds = Mathf.RoundToInt(duration % 60);
        // Unlike the personal best text, minutes here are padded to two digits, so 65 seconds
        // reads "01:05".
        gameOverPanel.summaryPanel.durationText.text = minutes.ToString("00") + ":" + seconds.ToString("00");

        gameOverPanel.summaryPanel.enemiesKilledText.text = GameController.I.missionC.enemiesKilled.ToString();

        gameOverPanel.summaryPanel.damageText.text = Mathf.RoundToInt(GameController.I.missionC.damageDealt).ToString();

        gameOverPanel.summaryPanel.repairedText.text = Mathf.RoundToInt(GameController.I.missionC.hullDamageRepaired).ToString();

        gameOverPanel.summaryPanel.purchasesText.text = GameController.I.shopC.itemsPurchasedThisRun.ToString();
    }

    /// <summary>
    /// Returns the current world index plus how far the map ship sits across the span of generated
    /// rooms, as a fraction from 0 to 1. For example, world 2, rooms at x 0 to 40 with a preset
    /// width of 10, and the ship at x 25 gives 2 + 25 / 50 = 2.5.
    /// </summary>
    public float CalculateProgressThisRun()
    {
        float level = WorldController.I.currentWorldIndex;
        float start = 0;
        float end = 0;

        // Without a dungeon room list there is no span to measure, so 0 is returned.
        if (GameController.I == null || GameController.I.variables == null || GameController.I.variables.proDun.currentDungeonRooms == null)
        {
            return 0;
        }

        // Start and end both begin at 0, so the span always includes x 0; only rooms left of 0
        // lower start and only rooms right of 0 raise end.
        foreach (GameObject currentRoom in GameController.I.variables.proDun.currentDungeonRooms)
        {
            if (currentRoom == null) { continue; }

            if (currentRoom.transform.position.x < start)
            {
                start = currentRoom.transform.position.x;
            }
            else if (currentRoom.transform.position.x > end)
            {
                end = currentRoom.transform.position.x;
            }
        }
        if (start == end) { Debug.LogError("No ProDun rooms found"); }
        // Room positions are treated as left edges, so adding one preset width moves end to the
        // right edge of the last room.
        end += GameController.I.variables.proDun.roomPresetSize.x;

        float playerPos = GameController.I.variables.mapShip.transform.position.x - start;
        float total = end - start;
        // Clamping makes a ship before the first room count as 0 and a ship past the last room
        // count as 1.
        float roomProgress = Mathf.Clamp(playerPos / total, 0, 1);
        level += roomProgress;

        return level;
    }
    #endregion

    /// <summary>
    /// Waits delayBeforeStats, then starts one count-up per stat with delayBetweenStats between
    /// them. A delay of zero or less skips that wait. Each count-up runs as its own coroutine, so
    /// several can be rising at once.
    /// </summary>
    private IEnumerator StatsCoroutine()
    {
        WaitForSeconds delay = new WaitForSeconds(delayBeforeStats);
        WaitForSeconds betweenDelay = new WaitForSeconds(delayBetweenStats);
        if (delayBeforeStats > 0)
        {
            yield return delay;
        }

        int missionsComplete = GameController.I.missionC.missionsComplete;
        StartCoroutine(IncrementNumber(0, missionsComplete, missionsCompleteText));
        if (delayBetweenStats > 0)
        {
            yield return betweenDelay;
        }

        float duration = GameController.I.missionC.totalRunDuration;
        int minutes = Mathf.RoundToInt(Mathf.Floor(duration / 60));
        int seconds = Mathf.RoundToInt(duration % 60);
        // The separator stays off until minutes and seconds start counting, so the duration
        // appears as one piece.
        durationTextSeparator.SetActive(true);
        StartCoroutine(IncrementNumber(0, minutes, durationMinutesText));
        StartCoroutine(IncrementNumber(0, seconds, durationSecondsText));
        if (delayBetweenStats > 0)
        {
            yield return betweenDelay;
        }

        int enemiesKilled = GameController.I.missionC.enemiesKilled;
        StartCoroutine(IncrementNumber(0, enemiesKilled, enemiesKilledText));
        if (delayBetweenStats > 0)
        {
            yield return betweenDelay;
        }

        int damage = Mathf.RoundToInt(GameController.I.missionC.damageDealt);
        StartCoroutine(IncrementNumber(0, damage, damageText));
        if (delayBetweenStats > 0)
        {
            yield return betweenDelay;
        }

        int repaired = Mathf.RoundToInt(GameController.I.missionC.hullDamageRepaired);
        StartCoroutine(IncrementNumber(0, repaired, repairedText));
        if (delayBetweenStats > 0)
        {
            yield return betweenDelay;
        }

        int purchases = GameController.I.shopC.itemsPurchasedThisRun;
        StartCoroutine(IncrementNumber(0, purchases, purchasesText));

        // Cleared while the last count-ups may still be running, so a Next press after this point
        // goes straight to the summary.
        statsCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// Counts the shown value from startingNumber to targetNumber over numberIncrementingDuration
    /// seconds, with the font enlarged while it counts. Timer runs from 0 to 1 by frame time, and
    /// the shown value is the start plus the rounded-up share of the difference; for example,
    /// target 10 at timer 0.25 shows 3. The exact target is written after the loop, and then the
    /// font size is restored.
    /// </summary>
    private IEnumerator IncrementNumber(int startingNumber, int targetNumber, Text textToUpdate, bool includePlusSymbol = false)
    {
        int difference = targetNumber - startingNumber;
        if (difference <= 0) { difference = 1; }
        float waitTime = numberIncrementingDuration / difference;

        int originalTextSize = textToUpdate.fontSize;
        textToUpdate.fontSize += textSizeIncreaseWhenIncrementing;

        int safetyCheck = 0;
        float timer = 0;

        int runningTotal = startingNumber;
        while (timer < 1)
        {
            runningTotal = startingNumber + Mathf.CeilToInt((targetNumber - startingNumber) * timer);
            // Seconds are padded to two digits so that 5 reads as 05 beside the minutes.
            if (textToUpdate == durationSecondsText)
            {
                textToUpdate.text = (runningTotal).ToString("00");
            }
            else
            {
                textToUpdate.text = (runningTotal).ToString();
            }

            // With a duration of 0.5 at 60 frames per second, timer passes 1 after about 30
            // frames.
            timer += Time.deltaTime / numberIncrementingDuration;

            safetyCheck++;
            if (safetyCheck > 9999) { Debug.LogError("Game over player level loop error"); }
            yield return null;
        }
        if (textToUpdate == durationSecondsText)
        {
            textToUpdate.text = (targetNumber).ToString("00");
        }
        else
        {
            textToUpdate.text = (targetNumber).ToString();
        }
        textToUpdate.fontSize = originalTextSize;
        yield return null;
    }

    /// <summary>
    /// While the page animation is still starting stats, Next stops it and writes every final value
    /// at once. Otherwise it opens the summary panel and hides this page and the section
    /// background.
    /// </summary>
    private void Next()
    {
        if (statsCoroutine != null)
        {
            StopCoroutine(statsCoroutine);
            statsCoroutine = null;

            missionsCompleteText.text = GameController.I.missionC.missionsComplete.ToString();

            float duration = GameController.I.missionC.totalRunDuration;
            int minutes = Mathf.RoundToInt(Mathf.Floor(duration / 60));
            int seconds = Mathf.RoundToInt(duration % 60);
            durationTextSeparator.SetActive(true);
            // Minutes are left unpadded here, as in the personal best text.
            durationMinutesText.text = (minutes).ToString();
            durationSecondsText.text = (seconds).ToString("00");

            enemiesKilledText.text = GameController.I.missionC.enemiesKilled.ToString();

            damageText.text = Mathf.RoundToInt(GameController.I.missionC.damageDealt).ToString();

            repairedText.text = Mathf.RoundToInt(GameController.I.missionC.hullDamageRepaired).ToString();

            purchasesText.text = GameController.I.shopC.itemsPurchasedThisRun.ToString();

            return;
        }

        gameOverPanel.summaryPanel.gameObject.SetActive(true);
        this.gameObject.SetActive(false);
        gameOverPanel.sectionBackgroundPanel.gameObject.SetActive(false);
    }
}
