using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;
using AeLa.EasyFeedback;
using DG.Tweening;

/// <summary>
/// Pause menu; buttons stay non-interactable until EnablePauseMenuButtons runs, and each sub-menu
/// disables them while it is open.
/// </summary>
public class pauseMenu : MonoBehaviour
{
	[SerializeField]
	List<GameObject> pauseMenuButtons = new List<GameObject>();

	[Header("Animators")]
	[SerializeField]
	Animator mainPauseAnimator;

	[Header("Mods Panel")]
	[Tooltip("Reference to ship mods sub-menu")]
	public MenuSettingsPanel modsPanel;

	[Header("Settings Panel")]
	[Tooltip("Reference to settings sub-menu")]
	public MenuSettingsPanel settingsPanel;

	[Header("Quit Panel")]
	[Tooltip("Reference to quit sub-menu")]
	public PauseMenuQuitPanel quitPanel;

    [Header("Other")]
    [Tooltip("Reference to the event system that is running the menu")]
    public EventSystem eventSystem;

    MenuSelectedButtonReset buttonReset;
    float exitClosingTimer = 0f;
    FeedbackForm feedbackForm;

    void Start()
    {

    }

    void OnEnable()
	{
		if (!buttonReset)
		{
			buttonReset = GetComponent<MenuSelectedButtonReset> ();
		}

		// Buttons start disabled while the "MenuIn" animation plays.
		TogglePauseMenuButtons (false);
		mainPauseAnimator.SetTrigger("MenuIn");
	}

    void Update()
    {

    }

    /* Resumes the game, restores background etc. Called from pause menu panel */
    public void Resume()
    {
		// Buttons are disabled during the "MenuOut" animation, so they cannot be pressed while it
		// plays.
		TogglePauseMenuButtons (false);
        mainPauseAnimator.SetTrigger("MenuOut");
    }


    public void Feedback()
    {
        // The form is found once and cached; a scene without a FeedbackForm would throw here.
        if (feedbackForm == null)
		{
			feedbackForm = FindObjectOfType<FeedbackForm>(); 
		}

		feedbackForm.Show();
	}

    /* Called from sub-menu button, reenabled sub-menu and its buttons etc. Called from pause menu panel */
	public void Mods()
	{
		TogglePauseMenuButtons (false);
		modsPanel.gameObject.SetActive (true);
	}

	/* Called from sub-menu button, reenabled sub-menu and its buttons etc. Called from pause menu panel */
	public void Settings()
	{
		TogglePauseMenuButtons (false);
		settingsPanel.gameObject.SetActive (true);
	}

	/* Called from sub-menu button, reenabled sub-menu and its buttons etc. Called from pause menu panel */
	public void Quit()
	{
		TogglePauseMenuButtons (false);
		quitPanel.gameObject.SetActive (true);
	}

	/// <summary>
	/// Parameterless wrapper so it can be called from places that cannot pass a bool.
	/// </summary>
	public void EnablePauseMenuButtons()
	{
		TogglePauseMenuButtons (true);
	}

	/// <summary>
	/// Sets the per-frame selection reset together with button interactability, so the gamepad
	/// selection is only forced while the buttons are usable.
	/// </summary>
	public void TogglePauseMenuButtons (bool on)
	{
		buttonReset.shouldResetButton = on;

		foreach (GameObject button in pauseMenuButtons)
		{
			// Null entries in the list are skipped.
			if (button != null)
			{
				button.GetComponent<Button>().interactable = on;
			}
		}
		if (on)
		{
			buttonReset.SetSelectionToButton();
		}
	}

	/// <summary>
	/// Unpauses via the GameController rather than deactivating this object directly.
	/// </summary>
	public void DisablePauseMenuGameObject()
	{
		GameController.I.TogglePause (false);
	}
}
