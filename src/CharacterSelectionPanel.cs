/*
 * Drives one character-selection tube. It shows the join prompt when the tube is empty, the
 * character browser while a player chooses, and the locked-in view once they confirm. ChangeState
 * picks controller-specific button prompts and records the Rewired player. Online, it writes the
 * tube's state into the room's "panelStates" byte array and sends the change by RPC; offline, it
 * applies the change directly. ChangeStateSynced then updates panels, sounds, name and prestige
 * badge on every client. It also asks the parent CharacterSelectRoom to refresh prompts and the
 * ready panel, which is shared state across all tubes in the room.
 */
using Photon.Pun;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

using ExitGames.Client.Photon;

public class CharacterSelectionPanel : MonoBehaviourPun
{
    /// <summary>
    /// Index of this tube's slot in CharacterSelectController's per-player arrays (rewiredPlayers,
    /// characterChoices); changed on every client through ChangeCharacterSelectionID.
    /// </summary>
    public int characterSelectionPlayerID;

    [Header("Join Panel")]
    public GameObject joinPanel;
    public GameObject joinButtonPanel;
    public CustomButtonSprite joinButton;

    [Tooltip("Panel telling players to connect a controller (for local multiplayer)")]
    public GameObject connectControllerPanel;
    [Tooltip("Parent object for all offline-related panels (join button, connect controller prompt)")]
    public GameObject localPanel;
    [Tooltip("Panel telling players to wait for another player to join (for online multiplayer)")]
    public GameObject onlinePanel;

    [Header("Character Info Panel")]
    public CharacterInfoPanel infoPanel;

    [Header("SFX")]
    [FMODUnity.EventRef]
    public string playerJoinedSound = "";
    [FMODUnity.EventRef]
    public string playerConfirmedSound = "";
    [FMODUnity.EventRef]
    public string playerUnconfirmedSound = "";
    [FMODUnity.EventRef]
    public string playerUnassignedSound = "";
    [FMODUnity.EventRef]
    public string characterSwitchSound = "";

    [Header("Debug")]
    [ReadOnly] public State currentState;
    [ReadOnly] public Player assignedRewiredPlayer;
    [HideInInspector] public CharacterSelectRoom characterSelectRoom;

    /// <summary>
    /// Copied from characterSelectionPlayerID on enable and used as this tube's index into the
    /// "panelStates" room property, so an ID changed later by RPC is not reflected here until the
    /// object is enabled again.
    /// </summary>
    private int panelID;
    private ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

    public enum State
    {
        noPlayerAssigned,
        playerChoosingCharacter,
        playerConfirmed,
    }

    void OnEnable ()
    {
        // Only searches the parents when no room was assigned in the inspector.
        if ( !characterSelectRoom )
            characterSelectRoom = GetComponentInParent<CharacterSelectRoom>();

        panelID = characterSelectionPlayerID;
    }

    public void ChangeCharacterSelectionID ( int playerID )
    {
        // RpcTarget.All runs the change on the caller as well as on the other clients, so every
        // client ends up with the same ID.
        photonView.RPC("ChangeCharacterSelectionIDSynced", RpcTarget.All, playerID);
    }

    [PunRPC]
    void ChangeCharacterSelectionIDSynced (int playerID)
    {
        characterSelectionPlayerID = playerID;
    }

    //This should not be called from online clients trying to change their input type, hosts only (no Rewired player parameter)
    public void ChangeState(State toState, Player rewiredPlayer, CharacterSelectController.CharacterName characterToShow = CharacterSelectController.CharacterName.bob, string playerName = "", int playerPrestigeLevel = 0, bool syncAcrossPlayers = true)
    {
        // While the info panel forbids changing character, requests to unassign the player are
        // dropped; moves to the other two states still go through.
        if (!infoPanel.canChangeCharacter && toState == State.noPlayerAssigned)
            return;

        if (rewiredPlayer != null)
        {
            assignedRewiredPlayer = rewiredPlayer;

            //Assign controller-specific button prompts
            CustomButtonSprite[] promptButtons = GetComponentsInChildren<CustomButtonSprite>(true);
            if (promptButtons != null && promptButtons.Length > 0)
            {
                // Prompt source order: the player's last active joystick, else their first
                // joystick, else the keyboard when they own no joystick.
                Controller controller = rewiredPlayer.controllers.GetLastActiveController(ControllerType.Joystick);
                if (controller == null && rewiredPlayer.controllers.joystickCount > 0)
                    controller = rewiredPlayer.controllers.Joysticks[0];

                if (controller != null)
                {
                    for (int i = 0; i < promptButtons.Length; i++)
                    {
                        promptButtons[i].ChangeSprite(controller, promptButtons[i].buttonType);
                    }
                }
                else //keyboard fallback  
                {
                    for (int i = 0; i < promptButtons.Length; i++)
                    {
                        promptButtons[i].ChangeSprite(ReInput.controllers.Keyboard, promptButtons[i].buttonType);
                    }
                }
            }
        }
        else
            assignedRewiredPlayer = null;

        // Stores null here when no Rewired player was passed, freeing this slot in the
        // controller's array.
        CharacterSelectController.I.rewiredPlayers[characterSelectionPlayerID] = assignedRewiredPlayer;

        // Syncing needs both the flag and a current Photon room; otherwise the change is applied
        // to this client only.
        if(syncAcrossPlayers && PhotonNetwork.CurrentRoom != null)
        {
            ExitGames.Client.Photon.Hashtable customProperties = PhotonNetwork.CurrentRoom.CustomProperties;

            if(customProperties != null)
            {
                // Default array with one byte per tube, used only if the room has no "panelStates"
                // entry yet.
                byte[] currentStates = new byte[characterSelectRoom.characterSelectionPanels.Length];

                object customPropertyValue;
                customProperties.TryGetValue("panelStates", out customPropertyValue);

                // An existing stored array replaces the default and keeps its stored length;
                // otherwise the array is seeded from every tube's current state.
                if (customPropertyValue != null)
                    currentStates = (byte[])customPropertyValue;
                else
                {
                    for (int i = 0; i < currentStates.Length; i++)
                        currentStates[i] = (byte)characterSelectRoom.characterSelectionPanels[i].currentState;
                }

                // Only this tube's entry is overwritten, so the states of other tubes already in
                // the room property are kept.
                currentStates[panelID] = (byte)toState;

                customProperties["panelStates"] = currentStates;

                PhotonNetwork.CurrentRoom.SetCustomProperties(customProperties);
            }

            // Enum values travel as bytes and are cast back in ChangeStateSynced; prestige above
            // 255 would wrap in this cast.
            photonView.RPC("ChangeStateSynced", RpcTarget.All, (byte)toState, (byte)characterToShow, playerName, (byte)playerPrestigeLevel);
        }
        else
        {
            // Offline path calls the handler directly with the same byte arguments the RPC would
            // carry.
            ChangeStateSynced((byte)toState, (byte)characterToShow, playerName, (byte)playerPrestigeLevel);
        }
    }

    [PunRPC]
    void ChangeStateSynced (byte toStateID, byte characterName, string playerNickname, byte prestigeLevel)
    {
        CharacterSelectController.CharacterName characterToShow = (CharacterSelectController.CharacterName)characterName;

        State toState = (State)toStateID;

        // Any state change on any tube cancels a running game-start countdown.
        if (characterSelectRoom.gameStartCountdown != null)
            characterSelectRoom.CancelCountdown();

        switch (toState)
        {
            case State.noPlayerAssigned: //Player leaves tube or right-clicks; player flying around outside waiting to join
                joinPanel.SetActive(true);
                infoPanel.ToggleInfoPanel(false);

                if (infoPanel.charactersInTube.Count > 0)
                {
                    foreach (CharacterModel characterModel in infoPanel.charactersInTube)
                        characterModel.gameObject.SetActive(false);
                }

                // The unassign sound plays only when leaving the choosing state; going straight
                // from confirmed to unassigned is silent.
                if (currentState == State.playerChoosingCharacter)
                    AudioController.I.PlayOneShot(playerUnassignedSound, transform);
                break;

            case State.playerChoosingCharacter: //Player shows up and can toggle through available characters
                joinPanel.SetActive(false);
                infoPanel.ToggleInfoPanel(true);

                // Only the move from an empty tube counts as joining: it builds the models if
                // needed, shows the requested character and plays the join sound.
                if (currentState == State.noPlayerAssigned) //First time joining
                {
                    if (infoPanel.charactersInTube.Count <= 0)
                        infoPanel.PopulateCharacters();
                    infoPanel.ShowCharacter(characterToShow, false, false);

                    AudioController.I.PlayOneShot(playerJoinedSound, transform);
                }
                else if (currentState == State.playerConfirmed)
                    AudioController.I.PlayOneShot(playerUnconfirmedSound, transform);

                // Coming back from confirmed clears the confirmed look; the info panel is toggled
                // on again after it.
                infoPanel.ToggleChoiceConfirmed(false);
                infoPanel.ToggleInfoPanel(true);

                // Re-shows the join prompt on every other tube that still has no player.
                for (int i = 0; i < characterSelectRoom.characterSelectionPanels.Length; i++)
                {
                    if (characterSelectRoom.characterSelectionPanels[i] != this && characterSelectRoom.characterSelectionPanels[i].currentState == State.noPlayerAssigned)
                    {
                        characterSelectRoom.characterSelectionPanels[i].joinPanel.SetActive(true);
                    }
                }
                break;

            case State.playerConfirmed: //Player right-clicks this character tube to "lock-in" their choice and get a random starting ship (if there's only one player, allows them to start the game)
                joinPanel.SetActive(false);

                // Confirming can arrive without a prior choosing state on this client, so the
                // models are built here too if the tube is empty.
                if (infoPanel.charactersInTube.Count <= 0)
                    infoPanel.PopulateCharacters();
                infoPanel.ShowCharacter(characterToShow, false, false);

                infoPanel.ToggleChoiceConfirmed(true);
                infoPanel.ToggleInfoPanel(true);

                AudioController.I.PlayOneShot(playerConfirmedSound, transform);
                // The confirmed character is written into the controller's choice array at this
                // tube's player index.
                CharacterSelectController.I.characterChoices[characterSelectionPlayerID] = characterToShow;
                break;

            default:
                Debug.LogError("Tube state not recognized");
                break;
        }

        // The nickname is only written while connected; offline the name text keeps whatever it
        // already held.
        if (NetworkingController.I.isConnected)
        {
            infoPanel.playerNameText.text = playerNickname;
        }

        if(prestigeLevel > 0 )
        {
            // Levels past the colour table use its last entry, e.g. level 7 with 5 prestige
            // colours uses index 4; level 0 hides the badge.
            if ((int)prestigeLevel >= AchievementController.I.playerLevel.prestigeColors.Length)
                prestigeLevel = (byte)(AchievementController.I.playerLevel.prestigeColors.Length - 1);

            infoPanel.prestigePanel.color = AchievementController.I.playerLevel.GetPrestigeColor(prestigeLevel);
            infoPanel.prestigeIcon.sprite = AchievementController.I.playerLevel.GetPrestigeSprite(prestigeLevel);
            infoPanel.prestigePanel.gameObject.SetActive(true);
        }
        else
        {
            infoPanel.prestigePanel.gameObject.SetActive(false);
        }

        // Set only after the switch and sounds, because those compare against the previous state.
        currentState = toState;

        characterSelectRoom.UpdateJoinPanelControllerPrompts();

        // The ready panel follows whether every tube is confirmed, rechecked after each change.
        bool allConfirmed = characterSelectRoom.CheckIfAllTubesConfirmed();
        characterSelectRoom.topPanel.ToggleReadyPanel(allConfirmed);
    }

    //Determines wether or not a player has been established in the character selection process already for the purposes of keeping the "Join Game" prompt up
    public bool CheckIfRewiredPlayerIsAlreadyInUse(Player player)
    {
        // Compares by reference against each tube's assigned player; passing null returns true
        // whenever any tube has no player.
        if (characterSelectRoom.characterSelectionPanels.Length > 0)
        {
            for (int i = 0; i < characterSelectRoom.characterSelectionPanels.Length; i++)
            {
                if (characterSelectRoom.characterSelectionPanels[i].assignedRewiredPlayer == player)
                    return true;
            }
        }

        return false;
    }

    public void InvitePlayer()
    {
        characterSelectRoom.InvitePlayer();
    }
}
