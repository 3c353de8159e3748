/*
 * One selectable scenario entry. When enabled, it fills in the localized name and description and
 * turns the difficulty icons of completed difficulties fully opaque. It locks the toggle when the
 * unlock reward isn't active and fades the description unless the toggle is selected. The
 * value-changed listener is added in OnEnable and removed in OnDisable, so re-enabling never
 * registers it twice.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioToggle : MonoBehaviour
{
    [SerializeField] private Scenario scenario;

    [SerializeField] private LocalizedText nameText;

    [SerializeField] private LocalizedText fadedNameText;

    [SerializeField] private LocalizedText descriptionText;

    [SerializeField] private GameObject lockIcon;

    [Header("Difficulty Icons")]
    [SerializeField] private Image[] difficultyIcons;

    private Toggle toggle;

    private TMP_Text descriptionTMP;
    
    //private functions
    private void Awake()
    {
        // Without a scenario, the method returns before toggle is fetched, and toggle stays
        // unassigned.
        if (scenario == null)
        {
            Debug.LogError("No scenario in scenario toggle");
            return;
        }

        toggle = GetComponent<Toggle>();
    }

    private void OnEnable()
    {
        toggle.onValueChanged.AddListener(ToggleDescriptionFade);
        UpdateTexts();
        UpdateDifficultyIcons();
        UpdateCanInteract();
        
        ToggleDescriptionFade(toggle.isOn);
    }

    private void UpdateTexts()
    {
        nameText.key = scenario.nameKey;
        nameText.UpdateLocalizedText();

        fadedNameText.key = scenario.nameKey;
        fadedNameText.UpdateLocalizedText();
        
        descriptionText.key = scenario.descriptionKey;
        descriptionText.UpdateLocalizedText();
    }

    private void UpdateDifficultyIcons()
    {
        PlayerScenarioStatsPersistentData data = SaveController.I.LoadPlayerScenarioStats();

        
        
        if (scenario && data != null && data.scenarioNames.Count > 0)
        {
            // The completed colour is the first icon's current tint with alpha forced to 1. A
            // completed icon therefore keeps that tint and becomes fully opaque.
            Color completedColor = difficultyIcons[0].color;
            
            completedColor.a = 1;
            
            for (int i = 0; i < data.scenarioNames.Count; i++)
            {
                // Only the exact saved difficulty is marked here, unlike the game-over panel,
                // which also marks lower ones.
                if (data.scenarioNames[i] == scenario.name)
                {
                    if (data.scenarioDifficulties[i] == DifficultyController.Difficulty.easy)
                    {
                        difficultyIcons[0].color = completedColor;
                    }
                    
                    else if (data.scenarioDifficulties[i] == DifficultyController.Difficulty.normal)
                    {
                        difficultyIcons[1].color = completedColor;
                    }
                    
                    else if (data.scenarioDifficulties[i] == DifficultyController.Difficulty.hard)
                    {
                        difficultyIcons[2].color = completedColor;
                    }
                }
            }
        }
    }

    private void UpdateCanInteract()
    {
        // A scenario with no required reward is never locked. A locked toggle hides its
        // description and shows the lock icon.
        if (scenario.rewardRequiredToUnlock)
        {
            if (!AchievementController.I.CheckIfRewardIsActive(scenario.rewardRequiredToUnlock))
            {
                descriptionText.gameObject.SetActive(false);
                lockIcon.SetActive(true);
                toggle.interactable = false;
            }
        }
    }

    private void ToggleDescriptionFade(bool selected)
    {
        // Looked up on first use and cached, because OnEnable calls this method directly.
        if (descriptionTMP == null)
        {
            descriptionTMP = descriptionText.GetComponent<TMP_Text>();
        }
        
        // The selected entry shows its description at full opacity; the others dim it to 0.2.
        if (selected)
        {
            descriptionTMP.alpha = 1.0f;
        }

        else
        {
            descriptionTMP.alpha = 0.2f;
        }
    }

    private void OnDisable()
    {
        toggle.onValueChanged.RemoveListener(ToggleDescriptionFade);
    }
}
