/*
 * Holds the game's settings in a singleton that survives scene loads, and overwrites inspector
 * defaults with saved settings at start. Other code reads the public fields through I. Each frame
 * it also hides the cursor once the mouse has not been the last active controller for a set time.
 * TogglePlayerNames shows, fades or hides every player's name panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Rewired;

/* Class stores the overall settings for the game and allows updating */
public class SettingsController : MonoBehaviour
{
	public static SettingsController I;

	[Header("Video Settings")]
	[Tooltip("Set target frame rate for the application. Use -1 to set no target")]
	[SerializeField]
	int targetFramerate = 60;

	[Tooltip("Whether custom button sprites should always force a specific controller's button's to appear (or adapt dynamically based on what's plugged in)")]
	public ButtonSpritesController.ControllerName forceSpecificControllerSprites;

	public bool chatFilterActive = true;

	[Header("Gameplay Settings")]
	public DifficultyController.Difficulty difficulty = DifficultyController.Difficulty.normal;

	[Tooltip("Whether the camera should shudder during firing, hits, explosions, etc")]
	public bool cameraShake = true;
	[Tooltip("Whether controllers rumble during firing, hits, explosions, etc")]
	public bool rumbleControllers = true;
	[Tooltip("Whether background should scroll during gameplay")]
	public bool backgroundParallax = true;
	[Tooltip("Whether ships should hover during gameplay")]
	public bool shipHover = true;
	[Tooltip("Whether player names should be permanently displayed during gameplay")]
	public bool showPlayerNames = true;
	[Tooltip("Whether bots do other tasks when they're assigned to an object but can't currently use it")]
	public bool crewCanDoOtherTasksWhileAssigned = true;

	[Tooltip("Whether players can aim guns etc using keyboard buttons rather than mouse")]
	public bool keyboardAiming;

	[HideInInspector]
	public float targetAspectRatio = 1f;
	float previousAspectRatio = 1f;

	[Header("Admin Settings")]
	[Tooltip("Whether the mouse cursor should be disabled if mouse isn't being used")]
	public bool hideMouseWhenIdle = true;
	[Tooltip("How long should the mouse be idle before the cursor is disabled")]
	[SerializeField]
	float mouseIdleDuration = 5f;

	[Header("Debug")]
	[ReadOnly]
	public bool betaWelcomeMessageViewed;

	[Tooltip("Whether the controller should try to load any saved settings on Start")]
	[SerializeField]
	bool loadSettingsOnStart = true;

	[ReadOnly]
	[SerializeField]
	float timeSinceMouseActive;

	void Awake()
	{
		// A second instance destroys its whole GameObject, so the first one loaded stays in I.
		if (I != this && I != null)
		{
			Destroy(gameObject);
			return;
		}

		I = this;
		DontDestroyOnLoad(gameObject);
	}

	void Start()
	{
		// Zero or the documented -1 leave Application.targetFrameRate untouched.
		if (targetFramerate > 0)
		{
			Application.targetFrameRate = targetFramerate;
		}

		if (loadSettingsOnStart)
		{
			// Saved values replace the inspector defaults here; fields not copied keep their
			// inspector values.
			SettingsPersistentData savedSettings = SaveController.I.LoadSettings();
			cameraShake = savedSettings.cameraShake;
			rumbleControllers = savedSettings.controllerRumble;
			keyboardAiming = savedSettings.keyboardAiming;
			backgroundParallax = savedSettings.backgroundParallax;
			shipHover = savedSettings.shipHover;
			showPlayerNames = savedSettings.playerNameLabels;
			crewCanDoOtherTasksWhileAssigned = savedSettings.crewCanDoOtherTasks;
			chatFilterActive = savedSettings.chatFilterActive;
			forceSpecificControllerSprites = savedSettings.forceControllerSprites;
		}

		// Aspect ratio is width over height, e.g. 1920 by 1080 gives about 1.78.
		targetAspectRatio = (float)Screen.width / (float)Screen.height;
		previousAspectRatio = targetAspectRatio;
	}

	IEnumerator aspectCo;

	void LateUpdate()
	{
		if (hideMouseWhenIdle)
		{
			// The timer is clamped to mouseIdleDuration so it cannot grow without bound while
			// idle.
			timeSinceMouseActive = Mathf.Clamp(timeSinceMouseActive + Time.deltaTime, 0, mouseIdleDuration);
			// The mouse stays the last active controller until another device is used, so the
			// countdown only runs after keyboard or gamepad input. With 5 s, the cursor hides five
			// seconds after that switch.
			if (ReInput.controllers.GetLastActiveController().type == ControllerType.Mouse)
			{
				timeSinceMouseActive = 0;
				Cursor.visible = true;
			}
			if (timeSinceMouseActive >= mouseIdleDuration && Cursor.visible == true)
			{
				Cursor.visible = false;
			}
		}
	}

	public void TogglePlayerNames(bool on, bool justHideTemporarily = false)
	{
		// Returns early when already in the requested state, so asking for the current value, even
		// as a temporary hide, does nothing.
		if (showPlayerNames == on)
		{
			return;
		}

		// Get player name panels
		List<PlayerNamePanel> allPlayerNamePanels = new List<PlayerNamePanel>();
		List<int> panelPlayerIndices = new List<int>();
		if (GameController.I != null && GameController.I.variables != null)
		{
			for (int i = 0; i < GameController.I.variables.players.Length; i++)
			{
				if (GameController.I.variables.players[i] != null)
				{
					// The true argument includes inactive panels, which the hide branch below
					// deactivates.
					allPlayerNamePanels.Add(GameController.I.variables.players[i].GetComponentInChildren<PlayerNamePanel>(true));
					panelPlayerIndices.Add(i);
				}
			}
		}

		if (allPlayerNamePanels.Count > 0)
		{
			for (int i = 0; i < allPlayerNamePanels.Count; i++)
			{
				// Temporary hiding only changes CanvasGroup alpha, 0.6 when on and 0 when off,
				// leaving the panel objects active.
				if (justHideTemporarily)
				{
					CanvasGroup panel = allPlayerNamePanels[i].GetComponent<CanvasGroup>();

					if (on)
					{
						panel.alpha = 0.6f;
					}
					else
					{
						panel.alpha = 0;
					}
				}
				else
				{
					if (on)
					{
						// Null slots are skipped when the list is built, so the stored index maps
						// each panel back to its own player.
						allPlayerNamePanels[i].EnablePlayerName(GameController.I.variables.players[panelPlayerIndices[i]].playerName);
					}
					else
					{
						allPlayerNamePanels[i].gameObject.SetActive(false);
					}
				}
			}
		}

		// The stored state updates in both modes, so a temporary hide also changes
		// showPlayerNames.
		showPlayerNames = on;
	}
}
