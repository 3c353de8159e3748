/*
 * Fills a slider that shows progress through the run, one unit per world. Its target is the
 * current world index plus the share of the current dungeon the map ship has crossed. OnEnable
 * sets the range and separators, works out that share, starts the fill, and writes the scenario
 * abbreviation and seed. Start sets the difficulty icon. Markers for earlier runs from the saved
 * personal bests are placed along previousRunPanel on the same scale of one width per world.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorldProgressSlider : MonoBehaviour
{
    [Header("Slider")]
    public Slider slider;
    public float sliderFillDelay;
    public float sliderFillDuration;
    [SerializeField]
    private GameObject[] separators;

    [Header("Difficulty Icon")]
    [SerializeField]
    private Image difficultyIcon;
    [SerializeField]
    private Text nightmareText;

    [Header("Previous Runs")]
    [SerializeField]
    private RectTransform previousRunPanel;
    [SerializeField]
    private Image[] easypreviousRunIcons;
    [SerializeField]
    private Image[] mediumpreviousRunIcons;
    [SerializeField]
    private Image[] hardpreviousRunIcons;

    [Header("Seed")]
    [SerializeField]
    private Text seedText;

    [Header("Debug")]
    [ReadOnly] [SerializeField] private float percentageThroughWorld;
    [Tooltip("Should the slider also calculate how far through the world they player is")]
    [SerializeField] private bool includePercentThroughWorld = true;

    private IEnumerator sliderCoroutine;

    void OnEnable()
    {
        int worldCount = WorldController.I.totalNumberOfWorlds;
        slider.maxValue = worldCount;
        slider.value = 0f;

        // Separators past the world count are hidden; with 6 worlds and 8 separators, indices 0 to
        // 5 show and 6 to 7 hide.
        for (int i = 0; i < separators.Length; i++)
        {
            if (i < worldCount)
            {
                separators[i].SetActive(true);
            }
            else
            {
                separators[i].SetActive(false);
            }
        }

        if (includePercentThroughWorld)
        {
            // This must be set before UpdateSlider, which reads the field.
            percentageThroughWorld = UpdatePercentThroughWorld();
        }

        UpdateSlider();

        if (seedText && GameController.I)
        {
            string localizedAbbreviation = LocalizationController.I.GetLocalizedValue(ScenarioController.I.currentScenario.abbreviationKey);

            string seedString = localizedAbbreviation + " - " + GameController.I.seedC.gameSeed;

            seedText.text = seedString;
        }

        if (previousRunPanel)
        {
            UpdatePreviousRunIcons();
        }
    }

    /// <summary>
    /// Start runs once, unlike OnEnable, so the difficulty icon is not refreshed when the object is
    /// re-enabled.
    /// </summary>
    private void Start()
    {
        // Update Difficulty Icon
        if (GameController.I != null)
        {
            difficultyIcon.sprite = GameController.I.difficultyC.GetCurrentDifficultySprite();

            // The nightmare text is shown only above level 0; Start never hides it.
            if (GameController.I.difficultyC.currentNightmareLevel > 0)
            {
                nightmareText.text = GameController.I.difficultyC.currentNightmareLevel.ToString();
                nightmareText.gameObject.SetActive(true);
            }
        }
        else
        {
            difficultyIcon.gameObject.SetActive(false);
        }
    }

    public float UpdatePercentThroughWorld()
    {
        if (!includePercentThroughWorld) return 0;

        if (GameController.I == null || GameController.I.variables == null) return 0;
        // A finished game counts as the whole world crossed.
        if (GameController.I.gameComplete)
        {
            return 1;
        }

        float minX = float.PositiveInfinity;
        float maxX = float.NegativeInfinity;

        foreach (GameObject room in GameController.I.variables.proDun.currentDungeonRooms)
        {
            if (room == null) continue;
            // Each room updates at most one bound; the first room always sets minX, so maxX comes
            // from later rooms.
            if (room.transform.position.x < minX)
            {
                minX = room.transform.position.x;
            }
            else if (room.transform.position.x > maxX)
            {
                maxX = room.transform.position.x;
            }
        }

        if(minX == maxX)
        {
            Debug.LogError("No ProDun rooms found");
        }

        // The far bound is pulled back by one room width; for rooms from x 0 to 100 and a room
        // width of 20, maxX becomes 80, so a ship at x 40 gives 0.5.
        maxX -= GameController.I.variables.proDun.roomPresetSize.x;

        float tempX = GameController.I.variables.mapShip.transform.position.x - minX;
        float totalXDistance = maxX - minX;
        // The share is clamped to between 0 and 1, so a ship outside the room range shows as 0 or
        // 1.
        float tempPercent = Mathf.Clamp(tempX / totalXDistance, 0, 1);

        // Save the high water mark (if the ship backs up we don't want the slider to back up with it)
        if(tempPercent > percentageThroughWorld)
        {
            return tempPercent;
        }
        else
        {
            return percentageThroughWorld;
        }
    }

    private void UpdateSlider()
    {
        // World index 2 with 0.5 crossed gives 2.5 on a slider running from 0 to 6.
        float targetSliderValue = WorldController.I.currentWorldIndex + percentageThroughWorld;

        // If there's not time elapsed, set value instantly
        if (sliderFillDuration <= 0f)
        {
            slider.value = targetSliderValue;
            return;
        }

        // Starting a fill stops any fill still running, so two fills never write to the slider at
        // once.
        if (sliderCoroutine != null)
        {
            StopCoroutine(sliderCoroutine);
        }
        sliderCoroutine = FillSliderOverTime(targetSliderValue);
        StartCoroutine(sliderCoroutine);
    }

    private IEnumerator FillSliderOverTime(float sliderValue)
    {
        if (sliderFillDelay > 0f)
        {
            yield return new WaitForSeconds(sliderFillDelay);
        }

        float timer = 0f;
        while (timer < 1f)
        {
            // The fill always starts from 0, not from the slider's current value; the assignment
            // after the loop lands exactly on the target.
            slider.value = Mathf.Lerp(0, sliderValue, timer);
            timer += Time.deltaTime / sliderFillDuration;
            yield return null;
        }

        slider.value = sliderValue;

        sliderCoroutine = null;
        yield return null;
    }

    private void UpdatePreviousRunIcons()
    {
        PersonalBestsPersistentData pbData = SaveController.I.LoadPBStats();

        // Each world gets an equal share of the panel width; a width of 600 with maxValue 6 gives
        // 100 per world, so a saved progress of 2.5 sits at x 250. OnEnable sets maxValue before
        // this runs.
        float worldWidth = previousRunPanel.rect.width / slider.maxValue;

        if(pbData.easyPreviousRunProgress.Count > 0)
        {
            int index = 0;
            // Old Runs
            for (int i = pbData.easyPreviousRunProgress.Count - 1; i >= 0; i--)
            {
                if (index >= easypreviousRunIcons.Length)
                {
                    break;
                }

                float distanceFromStart = worldWidth * pbData.easyPreviousRunProgress[i];
                easypreviousRunIcons[index].rectTransform.anchoredPosition = new Vector3(distanceFromStart, 0, 0);
                easypreviousRunIcons[index].gameObject.SetActive(true);
                index += 1;
            }
        }

        if (pbData.mediumPreviousRunProgress.Count > 0)
        {
            // The medium list is placed the same way as the easy list, with its own icons.
            int index = 0;
            // Old Runs
            for (int i = pbData.mediumPreviousRunProgress.Count - 1; i >= 0; i--)
            {
                if (index >= mediumpreviousRunIcons.Length)
                {
                    break;
                }

                float distanceFromStart = worldWidth * pbData.mediumPreviousRunProgress[i];
                mediumpreviousRunIcons[index].rectTransform.anchoredPosition = new Vector3(distanceFromStart, 0, 0);
                mediumpreviousRunIcons[index].gameObject.SetActive(true);
                index += 1;
            }
        }

        if (pbData.hardPreviousRunProgress.Count > 0)
        {
            // The hard list is placed the same way, with its own icons.
            int index = 0;
            // Old Runs
            for (int i = pbData.hardPreviousRunProgress.Count - 1; i >= 0; i--)
            {
                if (index >= hardpreviousRunIcons.Length)
                {
                    break;
                }

                float distanceFromStart = worldWidth * pbData.hardPreviousRunProgress[i];
                hardpreviousRunIcons[index].rectTransform.anchoredPosition = new Vector3(distanceFromStart, 0, 0);
                hardpreviousRunIcons[index].gameObject.SetActive(true);
                index += 1;
            }
        }
    }
}
