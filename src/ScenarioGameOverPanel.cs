/*
 * Shows, when enabled, a marker for each scenario and difficulty on the game-over screen. It first
 * marks easy, normal and hard as not completed for every scenario in the controller's list that is
 * unlocked. It then loads the saved completion stats and marks completed pairs. The completed pass
 * runs second so that it overwrites the not-completed sprites. Completing a difficulty also marks
 * every lower difficulty in the same row.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScenarioGameOverPanel : MonoBehaviour
{
    [Header("Sprites")]
    [SerializeField] private Sprite completedSprite;
    [SerializeField] private Sprite notCompletedSprite;
    [SerializeField] private Color completedColor = Color.green;
    [SerializeField] private Color notNotCompletedColor = Color.red;

    [Header("UI")]
    [SerializeField] private Image[] defaultScenarioImages;
    
    [SerializeField] private Image[] scenario1Images;
    
    [SerializeField] private Image[] scenario2Images;
    
    [SerializeField] private Image[] scenario3Images;
    
    [SerializeField] private Image[] scenario4Images;

    private void OnEnable()
    {
        UpdateScenariosUnlocked();
        UpdateScenariosCompleted();
    }

    private void UpdateScenariosUnlocked()
    {
        for (int i = 0; i < ScenarioController.I.scenarios.Count; i++)
        {
            bool unlocked = false;

            // A scenario with no reward requirement counts as unlocked; otherwise the reward must
            // be active.
            if (!ScenarioController.I.scenarios[i].rewardRequiredToUnlock || 
                AchievementController.I.CheckIfRewardIsActive(ScenarioController.I.scenarios[i].rewardRequiredToUnlock))
            {
                unlocked = true;
            }
            
            if (unlocked)
            {
                //unlocked versions
                ToggleScenarioSprite(ScenarioController.I.scenarios[i].name, DifficultyController.Difficulty.easy, false);
                ToggleScenarioSprite(ScenarioController.I.scenarios[i].name, DifficultyController.Difficulty.normal, false);
                ToggleScenarioSprite(ScenarioController.I.scenarios[i].name, DifficultyController.Difficulty.hard, false);

            }
        }
    }
    
    private void UpdateScenariosCompleted()
    {
        PlayerScenarioStatsPersistentData data = SaveController.I.LoadPlayerScenarioStats();

        if (data != null && data.scenarioNames.Count > 0)
        {
            for (int i = 0; i < data.scenarioNames.Count; i++)
            {
                ToggleScenarioSprite(data.scenarioNames[i], data.scenarioDifficulties[i], true);
            }
        }
    }

    private void ToggleScenarioSprite(string scenarioName, DifficultyController.Difficulty difficulty, bool completed)
    {
        if (scenarioName == "")
        {
            return;
        }

        Image[] images = defaultScenarioImages;

        // Indexes scenarios[0] to scenarios[3] directly, so the controller's list needs at least
        // four entries or this throws.
        if (scenarioName == ScenarioController.I.scenarios[0].name)
        {
            images = scenario1Images;
        }
        
        else if (scenarioName == ScenarioController.I.scenarios[1].name)
        {
            images = scenario2Images;
        }
        
        if (scenarioName == ScenarioController.I.scenarios[2].name)
        {
            images = scenario3Images;
        }
        
        if (scenarioName == ScenarioController.I.scenarios[3].name)
        {
            images = scenario4Images;
        }

        // Easy, or any value other than normal and hard, maps to index 0.
        int difficultyIndex = 0;

        if (difficulty == DifficultyController.Difficulty.normal)
        {
            difficultyIndex = 1;
        }
        
        else if (difficulty == DifficultyController.Difficulty.hard)
        {
            difficultyIndex = 2;
        }

        if (completed)
        {
            //complete lower difficulties as well
            for (int i = 0; i < images.Length; i++)
            {
                // For example, hard gives difficultyIndex 2, so images 0, 1 and 2 all turn
                // completed. Normal gives 1 and leaves the hard image as it was.
                if (i <= difficultyIndex)
                {
                    images[i].sprite = completedSprite;

                    images[i].color = completedColor;
                }
            }
        }

        else
        {
            images[difficultyIndex].sprite = notCompletedSprite;

            images[difficultyIndex].color = notNotCompletedColor;
        }
    }
}
