/*
 * Runs the networked side of the character select screen. Start registers this object with
 * NetworkingController, falls back to an offline room when there is no connection, and fills the
 * top bar from room properties. Online, it then publishes the local prestige level, switches every
 * panel to its online view and waits in a coroutine for a player number before filling panels.
 * That number indexes the panel array, and shared room properties ("load", "loadedChars",
 * "panelStates") pick between a fresh or a loaded setup. Photon callbacks clear a panel when a
 * player leaves, and disconnect when the master client changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Photon.Pun.UtilityScripts;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class CharacterSelectNetworking : MonoBehaviourPunCallbacks
{
    [Header("Debug")]
    [SerializeField]
    string roomID = "";
    [SerializeField]
    CharacterSelectRoom characterSelectRoom;
    public bool loadedFromAutosave;
    /// <summary>
    /// Reused for every SetCustomProperties call from this object; only "prestigeLevel" is written
    /// here.
    /// </summary>
    Hashtable customProperties = new Hashtable();
    private SteamController _steamController;
    /// <summary>
    /// Lazy lookup: if no SteamController exists in the scene the backing field stays null, so
    /// every access repeats the FindObjectOfType search.
    /// </summary>
    public SteamController steamController
    {
        get
        {
            if(_steamController == null)
            {
                _steamController = FindObjectOfType<SteamController>();
            }
            return _steamController;
        }
    }

    void Start()
    {
        NetworkingController.I.characterSelectNetworking = this;

        // The queue must be running for queued room events and property updates to be dispatched
        // to the callbacks below.
        if (!PhotonNetwork.IsMessageQueueRunning)
        {
            PhotonNetwork.IsMessageQueueRunning = true;
        }

        // With no connection and no offline mode yet, fall back to offline mode and join or create
        // an unnamed room, so the code after this, which reads PhotonNetwork.CurrentRoom, has a
        // room to read.
        if (!PhotonNetwork.IsConnected && !PhotonNetwork.OfflineMode)
        {
            NetworkingController.I.ToggleOfflineMode(true);
            RoomOptions options = new RoomOptions();
            PhotonNetwork.JoinOrCreateRoom(null, options, TypedLobby.Default);
        }

        // The top bar is set up in both modes; everything after the early return is online only.
        UpdateRoomInfo();
        characterSelectRoom.topPanel.InitiateTopBar();

        if (!PhotonNetwork.IsConnected || PhotonNetwork.OfflineMode)
        {
            return;
        }

        // Other clients read this key in PopulatePanels to show this player's prestige, defaulting
        // to 0 if it is absent.
        customProperties["prestigeLevel"] = AchievementController.I.playerLevel.playerPrestigeLevel;
        PhotonNetwork.LocalPlayer.SetCustomProperties(customProperties);

        // Every panel starts in its online (remote) view with the join panel hidden;
        // PopulatePanels later switches one panel to the local view and shows the join panels.
        for (int i = 0; i < characterSelectRoom.characterSelectionPanels.Length; i++)
        {
            CharacterSelectionPanel panel = characterSelectRoom.characterSelectionPanels[i];
            panel.localPanel.SetActive(false);
            panel.onlinePanel.SetActive(true);
            panel.infoPanel.localPanel.SetActive(false);
            panel.joinPanel.gameObject.SetActive(false);
        }

        StartCoroutine(PopulatePanelOncePlayerNumberAssigned());

        if(steamController != null)
        {
            steamController.CreateSteamLobby();
        }
    }

    /// <summary>
    /// GetPlayerNumber stays negative until the player numbering utility assigns a slot, so this
    /// polls every half second before any panel is indexed by it.
    /// </summary>
    IEnumerator PopulatePanelOncePlayerNumberAssigned()
    {
        int playerNumber = PhotonNetwork.LocalPlayer.GetPlayerNumber();
        while (playerNumber < 0)
        {
            playerNumber = PhotonNetwork.LocalPlayer.GetPlayerNumber();
            yield return new WaitForSeconds(0.5f);
        }

        bool isLoaded = false;
        // The "load" room property is read as a bool; when it is absent or the room has no
        // properties, the fresh-game path is taken.
        Hashtable roomProps = PhotonNetwork.CurrentRoom.CustomProperties;
        if (roomProps != null)
        {
            object temp = null;
            roomProps.TryGetValue("load", out temp);
            if (temp != null)
            {
                isLoaded = (bool)temp;
            }
        }

        if (isLoaded)
        {
            PopulatePanelsForLoadedGame();
        }
        else
        {
            PopulatePanels();
        }
    }

    void PopulatePanels()
    {
        for (int i = 0; i < characterSelectRoom.characterSelectionPanels.Length; i++)
        {
            characterSelectRoom.characterSelectionPanels[i].joinPanel.gameObject.SetActive(true);
        }

        // The local player's number is the index of their panel, e.g. player number 2 drives
        // characterSelectionPanels[2]; out-of-range numbers are only logged.
        int playerPanelNumber = PhotonNetwork.LocalPlayer.GetPlayerNumber();
        if (playerPanelNumber >= 0 && playerPanelNumber < characterSelectRoom.characterSelectionPanels.Length)
        {
            CharacterSelectionPanel localPanel = characterSelectRoom.characterSelectionPanels[playerPanelNumber];
            localPanel.localPanel.SetActive(true);
            localPanel.onlinePanel.SetActive(false);
            localPanel.infoPanel.localPanel.SetActive(true);
            CharacterSelectController.CharacterName cName = CharacterSelectController.CharacterName.bob;
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("characterName"))
            {
                cName = (CharacterSelectController.CharacterName)PhotonNetwork.LocalPlayer.CustomProperties["characterName"];
            }
            // Only the local panel gets a Rewired player (index 0) and true as the last argument;
            // remote panels get null and false.
            localPanel.ChangeState(CharacterSelectionPanel.State.playerChoosingCharacter, Rewired.ReInput.players.GetPlayer(0), cName, PhotonNetwork.LocalPlayer.NickName, AchievementController.I.playerLevel.playerPrestigeLevel, true);
        }
        else
        {
            Debug.LogError("Couldn't update local player panel at index: " + playerPanelNumber);
        }

        // Update the panels of remote players
        if (PhotonNetwork.CurrentRoom.PlayerCount > 1)
        {
            foreach (Player p in PhotonNetwork.CurrentRoom.Players.Values)
            {
                if (p != PhotonNetwork.LocalPlayer && p != null)
                {
                    // Panels are chosen by player number, but the shared "panelStates" array is
                    // indexed by each panel's characterSelectionPlayerID, so the two values are
                    // separate.
                    int panelNumber = p.GetPlayerNumber();
                    if (panelNumber >= 0 && panelNumber < characterSelectRoom.characterSelectionPanels.Length)
                    {
                        CharacterSelectionPanel panel = characterSelectRoom.characterSelectionPanels[panelNumber];

                        // Get the matching character for that player
                        CharacterSelectController.CharacterName cName = CharacterSelectController.CharacterName.bob;
                        if (p.CustomProperties.ContainsKey("characterName"))
                        {
                            cName = (CharacterSelectController.CharacterName)p.CustomProperties["characterName"];
                        }

                        // Get that remote player's panel state
                        CharacterSelectionPanel.State panelState = CharacterSelectionPanel.State.playerChoosingCharacter;
                        Hashtable roomProps = PhotonNetwork.CurrentRoom.CustomProperties;
                        if (roomProps != null)
                        {
                            object panelStatesObj = null;
                            roomProps.TryGetValue("panelStates", out panelStatesObj);
                            if (panelStatesObj != null)
                            {
                                byte[] panelStates = (byte[])panelStatesObj;
                                // The length check keeps a short or empty array from being indexed
                                // out of range; in that case the state stays
                                // playerChoosingCharacter.
                                if (panelStates != null && panelStates.Length > panel.characterSelectionPlayerID)
                                {
                                    panelState = (CharacterSelectionPanel.State)panelStates[panel.characterSelectionPlayerID];
                                }
                            }
                        }

                        string nickName = p.NickName;
                        int prestigeLevel = 0;
                        if (p.CustomProperties.ContainsKey("prestigeLevel"))
                        {
                            prestigeLevel = (int)p.CustomProperties["prestigeLevel"];
                        }

                        panel.ChangeState(panelState, null, cName, nickName, prestigeLevel, false);
                    }
                    else
                    {
                        Debug.LogError("Couldn't update remote player panel at index: " + panelNumber);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds panels from a saved game: entry i of "loadedChars" is a character byte for panel i.
    /// Entries of shipAI are skipped, and panels past the end of the list are left unchanged. Each
    /// filled panel is locked against changing character and shown with an empty name and prestige
    /// 0. If "loadedChars" is missing or empty, no panel is changed.
    /// </summary>
    void PopulatePanelsForLoadedGame()
    {
        Hashtable roomProps = PhotonNetwork.CurrentRoom.CustomProperties;
        List<CharacterSelectController.CharacterName> characterNames = new List<CharacterSelectController.CharacterName>();
        if (roomProps != null)
        {
            object load = null;
            object loadedChars = null;
            object panelStates = null;

            roomProps.TryGetValue("load", out load);
            roomProps.TryGetValue("loadedChars", out loadedChars);
            roomProps.TryGetValue("panelStates", out panelStates);

            if (load != null)
            {
                bool isLoadedGame = (bool)load;
            }
            if (loadedChars != null)
            {
                byte[] charaterArray = (byte[])loadedChars;
                for (int i = 0; i < charaterArray.Length; i++)
                {
                    characterNames.Add((CharacterSelectController.CharacterName)charaterArray[i]);
                }
            }
            byte[] panelStateArray = null;
            if (panelStates != null)
            {
                panelStateArray = (byte[])panelStates;
            }

            if (characterNames.Count > 0)
            {
                for (int i = 0; i < characterSelectRoom.characterSelectionPanels.Length; i++)
                {
                    if (characterNames.Count > i)
                    {
                        if (characterNames[i] != CharacterSelectController.CharacterName.shipAI)
                        {
                            CharacterSelectionPanel panel = characterSelectRoom.characterSelectionPanels[i];
                            panel.infoPanel.ToggleCanChangeCharacter(false);

                            CharacterSelectionPanel.State panelState = CharacterSelectionPanel.State.playerChoosingCharacter;
                            // Same rule as in PopulatePanels: the state byte is looked up by
                            // characterSelectionPlayerID, and the state stays
                            // playerChoosingCharacter when the array is missing or too short.
                            if (panelStateArray != null && panelStateArray.Length > panel.characterSelectionPlayerID)
                            {
                                panelState = (CharacterSelectionPanel.State)panelStateArray[panel.characterSelectionPlayerID];
                            }

                            panel.ChangeState(panelState, null, characterNames[i], "", 0, false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the room's custom properties into the top bar and DemoController; a group is applied
    /// only when its keys are present.
    /// </summary>
    void UpdateRoomInfo()
    {
        Hashtable props = PhotonNetwork.CurrentRoom.CustomProperties;
        if (props != null)
        {
            object shipType = null;
            object missionType = null;
            object difficulty = null;
            object nighttime = null;
            object storyMode = null;
            object enemyDemoMode = null;
            object demoMode = null;
            object publicRoom = null;

            props.TryGetValue("shi", out shipType);
            props.TryGetValue("typ", out missionType);
            props.TryGetValue("dif", out difficulty);
            props.TryGetValue("nig", out nighttime);
            props.TryGetValue("mod", out storyMode);
            props.TryGetValue("dem", out enemyDemoMode);
            props.TryGetValue("demoMode", out demoMode);
            props.TryGetValue("pub", out publicRoom);

            roomID = PhotonNetwork.CurrentRoom.Name;

            string missionName = (string)shipType;
            // The top bar is updated only when both "shi" and "dif" exist; "nig" is then also cast
            // to byte.
            if (shipType != null && difficulty != null)
            {
                characterSelectRoom.topPanel.UpdateTopBarText(missionName, roomID, (byte)difficulty, (byte)nighttime);
            }

            // The demo settings are copied only when both "dem" and "demoMode" are present; the
            // mode is stored as a byte and cast to DemoController.Mode.
            if (enemyDemoMode != null && demoMode != null)
            {
                DemoController.I.demoModeEnabled = (bool)enemyDemoMode;
                DemoController.Mode mode = (DemoController.Mode)(byte)demoMode;
                DemoController.I.gameMode = mode;
            }
        }
    }

    /// <summary>
    /// Disconnects from Photon entirely instead of leaving the room, which leads to OnDisconnected
    /// below; does nothing if not connected.
    /// </summary>
    public void LeaveRoom()
    {
        if (!PhotonNetwork.IsConnected)
        {
            return;
        }

        PhotonNetwork.Disconnect();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        // The leaving player's number picks the panel to reset to noPlayerAssigned, with the
        // default character and an empty name.
        int panelNumber = otherPlayer.GetPlayerNumber();
        if (panelNumber >= 0 && panelNumber < characterSelectRoom.characterSelectionPanels.Length)
        {
            characterSelectRoom.characterSelectionPanels[panelNumber].ChangeState(CharacterSelectionPanel.State.noPlayerAssigned,
                null, CharacterSelectController.CharacterName.bob, "", 0, true);
        }
    }

    /// <summary>
    /// A change of master client ends the session for everyone left, through LeaveRoom and then
    /// OnDisconnected.
    /// </summary>
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);
        LeaveRoom();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);
        // The disconnect canvas is skipped while the main menu confirmation is shown in the
        // hierarchy.
        if (!characterSelectRoom.mainMenuConfirmation.gameObject.activeInHierarchy)
        {
            NetworkingController.I.disconnectCanvas.ToggleDisconnectCanvas(true, cause.ToString());
        }
    }
}
