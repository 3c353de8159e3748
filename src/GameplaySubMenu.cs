/*
 * Drives the gameplay tab of the settings menu. On enable it fills the language dropdown from the
 * LocalizationController.Language enum, selects the entry whose text matches the current
 * language's name, and then, after a short real-time delay, copies the SettingsController
 * singleton's values into the toggles. Each TurnOn/TurnOff method writes one value back to
 * SettingsController, so UI events are the only route from these toggles into the settings. The
 * crew task toggles are locked for a connected client that is not the Photon master client;
 * otherwise they are unlocked and the first one shows the stored value.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Photon.Pun;

public class GameplaySubMenu : MonoBehaviour {

	[Header("Language")]
    public Dropdown languageDropdown;

    [Header("Gameplay Variables")]
	[SerializeField] private Toggle cameraShakeToggle;
	[SerializeField] private Toggle controllerVibrationToggle;
	[SerializeField] private Toggle keyboardAimingToggle;
	[SerializeField] private Toggle parallaxToggle;
	[SerializeField] private Toggle hoverToggle;
	[SerializeField] private Toggle playerNamesToggle;
	[SerializeField] private Toggle crewTasksToggle;
	[SerializeField] private Toggle crewTasksToggle2;
	[SerializeField] private Toggle chatFilterToggle;

    private void OnEnable() {
        // Clearing first keeps repeated enables from appending a second copy of every option.
        languageDropdown.options.Clear();
        int countLangauges = Enum.GetValues(typeof(LocalizationController.Language)).Length;
        for(int i = 0; i < countLangauges; i++) {
            // The cast by index assumes the enum values run 0, 1, 2… with no gaps; with three
            // languages, i = 0..2 maps to the first three values.
            LocalizationController.Language language = (LocalizationController.Language)i;
            Dropdown.OptionData optionData = new Dropdown.OptionData(LocalizationController.I.GetLanguageName(language));
            languageDropdown.options.Add(optionData);
        }

        string languageName = LocalizationController.I.GetLanguageName(LocalizationController.I.currentLanguage);
        // The current language is found by its display name, not by index; if no option text
        // matches, the dropdown keeps its previous value.
        for(int i = 0; i < languageDropdown.options.Count; i++) {
            if(languageDropdown.options[i].text == languageName) {
                languageDropdown.value = i;
                break;
            }
        }

        StartCoroutine(UpdateToggles());
    }

    private IEnumerator UpdateToggles() {

        // Real time is used, so the wait still ends when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(0.3f);
        cameraShakeToggle.isOn = SettingsController.I.cameraShake;
        controllerVibrationToggle.isOn = SettingsController.I.rumbleControllers;
        keyboardAimingToggle.isOn = SettingsController.I.keyboardAiming;
        parallaxToggle.isOn = SettingsController.I.backgroundParallax;
        hoverToggle.isOn = SettingsController.I.shipHover;
        playerNamesToggle.isOn = SettingsController.I.showPlayerNames;
        chatFilterToggle.isOn = SettingsController.I.chatFilterActive;

        // Only the master client, or a player who is not connected, may change crew task
        // flexibility; other clients see the toggles locked, and the first toggle's state is left
        // as it was.
        if(NetworkingController.I.isConnected && !PhotonNetwork.IsMasterClient) {
            crewTasksToggle.interactable = false;
            crewTasksToggle2.interactable = false;
        }
        else {
            crewTasksToggle.interactable = true;
            crewTasksToggle2.interactable = true;
            crewTasksToggle.isOn = SettingsController.I.crewCanDoOtherTasksWhileAssigned;
        }
    }

    public void ChangeLanguage() {
        // The chosen option's text is mapped back to a Language by name, so the option text and
        // GetLanguageName must agree.
        string languageString = languageDropdown.options[languageDropdown.value].text;
        LocalizationController.Language language = LocalizationController.I.GetLanguageFromName(languageString);
        LocalizationController.I.ChangeLanguage(language, true);
    }

	public void TurnOnCameraShake() {
		SettingsController.I.cameraShake = true;
	}

	public void TurnOffCameraShake() {
		SettingsController.I.cameraShake = false;
	}

	public void TurnOnRumble() {
		SettingsController.I.rumbleControllers = true;
	}

	public void TurnOffRumble() {
		SettingsController.I.rumbleControllers = false;
	}

	public void TurnOnKeyboardAiming() {
		SettingsController.I.keyboardAiming = true;
	}

	public void TurnOffKeyboardAiming() {
		SettingsController.I.keyboardAiming = false;
	}

	public void TurnOnParallax() {
		SettingsController.I.backgroundParallax = true;
	}

	public void TurnOffParallax() {
		SettingsController.I.backgroundParallax = false;
	}

	public void TurnOnHover() {
		SettingsController.I.shipHover = true;
	}

	public void TurnOffHover() {
		SettingsController.I.shipHover = false;
	}

	public void TurnOnPlayerNames() {
		// Player names go through TogglePlayerNames rather than a plain field write, unlike the
		// other settings here.
		SettingsController.I.TogglePlayerNames(true, false);
	}

	public void TurnOffPlayerNames() {
		SettingsController.I.TogglePlayerNames(false, false);
	}

	public void TurnOnCrewTaskFlexibility() {
		SettingsController.I.crewCanDoOtherTasksWhileAssigned = true;
	}

	public void TurnOffCrewTaskFlexibility() {
		SettingsController.I.crewCanDoOtherTasksWhileAssigned = false;
	}

	public void TurnOnChatFilter() {
		SettingsController.I.chatFilterActive = true;
	}

	public void TurnOffChatFilter() {
		SettingsController.I.chatFilterActive = false;
	}
}
