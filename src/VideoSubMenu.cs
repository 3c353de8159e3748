using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Applies a mode or resolution change at once and then opens the confirmation panel, which may
/// revert it.
/// </summary>
public class VideoSubMenu : MonoBehaviour {

	[Header("Video Mode Variables")]
	public FullScreenMode currentFullscreenChoice;
	[SerializeField] public FullScreenMode upcomingFullscreenChoice;
	public Toggle[] videoModeToggles;

	[Header("Resolution Variables")]
	public Dropdown resolutionDropdown;
	[SerializeField] public Vector2 currentResolution = Vector2.zero;
	[SerializeField] public Vector2 upcomingResolution;
	[SerializeField] private Vector2[] possibleResolutions; //array containing width and height of resolution choices, in same order that values appear in resolution dropdown

	[Header("Confirmation Change Menu")]
	[SerializeField] private MenuSettingsPanel settingsPanel;
	public VideoConfirmationPanel confirmationPanel;
	private bool videoSettingsChanged;

	void OnEnable() {
		// A zero vector marks the state as uninitialised, so the first enable takes the live
		// screen state.
		if(currentResolution == Vector2.zero) {
			currentResolution = new Vector2(Screen.width, Screen.height);
			currentFullscreenChoice = Screen.fullScreenMode;
		}
		SetVideoDropdowns(currentFullscreenChoice, currentResolution);
	}

	/// <summary>
	/// The toggle order is fixed: 0 fullscreen window, 1 exclusive, 2 windowed, 3 maximized.
	/// UpdateVideoMode relies on the same order.
	/// </summary>
	public void SetVideoDropdowns(FullScreenMode mode, Vector2 resolution) {
		if(mode == FullScreenMode.FullScreenWindow) {
			videoModeToggles[0].isOn = true;
		}
		else if(mode == FullScreenMode.ExclusiveFullScreen) {
			videoModeToggles[1].isOn = true;
		}
		else if(mode == FullScreenMode.Windowed) {
			videoModeToggles[2].isOn = true;
		}
		else if(mode == FullScreenMode.MaximizedWindow) {
			videoModeToggles[3].isOn = true;
		}
		else {
			Debug.LogError("Current fullscreen choice not recognized");
		}

		// An unlisted resolution leaves the dropdown on its previous value.
		for(int i = 0; i < possibleResolutions.Length; i++) {
			if(resolution == possibleResolutions[i]) {
				resolutionDropdown.value = i;
				break;
			}
		}
	}

	public void UpdateVideoMode() {
		if(videoModeToggles[0].isOn) {
			upcomingFullscreenChoice = FullScreenMode.FullScreenWindow;
		}
		else if(videoModeToggles[1].isOn) {
			upcomingFullscreenChoice = FullScreenMode.ExclusiveFullScreen;
		}
		else if(videoModeToggles[2].isOn) {
			upcomingFullscreenChoice = FullScreenMode.Windowed;
		}
		else if(videoModeToggles[3].isOn) {
			upcomingFullscreenChoice = FullScreenMode.MaximizedWindow;
		}
		else {
			Debug.LogError("No video mode toggle enabled");
		}

		// A mode change keeps the current resolution, so mode and resolution are never changed
		// together (and Confirm keeps it too).
		upcomingResolution = currentResolution;
		if(upcomingFullscreenChoice != currentFullscreenChoice) {
			Screen.SetResolution((int)currentResolution.x, (int)currentResolution.y, upcomingFullscreenChoice);
			videoSettingsChanged = true;
		}
		else {
			videoSettingsChanged = false;
		}

		if(videoSettingsChanged) {
			// Do anything that needs to respond to screen resize happen here

			SettingsController.I.targetAspectRatio = upcomingResolution.x / upcomingResolution.y;
			EnableVideoConfirmationMenu();
		}
	}

	public void UpdateResolution() {
		upcomingResolution = possibleResolutions[resolutionDropdown.value];
		// A resolution change keeps the current mode, so Confirm keeps it too.
		upcomingFullscreenChoice = currentFullscreenChoice;

		// Both this and the mode handler can fire again when the dropdowns are set during a
		// revert; the comparison against the current values stops that from looping.
		videoSettingsChanged = false;
		if(upcomingResolution != currentResolution) {
			Screen.SetResolution((int)upcomingResolution.x, (int)upcomingResolution.y, currentFullscreenChoice);
			videoSettingsChanged = true;
		}

		if(videoSettingsChanged) {
			// Do anything that needs to respond to screen resize happen here

			SettingsController.I.targetAspectRatio = upcomingResolution.x / upcomingResolution.y;
			EnableVideoConfirmationMenu();
		}
	}

	public void EnableVideoConfirmationMenu() {
		// The settings panel is hidden, which triggers its OnDisable save.
		confirmationPanel.gameObject.SetActive(true);
		settingsPanel.gameObject.SetActive(false);
	}
}
