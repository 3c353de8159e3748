/*
 * Shows one achievement's reward icon, reward name, requirement text and progress bar.
 * PopulateAchievement must run before the object is enabled, because OnEnable reads the stored
 * achievement. Populating sets the bar to its start-of-run fraction. OnEnable then animates it up
 * to the current fraction, and a full bar triggers the highlight flashes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AchievementPanel : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private LocalizedText header;
    [SerializeField]
    private LocalizedText description;

    [Header("Progress Bar")]
    [SerializeField]
    private Slider progressBar;
    [Tooltip("How long it takes for the slider to fill")]
    [SerializeField]
    private float sliderFillDuration = 1f;

    [Header("Completion Highlight")]
    [SerializeField]
    private CanvasGroup completionHighlight;
    [Tooltip("How long each flash of the highlight lasts")]
    [SerializeField]
    private float highlightFlashDuration = 0.3f;
    [Tooltip("How many times the highlight flashes before staying on")]
    [SerializeField]
    private int highlightFlashLoops = 2;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private Achievement currentAchievement;

    private void OnEnable()
    {
        if (currentAchievement != null)
        {
            // The cast forces float division: current 3 of required 4 gives 0.75.
            float targetValue = currentAchievement.currentValue / (float)currentAchievement.valueRequiredForCompletion;

            StartCoroutine(ScrollSlider(targetValue));
        }
        else
        {
            Debug.LogError("Enabled achievement panel without assigning achievement");
            // Without an achievement to show, the panel turns itself off instead of animating.
            gameObject.SetActive(false);
        }
    }

    public void PopulateAchievement(Achievement newAchievement)
    {
        if (newAchievement != null)
        {
            if (newAchievement.reward != null)
            {
                // If there is a reward, populate icon and header name
                icon.sprite = newAchievement.reward.GetSprite();
                // Icon and header stay unchanged when the achievement has no reward.
                header.key = newAchievement.reward.GetDescriptionKey();
            }
            description.key = newAchievement.requirementTextKey;

            // If it has been completed, only give a bit of the progress bar that has been completed
            progressBar.value = newAchievement.valueAtStartOfRun / (float)newAchievement.valueRequiredForCompletion;
        }
        else
        {
            Debug.LogError("Trying to populate achievement panel with no achievement");
        }

        currentAchievement = newAchievement;
    }

    private IEnumerator ScrollSlider(float targetValue)
    {
        while (progressBar.value < targetValue)
        {
            // Fills one whole bar per sliderFillDuration seconds, and the clamp stops it at the
            // target. With a duration of 1, going from 0.25 to 0.75 takes half a second. A target
            // at or below the current value skips the loop.
            progressBar.value = Mathf.Clamp(progressBar.value + (Time.deltaTime / sliderFillDuration), 0f, targetValue);
            yield return null;
        }

        // Check for completion
        if (targetValue >= 1)
        {
            StartCoroutine(FlashHighlight());
        }

        yield return null;
    }

    private IEnumerator FlashHighlight()
    {
        // Start highlight flash - Fades the image in and out
        if (highlightFlashLoops > 0)
        {
            WaitForSeconds wait = new WaitForSeconds(highlightFlashDuration);
            // With 2 loops of 0.3 seconds, the highlight blinks on and off twice over 1.2 seconds,
            // then stays on. Zero loops just turns it on.
            for (int i = 0; i < highlightFlashLoops; ++i)
            {
                completionHighlight.alpha = 1;
                yield return wait;
                completionHighlight.alpha = 0;
                yield return wait;
            }
        }
        completionHighlight.alpha = 1;

        yield return null;
    }
}
