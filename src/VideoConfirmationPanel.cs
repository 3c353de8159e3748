/*
 * Counts down after a video change and reverts it unless the change is confirmed. Enabling starts
 * a fresh countdown from timerMax with a tick sound each second, and reaching zero calls
 * ResetVideoSettings. Confirm adopts VideoSubMenu's upcoming mode and resolution as current.
 * Either path reopens the settings panel on the video tab and hides this one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class VideoConfirmationPanel : MonoBehaviour {

	[SerializeField] private VideoSubMenu vsm;
	[SerializeField] private MenuSettingsPanel settingsPanel;

	[Header("Timer")]
	[SerializeField] private Text timerText;
	[SerializeField] private int timerMax = 10;
	[FMODUnity.EventRef] public string timerTickSound = "";

	private IEnumerator timerCo;

	void OnEnable() {

		// Stopping any running countdown first keeps two from running at once.
		if(timerCo != null) { StopCoroutine(timerCo); }
		timerCo = CountdownTimer();
		StartCoroutine(timerCo);
	}

	private IEnumerator CountdownTimer() {
		int timer = timerMax;
		timerText.text = timerMax.ToString();
		WaitForSeconds wait = new WaitForSeconds(1f);
		while(timer > 0) {
			yield return wait;
			timer--;
			timerText.text = timer.ToString();
			AudioController.I.PlayOneShot(timerTickSound, transform, Ship.Type.none);
		}

		// Cleared first so that OnDisable, which runs when ResetVideoSettings hides this object,
		// finds no coroutine to stop.
		timerCo = null;

		ResetVideoSettings();
	}

	public void Confirm() {
		vsm.currentFullscreenChoice = vsm.upcomingFullscreenChoice;
		vsm.currentResolution = vsm.upcomingResolution;
		settingsPanel.gameObject.SetActive(true);
		settingsPanel.ActivateVideoPanel();
		gameObject.SetActive(false);
	}

	public void ResetVideoSettings() {
		Screen.SetResolution((int)vsm.currentResolution.x, (int)vsm.currentResolution.y, vsm.currentFullscreenChoice);
		// The ratio is width over height, so 1920×1080 gives about 1.78.
		SettingsController.I.targetAspectRatio = vsm.currentResolution.x / vsm.currentResolution.y;
		vsm.SetVideoDropdowns(vsm.currentFullscreenChoice, vsm.currentResolution);
		settingsPanel.gameObject.SetActive(true);
		settingsPanel.ActivateVideoPanel();
		gameObject.SetActive(false);
	}

	private void OnDisable() {
		if(timerCo != null) {
			StopCoroutine(timerCo);
			timerCo = null;
		}
	}
}
