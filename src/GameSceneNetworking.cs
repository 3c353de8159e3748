/*
 * Makes the game scene wait for every player and then spawn their characters. Each client sets
 * "inGameScene" a few frames after Start and clears it on disable. WaitThenStartGame polls until
 * that flag is set for all players, then spawns the local character at a start point chosen by
 * player number, loads ship state and starts the mission. When someone leaves, their HUD panel is
 * hidden, a notice is shown, and the master client spawns a bot crew member once their character
 * is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon;
using Photon.Realtime;
using Photon.Pun.UtilityScripts;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameSceneNetworking : MonoBehaviourPunCallbacks
{
    [Tooltip("How many frames after 'Start' function before game considers players to be in game scene")]
    [SerializeField]
    int framesToWaitBeforeInGameScene = 5;

    [Header("Player Disconnect")]
    [SerializeField]
    bool replaceDisconnectedPlayersWithBots = true;

    GameSceneVariables variables;
    Hashtable customProperties = new Hashtable();

    /// <summary>
    /// InstantiatePlayer needs these variables, so they are fetched in Awake, before any Start
    /// coroutine can call it.
    /// </summary>
    void Awake()
    {
        variables = GetComponent<GameSceneVariables>();
    }

    void Start()
    {
        StartCoroutine(SetInGameSceneAfterAFewFrames());
    }

    /// <summary>
    /// Yields one frame per loop; with the default of 5, the flag is published on the sixth frame
    /// after Start, or on the first step if the count is 0 or less.
    /// </summary>
    IEnumerator SetInGameSceneAfterAFewFrames()
    {
        for(int i = 0; i < framesToWaitBeforeInGameScene; i++)
        {
            yield return null;
        }

        customProperties["inGameScene"] = true;
        // This key is sent in the same update and stays in the reused table, so OnDisable sends it
        // again along with "inGameScene" = false.
        customProperties["dialogueChoicesReady"] = false;

        // Inform networkingController of in game scene
        PhotonNetwork.LocalPlayer.SetCustomProperties(customProperties);
    }

    public void StartGameOnceEveryoneIsInGameScene(CharacterSelectController.CharacterName characterNameForLocalPlayer)
    {
        StartCoroutine(WaitThenStartGame(characterNameForLocalPlayer));
    }

    // Wait to spawn players in game scene if not
    IEnumerator WaitThenStartGame(CharacterSelectController.CharacterName characterNameForLocalPlayer)
    {
        WaitForSeconds wait = new WaitForSeconds(.5f);

        // The two loops reuse one half-second wait object and keep this panel visible until the
        // game starts.
        GameController.I.variables.waitingForPlayersPanel.SetActive(true);

        // First make sure we're using master and are connected to a room
        while (!PhotonNetwork.IsConnected || PhotonNetwork.CurrentRoom == null || PhotonNetwork.PlayerList == null)
        {
            yield return wait;
        }

        // Then make sure that each player has set bool to true
        while (!NetworkingController.I.CheckBoolIsTrueForAllPlayers("inGameScene"))
        {
            yield return wait;
        }

        GameController.I.variables.waitingForPlayersPanel.SetActive(false);

        // The local character is spawned before the ship state is loaded and before the mission
        // starts.
        InstantiatePlayer(characterNameForLocalPlayer);
        GameController.I.playerShipC.LoadShipState();
        GameController.I.missionC.StartGame();
        yield return null;
    }

    public void InstantiatePlayer(CharacterSelectController.CharacterName characterName)
    {
        // Default slot is the current active player count. Online, a valid player number takes its
        // place, e.g. player number 2 spawns at playerStartingPositions[2].
        int startingPosIndex = variables.activePlayerCount;
        if (!PhotonNetwork.IsConnected)
        {
            // Unconnected play switches to offline mode and joins a random room, which offline
            // mode creates locally, so PhotonNetwork.Instantiate has a room to spawn into.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.LeaveRoom(true);
            PhotonNetwork.JoinRandomRoom();
        }
        else if (!PhotonNetwork.OfflineMode)
        {
            int playerNumber = PhotonNetwork.LocalPlayer.GetPlayerNumber();
            if (playerNumber >= 0)
            {
                startingPosIndex = playerNumber;
            }
        }
        
        // PhotonNetwork.Instantiate takes the prefab by name, so only the name of the chosen
        // character prefab is passed.
        PhotonNetwork.Instantiate(CharacterSelectController.I.GetCharacterPlayerPrefab(characterName).name, variables.playerStartingPositions[startingPosIndex].position, variables.playerStartingPositions[startingPosIndex].rotation);
    }

    /// <summary>
    /// Uses the first entry of characterChoices when the local player has no "characterName"
    /// property.
    /// </summary>
    public CharacterSelectController.CharacterName GetNetworkedCharacterName()
    {
        CharacterSelectController.CharacterName characterName = CharacterSelectController.I.characterChoices[0];
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("characterName"))
        {
            characterName = (CharacterSelectController.CharacterName)PhotonNetwork.LocalPlayer.CustomProperties["characterName"];
        }

        return characterName;
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);
        // Unlike the character select screen, the disconnect canvas is always shown here.
        NetworkingController.I.disconnectCanvas.ToggleDisconnectCanvas(true, cause.ToString());
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);

        // Deactivate this player from hud
        for(int i = 0; i < GameController.I.variables.hud.playerPanels.Length; i++)
        {
            // Panels are matched to the leaving player by nickname, ignoring case; every match is
            // hidden.
            if (GameController.I.variables.hud.playerPanels[i].nameText.text.ToUpper() == otherPlayer.NickName.ToUpper())
            {
                GameController.I.variables.hud.playerPanels[i].gameObject.SetActive(false);
            }
        }

        // Replace their body with a bot if active
        if (PhotonNetwork.IsMasterClient && !GameController.I.gameHasEnded)
        {
            StartCoroutine(ReplacePlayerWithBot(otherPlayer));
        }

        if (!GameController.I.gameHasEnded)
        {
            NetworkingController.I.playerLeftCanvas.TogglePlayerLeftCanvas(true, otherPlayer.NickName);
        }
    }

    IEnumerator ReplacePlayerWithBot(Player otherPlayer)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // Wait until the player's character is gone or timeout
            int safety = 0;
            while (OtherPlayerCharacterActive(otherPlayer) && safety < 10)
            {
                safety++;
                yield return new WaitForSeconds(1f);
            }

            // Each link is null-checked because the scene may be shutting down while the coroutine
            // waits.
            if (GameController.I != null && GameController.I.variables != null && GameController.I.variables.playerShip != null)
            {
                ShipCrewController shipCrew = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
                if (shipCrew)
                {
                    shipCrew.SpawnCrewMember(null, true, null);
                }
            }
        }
    }

    /// <summary>
    /// True while any entry in the players array has a PhotonView owned by the given player; false
    /// when GameController or its variables are missing.
    /// </summary>
    bool OtherPlayerCharacterActive(Player otherPlayer)
    {
        if (GameController.I == null || GameController.I.variables == null)
        {
            return false;
        }
        bool foundActive = false;
        for (int i = 0; i < GameController.I.variables.players.Length; i++)
        {
            if (GameController.I.variables.players[i] != null && GameController.I.variables.players[i].photonView != null && GameController.I.variables.players[i].photonView.Owner == otherPlayer)
            {
                foundActive = true;
                break;
            }
        }
        return (foundActive);
    }

    /// <summary>
    /// Only logs the detection, and only while NetworkingController reports a connection.
    /// </summary>
    public void DisconnectFromSpeedHack()
    {
        if (!NetworkingController.I.isConnected)
        {
            return;
        }

        Debug.LogError("Anticheat: speed hack");
    }

    /// <summary>
    /// Same pattern as above: logs only while connected.
    /// </summary>
    public void DisconnectFromObscuredVariables()
    {
        if (!NetworkingController.I.isConnected)
        {
            return;
        }

        Debug.LogError("Anticheat: user trying to edit obscured variables");
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Clears the flag so other clients' all-players check no longer counts this player as in
        // the game scene.
        customProperties["inGameScene"] = false;
        PhotonNetwork.LocalPlayer.SetCustomProperties(customProperties);
    }
}
