// Stand-in for Steamworks.NET and its SteamManager script: the Steam client is not running.
// SteamManager.Initialized is false, so the game takes its non-Steam paths; every Steam call
// answers failure, empty or zero, and no callback fires.
using UnityEngine;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1 }
    public enum ELobbyType { k_ELobbyTypeFriendsOnly = 1 }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
    }

    public struct SteamAPICall_t { }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public string m_rgchConnect;
    }

    // A registration for Steam callbacks of type T; with no Steam client none is ever dispatched.
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate func;
        Callback(DispatchDelegate func) { this.func = func; }

        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() { return ""; }
        public static int GetLaunchCommandLine(out string pszCommandLine, int cubCommandLine) { pszCommandLine = ""; return 0; }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() { return ""; }
        public static void ActivateGameOverlayInviteDialogConnectString(string pchConnectString) { }
    }

    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) { return new SteamAPICall_t(); }
        public static void LeaveLobby(CSteamID steamIDLobby) { }
        public static bool RequestLobbyData(CSteamID steamIDLobby) { return false; }
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) { return ""; }
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) { return false; }
    }

    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName) { return false; }
        public static bool ClearAchievement(string pchName) { return false; }
        public static bool SetStat(string pchName, int nData) { return false; }
        public static bool StoreStats() { return false; }
    }
}

// The script that starts the Steam API when its GameObject wakes; the Steam client is absent, so it never initialises.
public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return false; } }
}
