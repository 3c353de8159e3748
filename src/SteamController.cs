using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.Android;

/// <summary>
/// Start and the lobby methods call into Steam statics, and every public entry bails out early when
/// SteamManager failed to initialise, so the game still runs without Steam.
/// </summary>
[RequireComponent(typeof(SteamManager))]
public class SteamController : MonoBehaviour
{
    #region DATA AND REFERENCES

    //Data
    string hostAddressKey = "hostAddress";
    /// <summary>
    /// An empty name means we are not in a Steam lobby; LeaveSteamLobby uses it to decide whether
    /// currentLobby is valid.
    /// </summary>
    string currentLobbyName = "";

    //Steam API
    private Callback<LobbyCreated_t> lobbyCreated;
    private Callback<GameRichPresenceJoinRequested_t> gameRichPresenceJoinRequested;
    private Callback<GameLobbyJoinRequested_t> gameLobbyJoinRequested;
    /// <summary>
    /// Holds the running lobby-data poll so a second join request can stop it before starting
    /// another.
    /// </summary>
    IEnumerator joinLobbyCo;
    CSteamID currentLobby;

    #endregion

    #region GENERAL

    void Start()
    {
        if (!SteamManager.Initialized) { return; }

        // The Callback handles must be kept in fields; if they were locals the registrations could
        // be collected and the handlers would stop firing.
        lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        gameRichPresenceJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequested);
        gameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);

        //Connect to lobby that the player clicked on in Steam friends list
        string connectString;
        // A non-empty launch command line means the game was started from a friend's invite, and
        // it holds the room name to join. 260 is the buffer size passed to Steam.
        if (SteamApps.GetLaunchCommandLine(out connectString, 260) > 0)
        {
            if (connectString != "")
            {
                NetworkingController.I.ConnectThenJoinSpecificRoom(connectString);
            }
        }
    }

    #endregion

    #region LOBBY MANAGEMENT

    public void CreateSteamLobby()
    {
        if (!SteamManager.Initialized) { return; }
        // Offline mode has no shared room, so there is nothing to invite friends into.
        if (PhotonNetwork.OfflineMode) { return; }

        // Only one lobby is tracked, so any previous one is left first, otherwise its ID would be
        // overwritten and never left.
        LeaveSteamLobby();

        // Friends-only with at most 4 members; the result arrives asynchronously in
        // OnLobbyCreated.
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 4);
    }

    public void LeaveSteamLobby()
    {
        //Leave lobby if we're currently in one
        if (!SteamManager.Initialized) { return; }

        if (currentLobbyName != "")
        {
            SteamMatchmaking.LeaveLobby(currentLobby);
            currentLobbyName = "";
        }
    }

    public void OpenFriendsOverlay()
    {
        if (!SteamManager.Initialized) { return; }
        if (PhotonNetwork.OfflineMode) { return; }

        // The Photon room name is sent as the connect string; an accepting friend gets it back in
        // OnGameRichPresenceJoinRequested or on the launch command line.
        SteamFriends.ActivateGameOverlayInviteDialogConnectString(PhotonNetwork.CurrentRoom.Name);
    }

    #region CALLBACKS

    private void OnLobbyCreated(LobbyCreated_t callback)
    {
        if (callback.m_eResult != EResult.k_EResultOK)
        {
            Debug.LogWarning("Failed to create Steam lobby");
            return;
        }

        //Save curr lobby name and string
        currentLobby = new CSteamID(callback.m_ulSteamIDLobby);
        // The lobby ID as a string only marks that we are in a lobby; the CSteamID itself is what
        // LeaveLobby uses.
        currentLobbyName = currentLobby.m_SteamID.ToString();

        //Store the room name we want to join next - the interface will send this to us when someone accepts an invite
        string connectString = PhotonNetwork.CurrentRoom.Name;
        // Joiners read this key in GetLobbyData to find the Photon room, so the key must match on
        // both sides.
        SteamMatchmaking.SetLobbyData(currentLobby, hostAddressKey, connectString.ToString());
    }

    //Callback for when someone accepts an invite through the friend interface
    private void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t callback)
    {
        string connectString = callback.m_rgchConnect;

        //If we are not connected to a room, connect to the room provided
        if (PhotonNetwork.CurrentRoom == null)
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                // Already connected to the Photon server, so join the room directly; otherwise
                // connect first and then join.
                PhotonNetwork.JoinRoom(connectString);
            }
            else
            {
                NetworkingController.I.ConnectThenJoinSpecificRoom(connectString);
            }
        }
    }

    //Callback for when user clicks on Join button
    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t callback)
    {
        // Stop any earlier poll so that two joins cannot race.
        if (joinLobbyCo != null) { StopCoroutine(joinLobbyCo); }
        joinLobbyCo = GetLobbyData(callback);

        StartCoroutine(joinLobbyCo);
    }

    IEnumerator GetLobbyData(GameLobbyJoinRequested_t callback)
    {
        // Lobby data arrives asynchronously after this request, so the first read may return an
        // empty string and polling follows.
        SteamMatchmaking.RequestLobbyData(callback.m_steamIDLobby);
        string lobbyRoomName = SteamMatchmaking.GetLobbyData(callback.m_steamIDLobby, hostAddressKey);

        //Get the room name data from Steam lobby
        int safety = 0;
        // Polls once a second for at most 10 tries, about 10 seconds, then goes on with whatever
        // it has.
        while (lobbyRoomName == "" && safety < 10)
        {
            yield return new WaitForSeconds(1);

            lobbyRoomName = SteamMatchmaking.GetLobbyData(callback.m_steamIDLobby, hostAddressKey);
            safety++;
        }
        // Join is still attempted after a timeout, with an empty room name.
        if (safety >= 10)
        {
            Debug.LogError("Couldn't get roomID from lobby data, quitting loop");
        }

        //If we are not connected to the room, join it
        if (PhotonNetwork.CurrentRoom == null) 
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                PhotonNetwork.JoinRoom(lobbyRoomName);
            }
            else
            {
                NetworkingController.I.ConnectThenJoinSpecificRoom(lobbyRoomName);
            }
        }
        // Cleared so the next request does not stop a coroutine that has already finished.
        joinLobbyCo = null;
    }

    #endregion

    #endregion
}
