/*
 * Controls the tabbed settings panel. Each Activate method hides all four sub-menus and tab
 * markers, then shows one sub-menu and its marker and points the top buttons' down navigation at a
 * control in that sub-menu. Enabling the panel always opens the gameplay tab. Back hides the panel
 * and restores the main menu buttons or, if no main menu is assigned, the pause menu buttons. On
 * disable, Rewired data is saved if assigned, and current settings, volumes and language are
 * written into a freshly loaded settings record, which is then saved.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Rewired.Data;

public class MenuSettingsPanel : MonoBehaviour {

	[Header("Sub Script References")]
	[SerializeField] private Button[] topButtons;
	[SerializeField] private GameplaySubMenu gsm;
	[SerializeField] private VideoSubMenu vsm;
	[SerializeField] private AudioSubMenu asm;
	public ControlSubmenu csm;
    [SerializeField] private MainMenu mainMenu;
    [SerializeField] private pauseMenu pauseMenu;

	[Header("Tab Markers")]
	[Tooltip("The visual indicators showing which tab is on")]
	[SerializeField] private GameObject gsmTab;
	[SerializeField] private GameObject vsmTab;
	[SerializeField] private GameObject asmTab;
	[SerializeField] private GameObject csmTab;

	[Header("Back Button")]
	[Tooltip("Controls panel has its own back button so as not to accidentally trigger when player is reassigning back key")]
	[SerializeField] private GameObject settingsBackButton;

	[Header("Debug")]
	[SerializeField] private UserDataStore rewiredSavedData;
	[SerializeField] private Selectable currentSelectableBelowTopButtons;

	void OnEnable() {
		HideAllSubMenus();
		ActivateGameplayPanel();
	}

	public void HideAllSubMenus() {
		gsm.gameObject.SetActive(false);
		gsmTab.SetActive(false);
		vsm.gameObject.SetActive(false);
		vsmTab.SetActive(false);
		asm.gameObject.SetActive(false);
		asmTab.SetActive(false);
		csm.gameObject.SetActive(false);
		csmTab.SetActive(false);
        // Clearing down-navigation means no top button leads into a hidden sub-menu until an
        // Activate method sets it again.
        SetTopButtonNavigation(null);
		settingsBackButton.SetActive(true);
	}

	public void ActivateGameplayPanel() {
		HideAllSubMenus();
		// Down from any top button now lands on the language dropdown.
		SetTopButtonNavigation(gsm.languageDropdown);
		gsmTab.gameObject.SetActive(true);
		gsm.gameObject.SetActive(true);
	}

	public void ActivateVideoPanel() {
		HideAllSubMenus();
		// videoModeToggles needs at least one element, or this index throws.
		SetTopButtonNavigation(vsm.videoModeToggles[0]);
		vsmTab.gameObject.SetActive(true);
		vsm.gameObject.SetActive(true);
	}

	public void ActivateAudioPanel() {
		HideAllSubMenus();
		SetTopButtonNavigation(asm.musicSlider);
		asmTab.gameObject.SetActive(true);
		asm.gameObject.SetActive(true);
	}

	public void ActivateControlsPanel() {
		HideAllSubMenus();
		SetTopButtonNavigation(csm.resetDefaultsButton);
		// This must come after HideAllSubMenus, which turns the shared back button back on.
		settingsBackButton.SetActive(false);
		csmTab.gameObject.SetActive(true);
		csm.gameObject.SetActive(true);
	}

	private void SetTopButtonNavigation(Selectable toSelectable) {

		for(int i = 0; i < topButtons.Length; i++) {
			// Navigation is a struct, so the copy is edited and then assigned back; changing nav
			// alone would not affect the button.
			Navigation nav = topButtons[i].navigation;
			nav.selectOnDown = toSelectable;
			topButtons[i].navigation = nav;
		}
	}

	public void Back() {
		gameObject.SetActive(false);

        // The main menu takes precedence; the pause menu is restored only when no main menu is
        // assigned.
        if(mainMenu) {
            mainMenu.ToggleMainMenuButtons(true);
        }
        else if(pauseMenu) {
            pauseMenu.TogglePauseMenuButtons(true);
        }
	}

    private void OnDisable() {
        if(rewiredSavedData) {
            rewiredSavedData.Save();
        }

        // Starting from the loaded record keeps any field not assigned below at its saved value.
        SettingsPersistentData savedSettingsPersistentData = SaveController.I.LoadSettings();

        savedSettingsPersistentData.cameraShake = SettingsController.I.cameraShake;
        savedSettingsPersistentData.controllerRumble = SettingsController.I.rumbleControllers;
        savedSettingsPersistentData.keyboardAiming = SettingsController.I.keyboardAiming;
        savedSettingsPersistentData.backgroundParallax = SettingsController.I.backgroundParallax;
        savedSettingsPersistentData.shipHover = SettingsController.I.shipHover;
        savedSettingsPersistentData.playerNameLabels = SettingsController.I.showPlayerNames;
        savedSettingsPersistentData.forceControllerSprites = SettingsController.I.forceSpecificControllerSprites;
        savedSettingsPersistentData.crewCanDoOtherTasks = SettingsController.I.crewCanDoOtherTasksWhileAssigned;
        savedSettingsPersistentData.chatFilterActive = SettingsController.I.chatFilterActive;
        savedSettingsPersistentData.musicVolume = AudioController.I.musicVolume;
        savedSettingsPersistentData.sfxVolume = AudioController.I.sfxVolume;

        savedSettingsPersistentData.language = LocalizationController.I.currentLanguage;
        SaveController.I.SaveSettings(savedSettingsPersistentData);
    }
}
