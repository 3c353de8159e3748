/*
 * Runs the main menu. On start it restores normal time, drops any Photon connection, clears the
 * local player's custom properties, switches to menu music, loads the autosave so Resume is
 * enabled only when one exists, and shows the one-time beta panel or the demo extras. Each button
 * handler calls ToggleMainMenuButtons(false) and then opens a panel or starts a connection.
 * Calling ToggleMainMenuButtons(true) re-enables the buttons and restores focus to the button
 * Update last recorded. isResumingPreviousGame is set by Resume and cleared by each Play handler;
 * Lobby reads it to choose between showing the lobby and recreating the saved online game.
 */
using Photon.Pun;
using Rewired.Integration.UnityUI;
using Rewired.UI.ControlMapper;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [Tooltip("The button that will be selected by default when the pause menu is enabled")]
    [SerializeField] private GameObject defaultSelectedButton;

    [SerializeField] private Button resumeButton;
    /// <summary>
    /// Every entry needs a Button component, because ToggleMainMenuButtons reads it. Update also
    /// uses this list to decide which selections are worth remembering.
    /// </summary>
    [SerializeField] private List<GameObject> mainMenuButtons = new List<GameObject>();
    [SerializeField] private Text playText; //Used to change color when buttons are grayed out
    [Tooltip("Color the playtext title will be set to when buttons are disabled")]
    [SerializeField] private Color disabledColor = Color.grey;

    [Header("Lobby Panel")]
    public ConnectingPanel connectingPanel;
    public LobbyPanel lobbyPanel;
    public LobbyPanel demoLobbyPanel;

    [Header("Create Game Panel")]
    [Tooltip("Reference to create sub-menu")]
    [SerializeField] CreateGamePanel createLocalPanel;
    [SerializeField] CreateGamePanel demoCreatePanel;

    [Header("Rewards Panel")]
    [Tooltip("Reference to rewards sub-menu")]
    [SerializeField] RewardPanel rewardsPanel;

    [Header("Settings Panel")]
    [Tooltip("Reference to settings sub-menu")]
    public MenuSettingsPanel settingsPanel;

    [Header("Other")]
    [Tooltip("Reference to the event system that is running the menu")]
    public EventSystem eventSystem;
    [SerializeField] GameObject betaPanelToEnableOnStart;
    [SerializeField] GameObject demoTitleToEnableOnStart;
    [SerializeField] GameObject demoWishlistButtonToEnableOnStart;
    /// <summary>
    /// Set true only by Resume and reset by each Play handler. When it is true, Lobby creates the
    /// saved online game instead of opening the lobby list.
    /// </summary>
    public bool isResumingPreviousGame = false;

    [Header("Debug")]
    [SerializeField] public GameObject lastSelectedButton;
    MenuSelectedButtonReset buttonReset;
    AeLa.EasyFeedback.FeedbackForm feedbackForm;

    private void Start()
    {
        // Anything below 1, including 0 from a pause, is forced back to normal speed and logged as
        // an error, so the menu's scaled-time code keeps running.
        if (Time.timeScale < 1f)
        {
            Debug.LogError("Time scale not reset before main menu");
            Time.timeScale = 1f;
        }

        if (PhotonNetwork.IsConnected)
            PhotonNetwork.Disconnect(); //If we're coming back from a game for some reason

        PhotonNetwork.LocalPlayer.CustomProperties.Clear(); //Used for their crew type

        AudioController.I.SwitchMusicTrack(AudioController.MusicName.mainMenu);
        // The autosave is loaded before CheckIfHasAutosaveData runs just below, and that check
        // decides whether Resume can be clicked.
        SaveController.I.autosaveController.LoadFileToMemory();

        if (SaveController.I.CheckIfHasAutosaveData())
        {
            resumeButton.interactable = true;
        }
        else
        {
            resumeButton.interactable = false;
        }

        // Cleared here so a game started from this menu is not treated as a load. Resume is the
        // only handler that sets it back to true.
        SaveController.I.autosaveController.currentlyLoadingFromSave = false;

        // The viewed flag is set as soon as the panel opens, so it shows at most once. It never
        // shows in demo mode.
        if (betaPanelToEnableOnStart != null && !SettingsController.I.betaWelcomeMessageViewed && !DemoController.I.demoModeEnabled)
        {
            betaPanelToEnableOnStart.SetActive(true);
            SettingsController.I.betaWelcomeMessageViewed = true;
        }

        if (DemoController.I.demoModeEnabled)
        {
            if (demoTitleToEnableOnStart) demoTitleToEnableOnStart.SetActive(true);
            if (demoWishlistButtonToEnableOnStart) demoWishlistButtonToEnableOnStart.SetActive(true);
        }
    }

    private void Update()
    {
        // buttonReset is assigned only inside ToggleMainMenuButtons, so nothing is recorded until
        // that runs once. Only main menu buttons are recorded, so moving focus inside a submenu
        // leaves the remembered button unchanged.
        if (buttonReset != false && mainMenuButtons.Contains(this.eventSystem.currentSelectedGameObject))
        {
            lastSelectedButton = this.eventSystem.currentSelectedGameObject;
            buttonReset.specificButtonToResetTo = lastSelectedButton;
        }
    }

    //Called when the player clicks the Play button in the main menu
    public void PlayOnline()
    {
        isResumingPreviousGame = false;
        ToggleMainMenuButtons(false);
        connectingPanel.gameObject.SetActive(true);
        //We now try and connect to the master server
        NetworkingController.I.ConnectToPhoton();
    }

    //Called when the player attempts to play a game locally
    public void PlayLocal()
    {
        isResumingPreviousGame = false;
        ToggleMainMenuButtons(false);
        NetworkingController.I.ToggleOfflineMode(true);
        if (DemoController.I.demoModeEnabled) demoCreatePanel.TogglePanel(true, 4);
        else createLocalPanel.TogglePanel(true, 4);
    }

    public void PlaySingle()
    {
        isResumingPreviousGame = false;
        ToggleMainMenuButtons(false);
        NetworkingController.I.ToggleOfflineMode(true);
        if (DemoController.I.demoModeEnabled) demoCreatePanel.TogglePanel(true, 1);
        else createLocalPanel.TogglePanel(true, 1);
    }

    public void Resume()
    {
        // Resume is normally disabled when there is no autosave. This check also covers a call
        // that arrives through another route.
        if (!SaveController.I.CheckIfHasAutosaveData())
        {
            Debug.LogError("Trying to resume game but no autosave data detected");
            return;
        }

        ToggleMainMenuButtons(false);
        isResumingPreviousGame = true;
        SaveController.I.autosaveController.currentlyLoadingFromSave = true;

        //Sets the scenario to the last autosave one
        Scenario currentScenario = SaveController.I.autosaveController.currentData.scenario;
        ScenarioController.I.SetScenario(currentScenario);

        // Online saves connect to Photon and later reach Lobby, where isResumingPreviousGame
        // recreates the game. Offline saves create it right away through the local create panel,
        // even in demo mode.
        if (SaveController.I.autosaveController.currentData.isOnlineGame)
        {
            connectingPanel.gameObject.SetActive(true);
            NetworkingController.I.ConnectToPhoton();
        }
        else
        {
            NetworkingController.I.ToggleOfflineMode(true);
            createLocalPanel.CreateGame();
        }
    }

    public void Rewards()
    {
        ToggleMainMenuButtons(false);
        // Reward cards are built only the first time the panel opens. Later opens reuse them.
        if (!rewardsPanel.isPopulated)
            rewardsPanel.PopulateRewardCards();
        rewardsPanel.gameObject.SetActive(true);
    }

    public void SubmitFeedback()
    {
        if (feedbackForm == null)
            feedbackForm = GameObject.FindObjectOfType<AeLa.EasyFeedback.FeedbackForm>();
        feedbackForm.Show();
    }

    public void FindACrew()
    {
        Application.OpenURL("https://discord.gg/QUVnPJx");
    }

    public void Lobby()
    {
        ToggleMainMenuButtons(false);
        if (DemoController.I.demoModeEnabled) demoLobbyPanel.gameObject.SetActive(true);
        else if (isResumingPreviousGame)
            lobbyPanel.createOnlineGamePanel.CreateGame();
        else
            lobbyPanel.gameObject.SetActive(true);
    }

    public void Settings()
    {
        ToggleMainMenuButtons(false);
        settingsPanel.gameObject.SetActive(true);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void Wishlist()
    {
        Application.OpenURL("https://store.steampowered.com/app/1269300/This_Means_Warp/?utm_source=demo");
    }

    public void ToggleMainMenuButtons(bool on)
    {
        // The component is looked up lazily and must sit on this same object.
        if (!buttonReset)
        {
            buttonReset = this.GetComponent<MenuSelectedButtonReset>();
        }

        //Turns off the other buttons on the main menu to prevent UI from becoming a problem. Any active submenus
        //need to toggle them back on.
        buttonReset.shouldResetButton = on;

        foreach (GameObject button in mainMenuButtons)
        {
            button.GetComponent<Button>().interactable = on;
        }

        if (on == true)
        {
            // The loop above makes every listed button interactable, so Resume is switched back
            // off here when no autosave exists.
            if (!SaveController.I.CheckIfHasAutosaveData()) //Bandaid fix to keep resume game interactable, even if it's disabled on first try menu
            {
                resumeButton.interactable = false;
            }

            // The comparison uses Unity's object-to-bool conversion. An unassigned or destroyed
            // button therefore falls back to defaultSelectedButton.
            if (lastSelectedButton != false)
            {
                StartCoroutine(SetSelectedButton(lastSelectedButton));
            }
            else
            {
                StartCoroutine(SetSelectedButton(defaultSelectedButton));
            }
            if (playText != null)
            {
                playText.color = Color.white;
            }
        }
        else
        {
            if (playText != null)
            {
                playText.color = disabledColor;
            }

        }
    }

    /// <summary>
    /// Selection waits one frame, until after ToggleMainMenuButtons has returned. Clearing the
    /// selection first makes the event system treat Select as a new change, even when the same
    /// button was already selected.
    /// </summary>
    private IEnumerator SetSelectedButton(GameObject button)
    {
        yield return null;

        eventSystem.SetSelectedGameObject(null);
        button.GetComponent<Button>().Select();
        yield return null;
    }


}
