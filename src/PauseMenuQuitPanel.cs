/*
 * Quit confirmation panel for the pause menu that tells the player whether progress is kept, based
 * on whether autosave data exists. It either unpauses and restarts from the main menu or returns
 * to the pause buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuQuitPanel : MonoBehaviour
{
    [SerializeField]
    pauseMenu pauseMenu;
    [SerializeField]
    GameObject progressLostText;
    [SerializeField]
    GameObject progressSavedText;

    void OnEnable()
	{
        if (SaveController.I.CheckIfHasAutosaveData())
        {
            progressSavedText.SetActive(true);
            progressLostText.SetActive(false);
        }
		else
        {
            progressSavedText.SetActive(false);
            progressLostText.SetActive(true);
        }
    }

    /* Returns to starting menu */
    public void Quit()
    {
        GameController.I.TogglePause(false);
        GameController.I.RestartGameFromMainMenu();
    }

    /* Back to pause menu */
    public void Back()
    {
        gameObject.SetActive(false);
        pauseMenu.TogglePauseMenuButtons(true);
    }
}
