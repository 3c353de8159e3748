using UnityEngine;

public class ResumeGameMenu : MonoBehaviour
{
	[SerializeField]
	MainMenu mainMenu;

	/* Toggles panel visibility */
	public void TogglePanel(bool on)
	{
		gameObject.SetActive(on);
	}

	/* Hides interior panel, shows ship selection */
	public void Back()
	{
		if (!mainMenu.lobbyPanel.gameObject.activeInHierarchy)
		{
			mainMenu.ToggleMainMenuButtons(true);
		}
		TogglePanel(false);
	}
}
