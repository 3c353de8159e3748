using UnityEngine;
using FMODUnity;

public class pauseExitMenu : MonoBehaviour
{
    [SerializeField]
    MainMenu mainMenu;

    /// <summary>
    /// The "back" button on any player's controller closes this panel.
    /// </summary>
    void Update()
	{
        foreach (Rewired.Player player in Rewired.ReInput.players.AllPlayers)
        {
            if (player.GetButtonDown("back"))
            {
                Back();
            }
        }
    }

    /* Toggles off lose panel, descion not to exit */
    public void Back()
    {
        gameObject.SetActive(false);
        mainMenu.ToggleMainMenuButtons(true);
    }

    /* Restarts game from main menu after loss */
    public void Exit()
    {
        // Unpauses the SFX bus before restarting, so sound effects are not left paused.
        RuntimeManager.GetBus("Bus:/SFX").setPaused(false);
        GameController.I.RestartGameFromMainMenu();
    }
}
