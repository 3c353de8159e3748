/*
 * On enable, shows the end-of-demo sub-panel that matches the current demo mode and whether the
 * game was completed. The play-challenge button becomes interactable once the prologue achievement
 * is complete. After a completed challenge, the panel also shows the run time and may raise the
 * unlocked demo nightmare level.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DemoGameOverPanel : MonoBehaviour
{
	[Header("Sub Panels")]
	[SerializeField] private GameObject prologueNotCompletePanel = default;
	[SerializeField] private GameObject prologueCompletePanel = default;

	[SerializeField] private GameObject challengeNotCompletePanel = default;
	[SerializeField] private GameObject challengeCompletePanel = default;

	[SerializeField] private TMP_Text challengeCompleteDurationText = default;
	[SerializeField] private Button playChallengeButton = default;

	[SerializeField] private GameObject nightmarePanel = default;
	[SerializeField] private TMP_Text nightmareText = default;

    [SerializeField] private string runDurationKey = "run_duration";

    private void OnEnable()
	{
		if (DemoController.I.demoModeEnabled == false)
		{
			Debug.LogError("Demo mode panel showing despite not being in demo mode");
		}

        if (AchievementController.I.CheckIfAchievementComplete(AchievementController.I.list.demoPrologueComplete))
        {
            playChallengeButton.interactable = true;
        }

        // disable the panels so we can turn on only the ones we need
        prologueNotCompletePanel.SetActive(false);
		prologueCompletePanel.SetActive(false);

        challengeNotCompletePanel.SetActive(false);
        challengeCompletePanel.SetActive(false);

		if (DemoController.I.gameMode == DemoController.Mode.prologue)
		{
            if (GameController.I.gameComplete)
            {
                prologueCompletePanel.SetActive(true);
            }
            else
            {
                prologueNotCompletePanel.SetActive(true);
            }
		}
		else if(DemoController.I.gameMode == DemoController.Mode.challenge)
		{
			if(GameController.I.gameComplete)
            {
				// calculate the game duration and update the text:
                float duration = GameController.I.missionC.totalRunDuration;
                // Duration is in seconds. For example, 125.4 gives minutes = 2 and seconds =
                // round(5.4) = 5, shown as "02:05".
                int minutes = Mathf.RoundToInt(Mathf.Floor(duration / 60f));
                string minuteString = minutes.ToString("00");

                int seconds = Mathf.RoundToInt(duration % 60f);
                string secondString = seconds.ToString("00");
                challengeCompleteDurationText.text = LocalizationController.I.GetLocalizedValue(runDurationKey) + ": " + minuteString + ":" + secondString;

                challengeCompletePanel.SetActive(true);

                // increase nightmare level unlock if the player has already passed this
                // run/defeated that level of Nightmare and it hasn't been incremented:
                if (GameController.I.difficultyC.currentNightmareLevel >= AchievementController.I.playerLevel.demoNightmareLevel)
                {
                    AchievementController.I.playerLevel.IncreaseDemoNightmareLevel(GameController.I.difficultyC.currentNightmareLevel + 1);
                    nightmarePanel.SetActive(true);
                    nightmareText.text = AchievementController.I.playerLevel.demoNightmareLevel.ToString();
                }
            }
			else
            {
                challengeNotCompletePanel.SetActive(true);
            }
		}
		else
		{
			Debug.LogError("Demo game mode not recognized");
		}
	}

    public void Wishlist()
    {
        // Opens the store page in the system's default browser.
        Application.OpenURL("https://store.steampowered.com/app/1269300/This_Means_Warp/?utm_source=demo");
    }
}
