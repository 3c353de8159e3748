/*
 * Keeps one Photon networking controller alive across scenes and drives the connection flow.
 * ConnectToPhoton or ConnectThenJoinSpecificRoom starts a connection. OnConnectedToMaster then
 * sets the local nickname and picks either a debug room or a lobby. OnJoinedLobby joins a stored
 * room name or opens the main menu lobby, and OnJoinedRoom records room details and moves to
 * character select. The attemptingToCancelConnection flag turns a completed lobby or room join
 * into a disconnect, and a coroutine can swap the online session for an offline room that carries
 * over the room's custom properties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Photon callbacks arrive through the MonoBehaviourPunCallbacks base; the OnEnable and OnDisable
/// overrides call their base versions, which keeps that callback registration working.
/// </summary>
public class NetworkingController : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Set in Awake to the first instance; the canvases reach sceneController through it.
    /// </summary>
    public static NetworkingController I;

    [Tooltip("Canvas that is enabled when player disconnects during loading or game scene. Sends them back to main menu")]
    public NetworkingDisconnectCanvas disconnectCanvas;
    [Tooltip("Canvas that is enabled when another player disconnects during game scene. Disappears after set duration")]
    public NetworkingPlayerLeftCanvas playerLeftCanvas;

    /// <summary>
    /// Finds the SceneController on first access and caches it; because Unity's null check is true
    /// for a destroyed object, the next access after a scene change searches again.
    /// </summary>
    public SceneController sceneController { get { if (_sceneController == null) { _sceneController = FindObjectOfType<SceneController>(); } return _sceneController; } }
    SceneController _sceneController;

    public ChatController chatController;

    [Tooltip("Instance of the related character select class when character select is open")]
    [ReadOnly] public CharacterSelectNetworking characterSelectNetworking;
    /// <summary>
    /// Distinct byte identifiers numbered 0 through 34 in declaration order. They stay public and
    /// serialized despite HideInInspector, so a value saved in a scene or prefab overrides the
    /// initializer shown here.
    /// </summary>
    [HideInInspector] public byte interactableTakeDamage = 0;
    [HideInInspector] public byte interactableCompleteRepair = 1;
    [HideInInspector] public byte interactableCancelRepair = 2;
    [HideInInspector] public byte shipToggleDamageIndicator = 3;
    [HideInInspector] public byte shipToggleIndicatorRepairability = 4;
    [HideInInspector] public byte configureNewShip = 5;
    [HideInInspector] public byte openMap = 6;
    [HideInInspector] public byte disableMapMissionTrigger = 7;
    [HideInInspector] public byte interactableSetOnFire = 8;
    [HideInInspector] public byte interactableExtinguishFire = 9;
    [HideInInspector] public byte playerAddSkillPoint = 10;
    [HideInInspector] public byte setNewWorldType = 11;
    [HideInInspector] public byte activateShipMod = 12;
    [HideInInspector] public byte updateProgressionLevel = 13;
    [HideInInspector] public byte startMission = 14;
    [HideInInspector] public byte completeMission = 15;
    [HideInInspector] public byte loadHullState = 16;
    [HideInInspector] public byte upgradePlayerShip = 17;
    [HideInInspector] public byte populateDialoguePanel = 18;
    [HideInInspector] public byte chooseDialogueOption = 19;
    [HideInInspector] public byte confirmDialogueChoice = 20;
    [HideInInspector] public byte shieldTakeDamage = 21;
    [HideInInspector] public byte playAgainVote = 22;
    [HideInInspector] public byte interactableSetVulnerability = 23;
    [HideInInspector] public byte bossSyncPosition = 24;
    [HideInInspector] public byte enableSpaceDebris = 25;
    [HideInInspector] public byte syncRandomSeeds = 26;
    [HideInInspector] public byte activateSectorMod = 27;
    [HideInInspector] public byte setPlayerWallet = 28;
    [HideInInspector] public byte loadPlayerExperiences = 29;
    [HideInInspector] public byte toggleDifficultySafetyNet = 30;
    [HideInInspector] public byte loadCompletedMissions = 31;
    [HideInInspector] public byte loadRunStats = 32;
    [HideInInspector] public byte removeInteractableRepairableDamage = 33;
    [HideInInspector] public byte interactableToggleSlow = 34;

    [Header("Debug")]
    public string currentRoomName = "";
    public byte currentRoomMaxPlayers = 4;

    [Tooltip("If player launched game from steam invite, store reference to the launch command so we know which room they should join")]
    [ReadOnly][SerializeField] string commandLineLaunchCommand = "";
    [Tooltip("If the player clicks 'cancel' before connected to photon, don't load lobby panel")]
    public bool attemptingToCancelConnection = false;

    private NetworkingPrefabPool _prefabPool;
    /// <summary>
    /// Fetched lazily from the same GameObject and cached after the first successful lookup.
    /// </summary>
    public NetworkingPrefabPool prefabPool
    { 
        get
        {
            if (_prefabPool == null) { _prefabPool = GetComponent<NetworkingPrefabPool>(); }
            return _prefabPool;
        }
    }

    /// <summary>
    /// PhotonNetwork.IsConnected also reports true in offline mode, so this counts only a real
    /// online connection; SwitchToOffline waits on it.
    /// </summary>
    public bool isConnected { get { return PhotonNetwork.IsConnected && PhotonNetwork.OfflineMode == false; } }

    private void Awake()
    {
        // A second instance destroys its own GameObject and returns before touching I, so the
        // first instance keeps running.
        if (I != this && I != null) { Destroy(this.gameObject); return; }

        I = this;
        // Surviving scene loads is why the sceneLoaded handler below can hide the canvases in
        // every scene.
        DontDestroyOnLoad(this.gameObject);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Paired with the removal in OnDisable, so a disabled or destroyed instance stops reacting
        // to scene loads.
        SceneManager.sceneLoaded += SceneChanged;
    }

    void SceneChanged (Scene scene, LoadSceneMode mode)
    {
        // Hiding the disconnect canvas runs its OnDisable, which puts Time.timeScale back to 1 if
        // the canvas had been showing.
        disconnectCanvas.ToggleDisconnectCanvas(false, "");
        playerLeftCanvas.TogglePlayerLeftCanvas(false, "");
    }

    public void ToggleOfflineMode(bool on)
    {
        PhotonNetwork.OfflineMode = on;
    }

    public void ToggleRoomVisibility(bool isVisible)
    {
        // Without a room there is nothing to change; setting both flags together controls whether
        // new players can join and whether the room appears in lobby listings.
        if (PhotonNetwork.CurrentRoom == null) { return; }
        PhotonNetwork.CurrentRoom.IsOpen = isVisible;
        PhotonNetwork.CurrentRoom.IsVisible = isVisible;
    }

    public void ConnectToPhoton()
    {
        ToggleOfflineMode(false);

        // ConnectUsingSettings is skipped only when the client is connected and already in a room;
        // otherwise the flow continues in OnConnectedToMaster.
        if (PhotonNetwork.IsConnected == false || PhotonNetwork.CurrentRoom == null)
        {
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    void CreateAndJoinRoom()
    {
        // The name comes from the listed room count, for example 3 rooms gives "Room 4"; this runs
        // only from OnJoinRandomFailed.
        string randomRoomName = "Room " + (PhotonNetwork.CountOfRooms + 1).ToString();
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.IsOpen = true;
        roomOptions.IsVisible = true;
        roomOptions.MaxPlayers = 4;
        PhotonNetwork.CreateRoom(randomRoomName, roomOptions);
    }

    public bool CheckBoolIsTrueForAllPlayers(string nameOfBool)
    {
        // Outside an online room there is no one to wait for, so the check passes.
        if (PhotonNetwork.IsConnected == false || PhotonNetwork.OfflineMode == true || PhotonNetwork.CurrentRoom == null || PhotonNetwork.CurrentRoom.Players == null) { return true; }

        foreach (KeyValuePair<int, Player> _player in PhotonNetwork.CurrentRoom.Players)
        {
            if (_player.Value != null)
            {
                bool playerCheck = false;
                // A missing key counts as false, so one player lacking the property fails the
                // whole check; for example true, true and missing gives false. Null player entries
                // are skipped.
                if (_player.Value.CustomProperties.ContainsKey(nameOfBool)) { playerCheck = (bool)_player.Value.CustomProperties[nameOfBool]; }
                if (!playerCheck) { return false; }
            }
        }

        return true;
    }

    public void SwitchToOfflineRoom()
    {
        StartCoroutine(SwitchToOffline());
    }

    IEnumerator SwitchToOffline()
    {
        // Room properties are captured before disconnecting, since CurrentRoom is no longer
        // available afterward; they become the offline room's CustomRoomProperties.
        ExitGames.Client.Photon.Hashtable roomProperties = null;
        if (PhotonNetwork.CurrentRoom != null)
        {
            roomProperties = PhotonNetwork.CurrentRoom.CustomProperties;
        }
        RoomOptions roomOptions = new RoomOptions
        {
            CustomRoomProperties = roomProperties
        };

        // A client that is connected but not yet ready gets no Disconnect here; the loop below
        // still waits until isConnected turns false.
        if (PhotonNetwork.IsConnectedAndReady)
        {
            PhotonNetwork.Disconnect();
        }
        // Waits a frame at a time, so offline mode is switched on only after the online session
        // has ended.
        while (isConnected) { yield return null; }

        ToggleOfflineMode(true);
        // for offline mode we must join a room... any room will do
        PhotonNetwork.JoinOrCreateRoom("Offline Room", roomOptions, TypedLobby.Default);
    }

    public override void OnConnected()
    {

    }

    public override void OnConnectedToMaster()
    {
        // With Steam running, the nickname is the Steam persona name. Otherwise it is "Online
        // Player " plus the first 7 characters of the Photon user ID, or nothing appended when
        // there is no ID.
        if (SteamManager.Initialized)
        {
            PhotonNetwork.LocalPlayer.NickName = Steamworks.SteamFriends.GetPersonaName();
        }
        else
        {
            string playerIDSubstring = PhotonNetwork.LocalPlayer.UserId;
            if (playerIDSubstring != null) { playerIDSubstring = playerIDSubstring.Substring(0, 7); }
            PhotonNetwork.LocalPlayer.NickName = "Online Player " + playerIDSubstring;
        }

        // An offline-mode connection goes no further; only an online one continues to the debug
        // room or a lobby.
        if(PhotonNetwork.OfflineMode == false)
        {
            // Playtest debug mode skips the lobby and sends every client into one hidden room
            // named "debug" capped at 4 players; OnCreatedRoom and OnJoinedRoom share its seed.
            if(PlaytestController.I && PlaytestController.I.debugModeEnabled)
            {
                RoomOptions roomOptions = new RoomOptions();
                roomOptions.IsVisible = false;
                roomOptions.MaxPlayers = 4;
                //join debug room
                PhotonNetwork.JoinOrCreateRoom("debug", roomOptions, TypedLobby.Default);
                return;
            }

            var lobby = new TypedLobby("default", LobbyType.Default);

            // Demo mode uses a separate "demo" lobby, keeping those clients apart from the
            // "default" lobby.
            if (DemoController.I.demoModeEnabled) { lobby = new TypedLobby("demo", LobbyType.Default); }
            PhotonNetwork.JoinLobby(lobby);
        }
    }

    public override void OnJoinedLobby()
    {
        // A pending room name takes priority over opening the lobby; clearing it means a later
        // lobby join shows the lobby as usual.
        if(commandLineLaunchCommand != "")
        {
            PhotonNetwork.JoinRoom(commandLineLaunchCommand);
            commandLineLaunchCommand = "";
            return;
        }

        if (!attemptingToCancelConnection)
        {
            MainMenu mainMenu = FindObjectOfType<MainMenu>();
            mainMenu.connectingPanel.gameObject.SetActive(false);
            // A demo-mode client that lands in the default lobby logs an error and disconnects
            // instead of seeing the lobby.
            if (PhotonNetwork.CurrentLobby.Name == "default" && DemoController.I.demoModeEnabled) { Debug.LogError("Trying to connect to default lobby while demo mode active"); PhotonNetwork.Disconnect(); return; }
            mainMenu.Lobby();
        }
        else { PhotonNetwork.Disconnect(); }
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        CreateAndJoinRoom();
    }

    public override void OnCreatedRoom()
    {
        //send default seed value to other players when joining this room for the first time
        if (PhotonNetwork.CurrentRoom.Name == "debug")
        {
            // Without a GameController the room gets no "seed" property, and joiners keep their
            // own seed.
            if (GameController.I == null) { Debug.LogError("Trying to set seed value for debug room but no GameController found"); return; }
            ExitGames.Client.Photon.Hashtable setValue = new ExitGames.Client.Photon.Hashtable() { { "seed", GameController.I.seedC.gameSeed } };
            PhotonNetwork.CurrentRoom.SetCustomProperties(setValue);
        }
    }

    public override void OnJoinedRoom()
    {
        // Every client in "debug", including its creator, adopts the room's seed when one is set;
        // an empty result leaves the local seed unchanged.
        if(PhotonNetwork.CurrentRoom.Name == "debug" && GameController.I != null)
        {
            string seedValue = GameController.I.seedC.GetGameSeedFromRoomProperties();
            if (seedValue != "") { GameController.I.seedC.gameSeed = seedValue; }
        }

        if (!attemptingToCancelConnection)
        {
            // Keeps the room's "pCo" property equal to its player count; OnPlayerLeftRoom
            // refreshes it again.
            UpdatePlayerCountCustomProperty();

            currentRoomName = PhotonNetwork.CurrentRoom.Name;
            currentRoomMaxPlayers = PhotonNetwork.CurrentRoom.MaxPlayers;

            // Non-master clients copy the room's "load" flag into currentlyLoadingFromSave, so
            // they hold the same value the room carries; the master keeps its own.
            if (!PhotonNetwork.IsMasterClient)
            {
                ExitGames.Client.Photon.Hashtable properties = PhotonNetwork.CurrentRoom.CustomProperties;
                if (properties != null)
                {
                    object getValue = null;
                    properties.TryGetValue("load", out getValue);
                    if (getValue != null)
                    {
                        SaveController.I.autosaveController.currentlyLoadingFromSave = (bool)getValue;
                    }
                }
            }

            // Only scenes other than Game, MissionLoad and CharacterSelect trigger the move to
            // character select. Pausing the message queue holds incoming Photon messages, and
            // nothing in this class turns it back on.
            if (SceneManager.GetActiveScene().name != "Game" && SceneManager.GetActiveScene().name != "MissionLoad" && SceneManager.GetActiveScene().name != "CharacterSelect")
            {
                PhotonNetwork.IsMessageQueueRunning = false;
                sceneController.StartSceneTransition(false, "CharacterSelect", false);
            }
        }
        else { PhotonNetwork.Disconnect(); }
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log("Joining room failed: " + message);
    }

    public override void OnLeftRoom()
    {

    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        // Refreshes "pCo" for the remaining players.
        UpdatePlayerCountCustomProperty();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        // Tearing down the chat connection is the only cleanup done on any disconnect cause.
        if (chatController) { chatController.Disconnect(); }
    }


    void UpdatePlayerCountCustomProperty()
    {
        // Skipped when there is no room or the client isn't connected and ready, so "pCo" is only
        // written while a room is reachable.
        if (PhotonNetwork.CurrentRoom != null && PhotonNetwork.IsConnectedAndReady)
        {
            ExitGames.Client.Photon.Hashtable setValue = new ExitGames.Client.Photon.Hashtable { { "pCo", PhotonNetwork.CurrentRoom.PlayerCount } };
            PhotonNetwork.CurrentRoom.SetCustomProperties(setValue);
        }
    }

    /// <summary>
    /// Called this method when player launches game using steam invite. 
    /// </summary>
    public void ConnectThenJoinSpecificRoom(string roomName)
    {
        // Null or empty names are ignored, since an empty commandLineLaunchCommand already means
        // no room is pending.
        if (roomName == null || roomName == "") { return; }

        commandLineLaunchCommand = roomName;
        ConnectToPhoton();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        SceneManager.sceneLoaded -= SceneChanged;
    }
}
