// Stand-in for Photon Realtime (Photon.Realtime): players, rooms and their custom properties, room options,
// typed lobbies, event options, client states, the callback interfaces and the in-process master server
// that holds the rooms created in this process. Nothing leaves the process.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        internal Room room;
        internal int number = -1;

        internal Player(bool isLocal) { IsLocal = isLocal; ActorNumber = -1; }

        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public string NickName { get; set; } = "";
        public string UserId { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool IsMasterClient { get { return room != null && room.MasterClientId == ActorNumber; } }

        /// <summary>Merges the values into CustomProperties (a null value removes its key); in a room the
        /// change is announced through OnPlayerPropertiesUpdate.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            Hashtable changed = Props.Merge(CustomProperties, propertiesToSet);
            if (changed == null) return false;
            if (room != null && room == PhotonNetwork.CurrentRoom)
                PhotonNetwork.Post(() => PhotonNetwork.Call<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(this, changed)));
            return true;
        }
    }

    /// <summary>A room as a lobby lists it.</summary>
    public class RoomInfo
    {
        internal string name;
        internal byte maxPlayers;
        internal bool isOpen = true, isVisible = true;
        internal int playerCount;
        internal Hashtable properties = new Hashtable();

        /// <summary>
        /// Nothing in this stub sets this. Photon sets it on lobby list entries for rooms that drop
        /// out of the list.
        /// </summary>
        public bool RemovedFromList;
        public string Name { get { return name; } }
        public virtual int PlayerCount { get { return playerCount; } }
        public byte MaxPlayers { get { return maxPlayers; } }
        public bool IsOpen { get { return isOpen; } }
        public bool IsVisible { get { return isVisible; } }
        public Hashtable CustomProperties { get { return properties; } }
    }

    /// <summary>The room the client is in; the in-process master server holds the same instance.</summary>
    public class Room : RoomInfo
    {
        internal string lobbyKey;
        internal string[] lobbyProperties;
        internal int nextActorNumber = 1;

        internal Room(string roomName, RoomOptions options, string lobby)
        {
            options = options ?? new RoomOptions();
            name = roomName;
            lobbyKey = lobby;
            maxPlayers = options.MaxPlayers;
            isOpen = options.IsOpen;
            isVisible = options.IsVisible;
            lobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0];
            if (options.CustomRoomProperties != null) Props.Merge(properties, options.CustomRoomProperties);
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }
        public override int PlayerCount { get { return Players.Count; } }
        /// <summary>
        /// These setters only store the value. Photon's setters also send the change to the server.
        /// </summary>
        public new bool IsOpen { get { return isOpen; } set { isOpen = value; } }
        public new bool IsVisible { get { return isVisible; } set { isVisible = value; } }

        public Player GetPlayer(int actorNumber)
        {
            Player player;
            return Players.TryGetValue(actorNumber, out player) ? player : null;
        }

        /// <summary>Merges the values into CustomProperties (a null value removes its key) and announces the
        /// change through OnRoomPropertiesUpdate.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            // The change reaches the local copy at once. In an online Photon room it is applied
            // only when the server's property event comes back.
            Hashtable changed = Props.Merge(properties, propertiesToSet);
            if (changed == null) return false;
            if (this == PhotonNetwork.CurrentRoom)
                PhotonNetwork.Post(() => PhotonNetwork.Call<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed)));
            return true;
        }

        internal bool IsFull { get { return maxPlayers > 0 && Players.Count >= maxPlayers; } }

        internal void Add(Player player)
        {
            player.ActorNumber = nextActorNumber++;
            player.room = this;
            Players[player.ActorNumber] = player;
            if (GetPlayer(MasterClientId) == null) MasterClientId = player.ActorNumber;
            int n = 0;
            while (Players.Values.Any(p => p != player && p.number == n)) n++;
            player.number = n;
        }

        internal void Remove(Player player)
        {
            Players.Remove(player.ActorNumber);
            if (MasterClientId == player.ActorNumber) MasterClientId = Players.Count == 0 ? 0 : Players.Keys.Min();
            if (player.IsLocal) { player.room = null; player.ActorNumber = -1; player.number = -1; }
        }

        /// <summary>The lobby's view of this room: only the properties listed for the lobby.</summary>
        internal RoomInfo ListEntry()
        {
            var info = new RoomInfo { name = name, maxPlayers = maxPlayers, isOpen = isOpen, isVisible = isVisible, playerCount = Players.Count };
            foreach (string key in lobbyProperties)
                if (properties.ContainsKey(key)) info.properties[key] = properties[key];
            return info;
        }
    }

    public class RoomOptions
    {
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
        public bool IsVisible { get; set; } = true;
        public bool IsOpen { get; set; } = true;
    }

    public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby(string.Empty, LobbyType.Default);
        public string Name;
        public LobbyType Type;

        public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }

        internal bool IsDefault { get { return string.IsNullOrEmpty(Name); } }
        internal string Key { get { return (Name ?? "") + "/" + Type; } }
    }

    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    public class RaiseEventOptions
    {
        /// <summary>Others: the sender does not get its own event back.</summary>
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public ReceiverGroup Receivers;
    }

    /// <summary>
    /// Photon's ClientState has more states, such as Authenticating and ConnectingToNameServer.
    /// This stub lists only these.
    /// </summary>
    public enum ClientState
    {
        PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, JoiningLobby, JoinedLobby,
        ConnectingToGameServer, Joined, Leaving, Disconnecting, Disconnected
    }

    /// <summary>
    /// Photon names many more causes, such as ServerTimeout and ClientTimeout. Only these two exist
    /// here.
    /// </summary>
    public enum DisconnectCause { None, DisconnectByClientLogic }

    public class AppSettings
    {
        public string AppIdChat = "";
        public string AppVersion = "";
        public string FixedRegion;
        public string Server;
        public int Port;
        public ConnectionProtocol Protocol = ConnectionProtocol.Udp;
        public bool EnableProtocolFallback = true;
        public DebugLevel NetworkLogging = DebugLevel.ERROR;
        public bool IsBestRegion { get { return string.IsNullOrEmpty(FixedRegion); } }
        public bool IsDefaultNameServer { get { return string.IsNullOrEmpty(Server); } }
    }

    /// <summary>The client's event channel: every event that reaches this client.</summary>
    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;
        internal void OnEvent(EventData data) { EventReceived?.Invoke(data); }
        internal void Clear() { EventReceived = null; }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    internal static class Props
    {
        /// <summary>Merges the string keys of changes into target, a null value removing its key. Returns a
        /// copy of what was set, or null when there was nothing to set.</summary>
        internal static Hashtable Merge(Hashtable target, Hashtable changes)
        {
            if (changes == null || changes.Count == 0) return null;
            var set = new Hashtable();
            foreach (var pair in changes)
            {
                if (!(pair.Key is string)) continue;
                set[pair.Key] = pair.Value;
                if (pair.Value == null) target.Remove(pair.Key); else target[pair.Key] = pair.Value;
            }
            return set.Count == 0 ? null : set;
        }
    }

    /// <summary>The master server in this process: the rooms created here, each in the lobby it was created in.
    /// A room is closed when its last player leaves.</summary>
    internal static class MasterServer
    {
        internal static readonly Dictionary<string, Room> Rooms = new Dictionary<string, Room>();
        static int s_generated;

        internal static string NewRoomName()
        {
            string name;
            // Names come from a counter kept for the whole process, so the first is room-000001.
            // Photon's server picks the name itself when none is given.
            do { name = "room-" + (++s_generated).ToString("x6"); } while (Rooms.ContainsKey(name));
            return name;
        }

        internal static List<RoomInfo> RoomList(string lobbyKey)
        {
            return Rooms.Values.Where(r => r.lobbyKey == lobbyKey && r.isVisible).Select(r => r.ListEntry()).ToList();
        }

        internal static void Leave(Room room, Player player)
        {
            room.Remove(player);
            if (room.Players.Count == 0 && Rooms.TryGetValue(room.Name, out Room held) && held == room) Rooms.Remove(room.Name);
        }

        internal static void Clear() { Rooms.Clear(); s_generated = 0; }
    }
}
