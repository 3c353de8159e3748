/*
 * Runs the character-select screen. Each frame it reads every Rewired player's input, finds the
 * selection panel that player holds, and moves that panel between the unassigned, choosing and
 * confirmed states. Offline, players join free panels, and the join prompts follow controllers as
 * they connect and disconnect. Online, a panel is found by the local nickname, and panel contents
 * come from the host. On a resumed run, panels are prefilled from the autosave and players claim
 * them with dedicated buttons or a click. The host starts the game with an RPC that runs a
 * three-second countdown on every client, and another RPC can cancel it.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using Photon.Realtime;
using Rewired;
using FMODUnity;

public class CharacterSelectRoom : MonoBehaviourPun
{
    [Header("Pedestal Positioning")]
    [SerializeField] private float[] onePlayerPedestalXPositions = { -6.03f, 0.61f, 7.2f, 13.82f };
    [SerializeField] private float[] twoPlayerPedestalXPositions = { -6.03f, 0.61f, 7.2f, 13.82f};
    [SerializeField] private float[] threePlayerPedestalXPositions = { -6.03f, 0.61f, 7.2f, 13.82f };
    [SerializeField] private float[] fourPlayerPedestalXPositions = { -6.03f, 0.61f, 7.2f, 13.82f };

    /// <summary>
    /// Holds the running countdown so StartGameSynced can restart it and CancelCountdownSynced can
    /// stop it. It is null when no countdown is running.
    /// </summary>
    [HideInInspector] public IEnumerator gameStartCountdown;
    [HideInInspector] public CharacterSelectNetworking networking;

    /// <summary>
    /// Array order also decides which panels are active and which pedestal x-position each one
    /// gets. Index 0 is always on, and index i is on only when the room allows more than i players.
    /// On a resumed run, indices 0 to 3 are the panels claimed by Dialogue1, Dialogue2, Dialogue3
    /// and Skip.
    /// </summary>
    public CharacterSelectionPanel[] characterSelectionPanels; // Indexed based on position top to bottom
    public CharacterSelectTopPanel topPanel;

    [Header("Game Start Canvas")]
    public CharacterSelectMainMenuConfirmation mainMenuConfirmation;
    public CharacterSelectStartGamePanel gameStartPanel;

    [Header("Camera")]
    public Camera foregroundCamera;


    /// <summary>
    /// charactersLocked is set when the countdown reaches its end. While it is true, Cancel no
    /// longer returns a confirmed panel to choosing.
    /// </summary>
    [Header("Debug")]
    [Tooltip("Whether all character selections are locked and players can no longer change their selection")]
    [ReadOnly] public bool charactersLocked;

    /// <summary>
    /// Captured in OnEnable only if not already set. Update reads it to detect a focused input
    /// field or dropdown.
    /// </summary>
    EventSystem eventSystem;
    /// <summary>
    /// Found by a scene search on the first InvitePlayer call and reused after that.
    /// </summary>
    SteamController steamController;

    void Awake()
    {
        networking = GetComponent<CharacterSelectNetworking>();
    }

    void OnEnable()
    {
        if (!eventSystem)
        {
            eventSystem = EventSystem.current;
        }
    }

    void Start()
    {
        AudioController.I.SwitchMusicTrack(AudioController.MusicName.characterSelect);

        // Subscribed here and removed in OnDisable. Both handlers act only for a host in Photon
        // offline mode.
        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

        // If the game is online, panel info is controlled by the host's game through syncing - no need for running in local update
        if (!NetworkingController.I.isConnected)
        {
            UpdateJoinPanelControllerPrompts();
        }

        // Deactivate unneccessary character panels
        for (int i=0; i< characterSelectionPanels.Length; i++)
        {
            // Example: with currentRoomMaxPlayers of 2, panels 0 and 1 stay active and panels 2
            // and 3 are hidden. Panel 0 stays on even when the max is 0 or 1.
            if (i == 0 || NetworkingController.I.currentRoomMaxPlayers > i)
            {
                characterSelectionPanels[i].gameObject.SetActive(true);
            }
            else
            {
                characterSelectionPanels[i].gameObject.SetActive(false);
            }
        }

        // Must come after the activation loop, because the layout is chosen by counting active
        // panels.
        UpdatePedestalPositions();

        // Load default data if player is continuing a run
        if (!NetworkingController.I.isConnected && SaveController.I.autosaveController.currentlyLoadingFromSave)
        {
            PopulatePanelsFromAutosave();
        }
    }

    void Update()
    {
        // Check if input field is active 
        if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
        {
            InputField inputField = eventSystem.currentSelectedGameObject.GetComponent<InputField>();
            Dropdown dropdown = eventSystem.currentSelectedGameObject.GetComponent<Dropdown>();
            if (inputField != null || dropdown != null)
            {
                // Returning early stops keys used in a focused text field or dropdown from also
                // driving the panels, for example Cancel backing out of a panel.
                return;
            }
        }

        // No panel changes while the main-menu confirmation window is open.
        if (ReInput.players.playerCount > 0 && !mainMenuConfirmation.gameObject.activeInHierarchy)
        {
            for (int rewiredID = 0; rewiredID < ReInput.players.playerCount; rewiredID++)
            {
                // While a run is being resumed, every player is handled by the claim-a-panel logic
                // instead of normal selection.
                if (SaveController.I.autosaveController.currentlyLoadingFromSave)
                {
                    ProcessButtonInputsForLoadedGame(ReInput.players.GetPlayer(rewiredID));
                }
                else
                {
                    ProcessButtonInputs(ReInput.players.GetPlayer(rewiredID));
                }
            }
        }
    }

    /// <summary>
    /// Handles one Rewired player per call. At most one of Interact, Cancel or movement is acted on
    /// per frame, and Interact is checked first. Interact confirms an unlocked character, lets the
    /// host start once every filled panel is confirmed, or, offline, joins the first free panel
    /// with bob as the default character. Cancel steps back one state or opens the main-menu
    /// confirmation.
    /// </summary>
    void ProcessButtonInputs(Rewired.Player rewiredPlayer)
    {
        // Check if player is already assigned to a panel
        CharacterSelectionPanel panelOfPlayer = GetPanelAssignedToPlayer(rewiredPlayer);

        // Handle button inputs
        if (rewiredPlayer.GetButtonDown("Interact"))
        {
            // Check if mouse is over any button in the UI.
            if (CheckIfMouseOverButton(rewiredPlayer))
            {
                // When the player is using the mouse and the pointer is over any UI element, the
                // click is not treated as a panel action. This stops a button click from also
                // confirming or joining.
                return;
            }

            if (panelOfPlayer)
            {
                // A locked character cannot be confirmed, so Interact on it falls through to the
                // host-start check, which needs a confirmed panel and so does nothing here.
                if (panelOfPlayer.currentState == CharacterSelectionPanel.State.playerChoosingCharacter && CharacterSelectController.I.CheckIfCharacterUnlocked(panelOfPlayer.infoPanel.currentCharacter.characterName))
                {
                    panelOfPlayer.ChangeState(CharacterSelectionPanel.State.playerConfirmed, rewiredPlayer, panelOfPlayer.infoPanel.currentCharacter.characterName, PhotonNetwork.LocalPlayer.NickName, AchievementController.I.playerLevel.playerPrestigeLevel);
                }
                // Start game if the host is clicking on a confirmed panel
                else if (!gameStartPanel.gameObject.activeInHierarchy && PhotonNetwork.IsMasterClient && panelOfPlayer.currentState == CharacterSelectionPanel.State.playerConfirmed)
                {
                    // The host's own confirmed panel starts the game only when no other filled
                    // panel is still choosing.
                    if (CheckIfAllTubesConfirmed())
                    {
                        StartGame();
                    }
                }
            }
            // Assign the connecting player to an open panel, but only if the game is running offline
            else if (!NetworkingController.I.isConnected)
            {
                CharacterSelectionPanel emptyPanel = GetNextUnassignedPanel();
                // If there is no free panel, or the free panel is hidden by the room size, the
                // press is ignored.
                if (emptyPanel && emptyPanel.gameObject.activeInHierarchy)
                {
                    emptyPanel.ChangeState(CharacterSelectionPanel.State.playerChoosingCharacter, rewiredPlayer, CharacterSelectController.CharacterName.bob, PhotonNetwork.LocalPlayer.NickName, AchievementController.I.playerLevel.playerPrestigeLevel);
                }
            }
        }
        // Backout
        else if (rewiredPlayer.GetButtonDown("Cancel"))
        {
            if (panelOfPlayer)
            {
                if (panelOfPlayer.currentState == CharacterSelectionPanel.State.playerChoosingCharacter)
                {
                    // Leave dock if single player
                    if (!NetworkingController.I.isConnected)
                    {
                        // Passing a null player frees the panel, so GetNextUnassignedPanel can
                        // hand it out again.
                        panelOfPlayer.ChangeState(CharacterSelectionPanel.State.noPlayerAssigned, null);
                    }
                    // Confirm going to main menu
                    else
                    {
                        MainMenuButtonPressed();
                    }
                }
                // Unconfirm character
                else if (panelOfPlayer.currentState == CharacterSelectionPanel.State.playerConfirmed && !charactersLocked)
                {
                    // Keeps the character currently shown, so the player resumes browsing from it.
                    panelOfPlayer.ChangeState(CharacterSelectionPanel.State.playerChoosingCharacter, rewiredPlayer, panelOfPlayer.infoPanel.currentCharacter.characterName, PhotonNetwork.LocalPlayer.NickName, AchievementController.I.playerLevel.playerPrestigeLevel);
                }
            }
            // If player doesn't have a panel, go back to main menu
            else
            {
                MainMenuButtonPressed();
            }
        }
        else
        {
            // Handle UI movement
            float xMovement = rewiredPlayer.GetAxis("UIHorizontal");
            // Only a player who is still choosing can scroll. Any non-zero axis value is passed on
            // to ScrollCharacters unchanged.
            if (xMovement != 0 && panelOfPlayer && panelOfPlayer.currentState == CharacterSelectionPanel.State.playerChoosingCharacter)
            {
                panelOfPlayer.infoPanel.ScrollCharacters(xMovement);
            }
            // Invite player. Not done in character loop because we gotta turn on the PedestalOverhead panel so players can scroll while prompt is on (see above condition)
            else if (rewiredPlayer.GetButtonDown("Set Marker"))
            {
                InvitePlayer();
            }
        }
    }

    /// <summary>
    /// On a resumed run the characters are fixed, so a player without a panel claims one by
    /// position: Dialogue1, Dialogue2, Dialogue3 and Skip map to panels 0 to 3. A claim confirms
    /// the panel for that player at once. After that, Interact only lets the host start the game,
    /// and Cancel or Pause backs out.
    /// </summary>
    void ProcessButtonInputsForLoadedGame(Rewired.Player rewiredPlayer)
    {
        CharacterSelectionPanel panelOfPlayer = GetPanelAssignedToPlayer(rewiredPlayer);

        // Check rake inputs to select tube, if player doesnt have their own panel.
        // After load, players call back in one by one, so this checks which panel open for player then
        int panelIDToSelect = -1;
        if (panelOfPlayer == null)
        {
            if (rewiredPlayer.GetButtonDown("Dialogue1"))
            {
                panelIDToSelect = 0;
            }
            else if (rewiredPlayer.GetButtonDown("Dialogue2"))
            {
                panelIDToSelect = 1;
            }
            else if (rewiredPlayer.GetButtonDown("Dialogue3"))
            {
                panelIDToSelect = 2;
            }
            else if (rewiredPlayer.GetButtonDown("Skip"))
            {
                panelIDToSelect = 3;
            }
        }

        if (panelIDToSelect >= 0)
        {
            CharacterSelectionPanel panelToSelect = characterSelectionPanels[panelIDToSelect];
            // A panel can be claimed only while it is active and still in playerChoosingCharacter.
            // Once claimed it is confirmed, so pressing the same button again does nothing.
            if (panelToSelect.gameObject.activeInHierarchy && panelToSelect.currentState == CharacterSelectionPanel.State.playerChoosingCharacter)
            {
                if (NetworkingController.I.isConnected)
                {
                    // Online, the local Photon player number is written to the panel before the
                    // state change.
                    int localPlayerID = PhotonNetwork.LocalPlayer.GetPlayerNumber();
                    panelToSelect.ChangeCharacterSelectionID(localPlayerID);
                }

                panelToSelect.ChangeState(CharacterSelectionPanel.State.playerConfirmed, rewiredPlayer, panelToSelect.infoPanel.currentCharacter.characterName, PhotonNetwork.LocalPlayer.NickName, AchievementController.I.playerLevel.playerPrestigeLevel);
            }
        }

        // Start game if the host is clicking on a confirmed panel
        if (rewiredPlayer.GetButtonDown("Interact"))
        {
            if (panelOfPlayer != null && !gameStartPanel.gameObject.activeInHierarchy && PhotonNetwork.IsMasterClient && panelOfPlayer.currentState == CharacterSelectionPanel.State.playerConfirmed)
            {
                if (CheckIfAllTubesConfirmed())
                {
                    StartGame();
                }
            }
        }
        // Backout
        else if (rewiredPlayer.GetButtonDown("Cancel") || rewiredPlayer.GetButtonDown("Pause"))
        {
            if(panelOfPlayer != null)
            {
                if (panelOfPlayer.currentState == CharacterSelectionPanel.State.playerChoosingCharacter)
                {
                    // Here, unlike normal offline play, a player on a choosing panel cannot leave
                    // it. Backing out opens the main-menu confirmation instead.
                    MainMenuButtonPressed();
                }
                // Unconfirm character
                else if (panelOfPlayer.currentState == CharacterSelectionPanel.State.playerConfirmed && !charactersLocked)
                {
                    // Reverting passes no player, an empty name and level 0. This puts the panel
                    // back in playerChoosingCharacter, the state the claim buttons accept.
                    panelOfPlayer.ChangeState(CharacterSelectionPanel.State.playerChoosingCharacter, null, panelOfPlayer.infoPanel.currentCharacter.characterName, "", 0);
                }
            }
            else
            {
                MainMenuButtonPressed();
            }
        }
    }

    /// <summary>
    /// Mouse version of the claim buttons, called with the clicked panel's index. The click is
    /// credited to the first Rewired player, in index order, that has the mouse. If there is none,
    /// it logs an error and stops. A player who already holds a panel cannot claim a second one.
    /// </summary>
    public void ProcessClickForLoadedGame(int panelID)
    {
        Rewired.Player mousePlayer = null;
        for (int i=0; i<ReInput.players.allPlayerCount; i++)
        {
            if (ReInput.players.GetPlayer(i).controllers.hasMouse)
            {
                mousePlayer = ReInput.players.GetPlayer(i);
                break;
            }
        }

        if (mousePlayer == null)
        {
            Debug.LogError("Couldn't find mouse player to process click");
            return;
        }

        // If the player already has a panel they are assigned to, nothing to process
        if (GetPanelAssignedToPlayer(mousePlayer) != null)
        {
            return;
        }

        CharacterSelectionPanel panelToSelect = characterSelectionPanels[panelID];
        if (panelToSelect.gameObject.activeInHierarchy && panelToSelect.currentState == CharacterSelectionPanel.State.playerChoosingCharacter)
        {
            if (NetworkingController.I.isConnected)
            {
                int localPlayerID = PhotonNetwork.LocalPlayer.GetPlayerNumber();
                panelToSelect.ChangeCharacterSelectionID(localPlayerID);
            }

            panelToSelect.ChangeState(CharacterSelectionPanel.State.playerConfirmed, mousePlayer, panelToSelect.infoPanel.currentCharacter.characterName, PhotonNetwork.LocalPlayer.NickName, AchievementController.I.playerLevel.playerPrestigeLevel);
        }
    }

    /// <summary>
    /// Returns true only when the player's last active controller is the mouse and a raycast from
    /// the mouse position returns at least one hit. Any hit the event system reports counts, not
    /// only buttons.
    /// </summary>
    bool CheckIfMouseOverButton(Rewired.Player rewiredPlayer)
    {
        // If prompts were triggered by keyboard and mouse is over a button, don't process the panel functions
        if (rewiredPlayer.controllers.GetLastActiveController().type == ControllerType.Mouse)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            PointerEventData pointerData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            EventSystem.current.RaycastAll(pointerData, results);
            if (results.Count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Online, each client has one local player, so the argument is ignored and the panel whose
    /// shown name matches the local nickname is returned. Offline, the panel must hold this exact
    /// Rewired player and have its join panel or info panel active. Returns the first match in
    /// array order, or null.
    /// </summary>
    CharacterSelectionPanel GetPanelAssignedToPlayer(Rewired.Player rewiredPlayer)
    {
        if (NetworkingController.I.isConnected)
        {
            for (int i=0; i< characterSelectionPanels.Length; i++)
            {
                if (characterSelectionPanels[i].infoPanel && characterSelectionPanels[i].infoPanel.playerNameText.text == PhotonNetwork.LocalPlayer.NickName)
                {
                    return characterSelectionPanels[i];
                }
            }
        }
        else
        {
            for (int i = 0; i < characterSelectionPanels.Length; i++)
            {
                if (characterSelectionPanels[i].assignedRewiredPlayer == rewiredPlayer)
                {
                    if (characterSelectionPanels[i].joinPanel.gameObject.activeInHierarchy || characterSelectionPanels[i].infoPanel.panel.activeInHierarchy)
                    {
                        return characterSelectionPanels[i];
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first panel in array order that has no player, whether it is active or not. The
    /// caller checks whether it is active.
    /// </summary>
    CharacterSelectionPanel GetNextUnassignedPanel()
    {
        for (int i=0; i<characterSelectionPanels.Length; i++)
        {
            if (characterSelectionPanels[i].currentState == CharacterSelectionPanel.State.noPlayerAssigned)
            {
                return characterSelectionPanels[i];
            }
        }

        return null;
    }

    #region Controller connections

    void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        // Only run syncs for online games through host
        if (!PhotonNetwork.IsMasterClient) { return; }

        // Only process for local games
        if (!PhotonNetwork.OfflineMode) { return; }
        
        // A newly connected controller can fill the join prompt of the next empty panel.
        UpdateJoinPanelControllerPrompts();
    }

    void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        // Only run syncs for online games through host
        if (!PhotonNetwork.IsMasterClient) { return; }

        // Only process for local games
        if (!PhotonNetwork.OfflineMode) { return; }

        // Remove panels that had players relying on a disconnected controller
        for (int i=0; i<characterSelectionPanels.Length; i++)
        {
            Rewired.Player player = characterSelectionPanels[i].assignedRewiredPlayer;

            // If no panel, we have nothing to remove
            if (player == null)
            {
                continue;
            }

            // Use the ! here to simplify all possible controllers down to true/false readable
            if (player.controllers.joystickCount <= 0 && !player.controllers.hasKeyboard)
            {
                // A panel is freed once its player has neither a joystick nor the keyboard. A
                // mouse alone does not keep it.
                characterSelectionPanels[i].ChangeState(CharacterSelectionPanel.State.noPlayerAssigned, null);
            }
        }

        // Runs after the freeing loop so the freed panels also get join prompts.
        UpdateJoinPanelControllerPrompts();
    }

    /// <summary>
    /// Collects every joystick not held by a panel's player, then adds the keyboard if no panel's
    /// player has it. These are dealt out in that order to the empty panels, one controller each.
    /// Example: two free joysticks plus the keyboard, with four empty panels, give panels 0 to 2
    /// join prompts showing the Interact button of the first joystick, the second joystick and the
    /// keyboard. Panel 3 shows the connect-controller panel. Panels that already have a player are
    /// left untouched.
    /// </summary>
    public void UpdateJoinPanelControllerPrompts()
    {
        // Collect available joysticks that are not assigned
        List<Controller> unassignedControllers = new List<Controller>();

        // Joysticks
        if (ReInput.controllers.Joysticks.Count > 0)
        {
            for (int i=0; i<ReInput.controllers.Joysticks.Count; i++)
            {
                Joystick connectedJoystick = ReInput.controllers.Joysticks[i];

                bool isConnectedJoystickAssigned = false;
                for (int p=0; p<characterSelectionPanels.Length; p++)
                {
                    if (characterSelectionPanels[p].assignedRewiredPlayer != null
                        && characterSelectionPanels[p].assignedRewiredPlayer.controllers.Joysticks.Contains(connectedJoystick))
                    {
                        isConnectedJoystickAssigned = true;
                        break;
                    }
                }

                if (!isConnectedJoystickAssigned)
                {
                    unassignedControllers.Add(connectedJoystick);
                }
            }
        }

        // Keyboard
        if (ReInput.controllers.Keyboard != null)
        {
            bool isKeyboardAssigned = false;
            for (int p=0; p<characterSelectionPanels.Length; p++)
            {
                if (characterSelectionPanels[p].assignedRewiredPlayer != null
                    && characterSelectionPanels[p].assignedRewiredPlayer.controllers.hasKeyboard)
                {
                    isKeyboardAssigned = true;
                    break;
                }
            }

            if (!isKeyboardAssigned)
            {
                unassignedControllers.Add(ReInput.controllers.Keyboard);
            }
        }

        // Assign available joysticks prompt on all panels where the players don't have a joystick
        int currentUnassignedControllerID = 0;
        for(int i=0; i< characterSelectionPanels.Length; i++)
        {
            if (characterSelectionPanels[i].currentState == CharacterSelectionPanel.State.noPlayerAssigned)
            {
                if (unassignedControllers.Count > currentUnassignedControllerID)
                {
                    characterSelectionPanels[i].connectControllerPanel.SetActive(false);
                    characterSelectionPanels[i].joinButtonPanel.SetActive(true);
                    characterSelectionPanels[i].joinButton.ChangeSprite(unassignedControllers[currentUnassignedControllerID], CustomButtonSprite.Button.interact);
                    currentUnassignedControllerID++;
                }
                else
                {
                    characterSelectionPanels[i].connectControllerPanel.SetActive(true);
                    characterSelectionPanels[i].joinButtonPanel.SetActive(false);
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Counts the active panels to pick a layout array, then moves every panel's pedestal, active
    /// or not, to the x-position at its own index. The y and z values are kept. A count outside 1
    /// to 4 logs an error and leaves the pedestals where they are.
    /// </summary>
    void UpdatePedestalPositions()
    {
        // Get num panels available
        int numPanels = 0;
        for (int i = 0; i < characterSelectionPanels.Length; i++)
        {
            if (characterSelectionPanels[i].gameObject.activeInHierarchy)
            {
                numPanels++;
            }
        }

        // Get appropriate positions based on panels
        float[] xPositions = null;
        switch (numPanels)
        {
            case 1:
                xPositions = onePlayerPedestalXPositions;
                break;
            case 2:
                xPositions = twoPlayerPedestalXPositions;
                break;
            case 3:
                xPositions = threePlayerPedestalXPositions;
                break;
            case 4:
                xPositions = fourPlayerPedestalXPositions;
                break;
            default:
                Debug.LogError("Can't position pedestals for character panels: " + numPanels);
                return;
        }

        // Set position. Assumes array and characterSelectionPanels are sorted for player 1-4
        for (int p = 0; p < characterSelectionPanels.Length; p++)
        {
            // Update its position
            GameObject pedestal = characterSelectionPanels[p].infoPanel.pedestal;
            Vector3 pedestalPos = pedestal.transform.position;
            pedestalPos.x = xPositions[p];
            pedestal.transform.position = pedestalPos;
        }
    }

    /// <summary>
    /// Only opens the confirmation window; does nothing if it is already open.
    /// </summary>
    public void MainMenuButtonPressed()
    {
        // Don't continue the method if already a confirmation window active
        if (mainMenuConfirmation.gameObject.activeInHierarchy)
        {
            return;
        }

        mainMenuConfirmation.gameObject.SetActive(true);
    }

    /// <summary>
    /// Counts filled panels (any state except noPlayerAssigned) and the confirmed ones among them.
    /// Example: three filled panels with two confirmed returns false, and two filled with two
    /// confirmed returns true. With no filled panels the result is false, because at least one
    /// confirmation is required.
    /// </summary>
    public bool CheckIfAllTubesConfirmed()
    {
        int totalNumPlayers = 0;
        int confirmedPlayers = 0;

        if (characterSelectionPanels.Length > 0)
        {
            for (int i=0; i< characterSelectionPanels.Length; i++)
            {
                // If a player is assigned to the panel
                if (characterSelectionPanels[i].currentState != CharacterSelectionPanel.State.noPlayerAssigned)
                {
                    totalNumPlayers++;

                    // If the player is ready
                    if (characterSelectionPanels[i].currentState == CharacterSelectionPanel.State.playerConfirmed)
                    {
                        confirmedPlayers++;
                    }
                }
            }
        }

        // Only return true if there is one confirmed player and all players are confirmed
        if (confirmedPlayers > 0)
        {
            if (confirmedPlayers >= totalNumPlayers)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rechecks both master-client status and readiness itself, so a caller that skipped these
    /// checks still cannot start an incomplete room. Failing either check only logs an error.
    /// </summary>
    public void StartGame()
    {
        if (PhotonNetwork.IsMasterClient && CheckIfAllTubesConfirmed())
        {
            // Lock all characters and toggle room visibility
            NetworkingController.I.ToggleRoomVisibility(false);
            if (NetworkingController.I.characterSelectNetworking != null && NetworkingController.I.characterSelectNetworking.steamController != null)
            {
                NetworkingController.I.characterSelectNetworking.steamController.LeaveSteamLobby();
            }

            // RpcTarget.All includes the sender, so the host and every client each run the
            // countdown.
            photonView.RPC("StartGameSynced", RpcTarget.All);
        }
        else
        {
            Debug.LogError("Error trying to start game. IsMaster: " + PhotonNetwork.IsMasterClient + ", All players ready: " + CheckIfAllTubesConfirmed());
        }
    }

    [PunRPC]
    private void StartGameSynced()
    {
        // Stopping a countdown that is already running keeps a repeated RPC from running two
        // countdowns at once.
        if(gameStartCountdown != null)
        {
            StopCoroutine(gameStartCountdown);
        }

        gameStartCountdown = StartGameCoroutine();
        StartCoroutine(gameStartCountdown);
    }

    /// <summary>
    /// Shows 3, 2 and 1 one second apart, each with its own sound, then locks the selections and
    /// plays the start sound. Only the master client triggers the MissionLoad scene transition; the
    /// other clients only lock.
    /// </summary>
    IEnumerator StartGameCoroutine()
    {
        topPanel.ToggleBackButton(false);

        gameStartPanel.countdownText.text = "3";
        gameStartPanel.gameObject.SetActive(true);
        // One WaitForSeconds instance is reused for all three waits.
        WaitForSeconds delay = new WaitForSeconds(1f);

        // Start countdown
        AudioController.I.PlayOneShot(gameStartPanel.startCountdownSound, transform);
        yield return delay;
        gameStartPanel.countdownText.text = "2";
        AudioController.I.PlayOneShot(gameStartPanel.countdown2Sound, transform);
        yield return delay;
        gameStartPanel.countdownText.text = "1";
        AudioController.I.PlayOneShot(gameStartPanel.countdown1Sound, transform);
        yield return delay;

        charactersLocked = true;
        AudioController.I.PlayOneShot(gameStartPanel.startGameSound, transform);

        // Start game from server
        if (PhotonNetwork.IsMasterClient)
        {
            NetworkingController.I.sceneController.StartSceneTransition(false, "MissionLoad", true);
        }

        // Cleared at the end so a later start or cancel does not try to stop a finished coroutine.
        gameStartCountdown = null;

        yield return null;
    }

    // This is called by OnClick for when all players are confirmed and it should stop the countdown
    public void CancelCountdown()
    {
        // Sent to all clients with no host check, so any client calling it stops every client's
        // countdown.
        photonView.RPC("CancelCountdownSynced", RpcTarget.All);
    }

    [PunRPC]
    private void CancelCountdownSynced()
    {
        if (gameStartCountdown != null)
        {
            StopCoroutine(gameStartCountdown);
        }
        gameStartCountdown = null;

        topPanel.ToggleBackButton(true);
        gameStartPanel.gameObject.SetActive(false);

        // Only the host undoes the room-visibility change made in StartGame.
        if (PhotonNetwork.IsMasterClient)
        {
            NetworkingController.I.ToggleRoomVisibility(true);
        }
    }

    public void Discord()
    {
        Application.OpenURL("https://discord.gg/example-invite");
    }

    /// <summary>
    /// Opens the friends overlay through the cached SteamController, or logs an error when none
    /// exists in the scene.
    /// </summary>
    public void InvitePlayer()
    {
        if (steamController == null)
        {
            steamController = FindObjectOfType<SteamController>();
        }
        if (steamController != null)
        {
            steamController.OpenFriendsOverlay();
        }
        else
        {
            Debug.LogError("Trying to invite player but no SteamController found");
        }
    }

    /// <summary>
    /// Puts each saved character on the panel with the same index, blocks character changes on it,
    /// and leaves it in playerChoosingCharacter with no player so it can be claimed on load. A
    /// shipAI entry hides that panel instead. Returns early when there is no autosave data or no
    /// saved players.
    /// </summary>
    public void PopulatePanelsFromAutosave()
    {
        if (!SaveController.I.CheckIfHasAutosaveData())
        {
            return;
        }

        CharacterSelectController.CharacterName[] loadedCharacters = SaveController.I.autosaveController.currentData.players;
        PlayerExperience[] loadedExperienceLevels = SaveController.I.autosaveController.currentData.playerExperienceStats;
        if (loadedCharacters != null && loadedCharacters.Length > 0)
        {
            for (int i = 0; i < loadedCharacters.Length; i++)
            {
                CharacterInfoPanel infoPanel = characterSelectionPanels[i].infoPanel;

                // Shipbooper is never a playable character; don't pass it and show panel for it
                if (loadedCharacters[i] != CharacterSelectController.CharacterName.shipAI)
                {
                    infoPanel.ToggleCanChangeCharacter(false);
                    characterSelectionPanels[i].ChangeState(CharacterSelectionPanel.State.playerChoosingCharacter, null, loadedCharacters[i], "", 0, false);
                }
                else
                {
                    characterSelectionPanels[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Removes the handlers added in Start, so the room stops reacting to controller changes while
    /// disabled.
    /// </summary>
    void OnDisable()
    {
        ReInput.ControllerConnectedEvent -= OnControllerConnected;
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }
}
