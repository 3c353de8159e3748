/*
 * Shows a warning panel that hides the main menu buttons while it is open. Closing it either quits
 * the application or hides the panel and restores the buttons, depending on quitGameOnClose.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuAlphaWarning : MonoBehaviour {

    [SerializeField] private bool quitGameOnClose = true;
    [SerializeField] private MainMenu mainMenu;

    private void OnEnable() {
        if(mainMenu) {
            mainMenu.ToggleMainMenuButtons(false);
        }

        GetComponent<MenuSelectedButtonReset>().SetSelectionToButton();
    }

    public void DisableWarning() {
        if(quitGameOnClose) {
            Application.Quit();
            return;
        }

        gameObject.SetActive(false);
        mainMenu.ToggleMainMenuButtons(true);
    }

    public void Discord() {
        Application.OpenURL("https://discord.gg/example");
    }
}
