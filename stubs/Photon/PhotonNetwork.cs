// Stand-in for Photon PUN 2 (PhotonNetwork): in-process, no server is reached. Offline mode as PUN has it, and
// "online" against the in-process master server (Photon.Realtime.MasterServer) holding lobbies and the rooms
// created in this process. Operations return at once; their callbacks come at the start of a later frame
// (UnityEngine.EngineLoop.BeforeUpdate), to every registered callback target.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public interface IPunPrefabPool
    {
        /// <summary>Returns an inactive instance; PUN activates it after setting up its PhotonViews.</summary>
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    /// <summary>The prefabs PUN can instantiate, by name (filled by the game).</summary>
    public class DefaultPool : IPunPrefabPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            GameObject prefab;
            // Only the ResourceCache is searched in this stub. PUN's DefaultPool falls back to
            // Resources.Load for a name missing from the cache and adds what it finds; here a
            // missing name gives null at once.
            if (!ResourceCache.TryGetValue(prefabId, out prefab) || prefab == null)
            {
                Debug.LogError("DefaultPool failed to load \"" + prefabId + "\". Make sure it's in the ResourceCache.");
                return null;
            }
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            GameObject instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
            if (wasActive) prefab.SetActive(true);
            return instance;
        }

        public void Destroy(GameObject gameObject) { UnityEngine.Object.Destroy(gameObject); }
    }

    public static class PhotonNetwork
    {
        const short GameIdAlreadyExists = 32766, GameFull = 32765, GameClosed = 32764, NoRandomMatchFound = 32760, GameDoesNotExist = 32758;

        public static ServerSettings PhotonServerSettings = new ServerSettings();
        public static readonly LoadBalancingClient NetworkingClient = new LoadBalancingClient();

        static readonly List<object> s_targets = new List<object>();
        static readonly Queue<Action> s_posted = new Queue<Action>();
        static Player s_localPlayer;
        static Room s_room;
        static TypedLobby s_lobby;
        static ClientState s_state;
        static bool s_offline, s_queueRunning, s_loadingLevel;
        static float s_levelProgress;
        static IPunPrefabPool s_pool;

        static PhotonNetwork()
        {
            Clear();
            EngineLoop.Resetting += Clear;
        }

        static void Clear()
        {
            EngineLoop.BeforeUpdate -= Pump;
            EngineLoop.BeforeUpdate += Pump;
            SceneManager.sceneLoaded -= SceneLoaded;
            SceneManager.sceneLoaded += SceneLoaded;
            s_targets.Clear();
            s_posted.Clear();
            NetworkingClient.Clear();
            MasterServer.Clear();
            PhotonServerSettings = new ServerSettings();
            s_localPlayer = new Player(true);
            s_room = null;
            s_lobby = null;
            s_state = ClientState.PeerCreated;
            s_offline = false;
            s_queueRunning = true;
            s_levelProgress = 0f;
            s_loadingLevel = false;
            s_pool = new DefaultPool();
        }

        // ---- callbacks ----

        internal static void Post(Action action) { s_posted.Enqueue(action); }

        /// <summary>Runs what was posted before this frame; what those post in turn runs in the next frame.
        /// Online, nothing runs while the message queue is paused.</summary>
        static void Pump()
        {
            for (int n = s_posted.Count; n > 0 && s_posted.Count > 0 && (s_queueRunning || s_offline); n--) s_posted.Dequeue()();
        }

        internal static void Call<T>(Action<T> callback) where T : class
        {
            foreach (object target in s_targets.ToArray())
            {
                var t = target as T;
                if (t == null || (target is UnityEngine.Object o && o == null) || !s_targets.Any(x => ReferenceEquals(x, target))) continue;
                try { callback(t); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !s_targets.Any(x => ReferenceEquals(x, target))) s_targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) { s_targets.RemoveAll(x => ReferenceEquals(x, target)); }

        // ---- state ----

        public static bool OfflineMode
        {
            get { return s_offline; }
            set
            {
                if (value == s_offline) return;
                if (value && IsOnline)
                {
                    Debug.LogError("Can't start OFFLINE mode while connected!");
                    return;
                }
                if (value)
                {
                    s_offline = true;
                    Post(() => Call<IConnectionCallbacks>(t => t.OnConnectedToMaster()));
                }
                else
                {
                    bool wasInRoom = s_room != null;
                    LeaveCurrentRoom();
                    s_offline = false;
                    s_state = ClientState.Disconnected;
                    if (wasInRoom) Post(() => Call<IMatchmakingCallbacks>(t => t.OnLeftRoom()));
                }
            }
        }

        static bool IsOnline { get { return s_state != ClientState.PeerCreated && s_state != ClientState.Disconnected; } }
        static bool OnMaster { get { return !s_offline && (s_state == ClientState.ConnectedToMasterServer || s_state == ClientState.JoinedLobby); } }

        public static ClientState NetworkClientState
        {
            get
            {
                if (s_offline) return s_room != null ? ClientState.Joined : ClientState.ConnectedToMasterServer;
                return s_state;
            }
        }

        public static bool IsConnected { get { return s_offline || IsOnline; } }
        public static bool IsConnectedAndReady
        {
            get
            {
                ClientState state = NetworkClientState;
                return IsConnected && (state == ClientState.ConnectedToMasterServer || state == ClientState.JoinedLobby || state == ClientState.Joined);
            }
        }
        public static bool InRoom { get { return NetworkClientState == ClientState.Joined; } }
        public static Room CurrentRoom { get { return s_room; } }
        public static TypedLobby CurrentLobby { get { return s_lobby; } }
        public static Player LocalPlayer { get { return s_localPlayer; } }
        public static bool IsMasterClient { get { return s_offline || (s_room != null && s_room.MasterClientId == s_localPlayer.ActorNumber); } }
        public static Player MasterClient { get { return s_offline ? s_localPlayer : s_room?.GetPlayer(s_room.MasterClientId); } }
        public static Player[] PlayerList
        {
            get { return s_room == null ? new Player[0] : s_room.Players.Values.OrderBy(p => p.ActorNumber).ToArray(); }
        }
        public static int CountOfRooms { get { return s_offline ? 0 : MasterServer.Rooms.Count; } }
        /// <summary>
        /// A fixed value in this stub: 1 while online, else 0. In PUN this count is reported by the
        /// master server for every player of the application.
        /// </summary>
        public static int CountOfPlayers { get { return IsOnline ? 1 : 0; } }
        public static string AppVersion { get { return PhotonServerSettings.AppSettings.AppVersion; } }
        public static IPunPrefabPool PrefabPool { get { return s_pool; } set { s_pool = value; } }

        /// <summary>While false (online), incoming results and events wait.</summary>
        public static bool IsMessageQueueRunning { get { return s_queueRunning; } set { s_queueRunning = value; } }

        // ---- connection ----

        public static bool ConnectUsingSettings()
        {
            if (s_offline)
            {
                OfflineMode = false;
                Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
            }
            if (IsOnline)
            {
                Debug.LogError("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + s_state);
                return false;
            }
            // The app id, region, server and protocol in PhotonServerSettings are not read here;
            // any settings connect. PUN uses them to reach its servers.
            s_state = ClientState.ConnectingToMasterServer;
            Post(() =>
            {
                if (s_state != ClientState.ConnectingToMasterServer) return;
                if (s_localPlayer.UserId == null) s_localPlayer.UserId = Guid.NewGuid().ToString();
                Call<IConnectionCallbacks>(t => t.OnConnected());
                ArriveOnMaster();
            });
            return true;
        }

        static void ArriveOnMaster()
        {
            if (s_state != ClientState.ConnectingToMasterServer) return;
            s_state = ClientState.ConnectedToMasterServer;
            Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
        }

        public static void Disconnect()
        {
            if (s_offline)
            {
                bool wasInRoom = s_room != null;
                LeaveCurrentRoom();
                s_offline = false;
                s_state = ClientState.Disconnected;
                Post(() =>
                {
                    if (wasInRoom) Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                    Call<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
                });
                return;
            }
            if (!IsOnline || s_state == ClientState.Disconnecting) return;
            s_state = ClientState.Disconnecting;
            Post(() =>
            {
                bool wasInRoom = s_room != null;
                LeaveCurrentRoom();
                s_lobby = null;
                s_state = ClientState.Disconnected;
                if (wasInRoom) Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Call<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        public static bool JoinLobby(TypedLobby typedLobby)
        {
            if (!OnMaster)
            {
                Debug.LogError("JoinLobby() failed. Can only join a lobby when connected to the Master Server. Current state: " + NetworkClientState);
                return false;
            }
            s_lobby = typedLobby ?? TypedLobby.Default;
            s_state = ClientState.JoiningLobby;
            Post(() =>
            {
                if (s_state != ClientState.JoiningLobby) return;
                s_state = ClientState.JoinedLobby;
                List<RoomInfo> list = MasterServer.RoomList(s_lobby.Key);
                Call<ILobbyCallbacks>(t => t.OnJoinedLobby());
                Call<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
            });
            return true;
        }

        // ---- matchmaking ----

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            return Matchmake("CreateRoom", roomName, roomOptions, typedLobby, true, false);
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            return Matchmake("JoinOrCreateRoom", roomName, roomOptions, typedLobby, true, true);
        }

        public static bool JoinRoom(string roomName)
        {
            if (!s_offline && string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinRoom failed. A roomname is required.");
                return false;
            }
            return Matchmake("JoinRoom", roomName, null, null, false, true);
        }

        public static bool JoinRandomRoom() { return Matchmake("JoinRandomRoom", null, null, null, false, false); }

        /// <summary>create: a new room may be made; join: an existing one of that name may be entered
        /// (neither: join a random room).</summary>
        static bool Matchmake(string op, string roomName, RoomOptions options, TypedLobby typedLobby, bool create, bool join)
        {
            if (s_offline)
            {
                if (s_room != null)
                {
                    Debug.LogError(op + " failed. In offline mode you still have to leave a room to enter another.");
                    return false;
                }
                EnterRoom(new Room(string.IsNullOrEmpty(roomName) ? MasterServer.NewRoomName() : roomName, options, null), create || !join);
                return true;
            }
            if (!OnMaster)
            {
                Debug.LogError(op + " failed. Client is not on the Master Server or not yet ready to call operations. Current state: " + s_state);
                return false;
            }
            ClientState before = s_state;
            string lobbyKey = (typedLobby == null || typedLobby.IsDefault) && s_lobby != null ? s_lobby.Key : (typedLobby ?? TypedLobby.Default).Key;
            s_state = ClientState.ConnectingToGameServer;
            Post(() =>
            {
                if (s_state != ClientState.ConnectingToGameServer) return;
                Room room;
                if (!create && !join)
                {
                    room = MasterServer.Rooms.Values.FirstOrDefault(r => r.lobbyKey == lobbyKey && r.isOpen && r.isVisible && !r.IsFull);
                    if (room == null) { Fail(before, t => t.OnJoinRandomFailed(NoRandomMatchFound, "No match found")); return; }
                    EnterRoom(room, false);
                }
                else if (roomName != null && MasterServer.Rooms.TryGetValue(roomName, out room))
                {
                    if (!join) Fail(before, t => t.OnCreateRoomFailed(GameIdAlreadyExists, "A game with the specified id already exist."));
                    else if (!room.isOpen) Fail(before, t => t.OnJoinRoomFailed(GameClosed, "Game closed"));
                    else if (room.IsFull) Fail(before, t => t.OnJoinRoomFailed(GameFull, "Game full"));
                    else EnterRoom(room, false);
                }
                else if (!create) Fail(before, t => t.OnJoinRoomFailed(GameDoesNotExist, "Game does not exist"));
                else
                {
                    room = new Room(string.IsNullOrEmpty(roomName) ? MasterServer.NewRoomName() : roomName, options, lobbyKey);
                    MasterServer.Rooms[room.Name] = room;
                    EnterRoom(room, true);
                }
            });
            return true;
        }

        static void Fail(ClientState back, Action<IMatchmakingCallbacks> callback)
        {
            s_state = back;
            Call(callback);
        }

        /// <summary>Puts the local player in the room: offline at once with the callbacks in the next frame,
        /// online (already a posted result) with the callbacks now.</summary>
        static void EnterRoom(Room room, bool created)
        {
            s_room = room;
            room.Add(s_localPlayer);
            if (!s_offline) s_state = ClientState.Joined;
            Action callbacks = () =>
            {
                if (created) Call<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
                Call<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
            };
            if (s_offline) Post(callbacks); else callbacks();
        }

        static void LeaveCurrentRoom()
        {
            if (s_room == null) return;
            foreach (PhotonView view in PhotonView.AllViews().Where(v => v.isRuntimeInstantiated))
            {
                view.Unregister();
                s_pool.Destroy(view.gameObject);
            }
            MasterServer.Leave(s_room, s_localPlayer);
            s_room = null;
        }

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            // becomeInactive is ignored in this stub and the player always leaves for good. In
            // PUN, true lets the player stay in the room as inactive so they can rejoin while the
            // room's player time to live lasts.
            if (s_room == null || (!s_offline && s_state != ClientState.Joined))
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: not in a room. Current state: " + NetworkClientState);
                return false;
            }
            if (s_offline)
            {
                LeaveCurrentRoom();
                Post(() =>
                {
                    Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                    Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                });
                return true;
            }
            s_state = ClientState.Leaving;
            Post(() =>
            {
                if (s_state != ClientState.Leaving) return;
                LeaveCurrentRoom();
                s_state = ClientState.ConnectingToMasterServer;
                Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Post(ArriveOnMaster);
            });
            return true;
        }

        // ---- events ----

        /// <summary>Sends an event to the receivers in the room. The only client here is this one, so it
        /// gets the event only when the receivers include it (All, or MasterClient while master).</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom || eventCode >= 200)
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room and the event code is less than 200 (0..199).");
                return false;
            }
            // Only Receivers is read from the options. The send options are ignored here, while
            // PUN uses them to choose reliable or unreliable delivery.
            ReceiverGroup receivers = (raiseEventOptions ?? RaiseEventOptions.Default).Receivers;
            if (receivers == ReceiverGroup.All || (receivers == ReceiverGroup.MasterClient && IsMasterClient))
            {
                var data = new EventData(eventCode, eventContent);
                if (s_offline) DeliverEvent(data); else Post(() => DeliverEvent(data));
            }
            return true;
        }

        static void DeliverEvent(EventData data)
        {
            NetworkingClient.OnEvent(data);
            Call<IOnEventCallback>(t => t.OnEvent(data));
        }

        // ---- networked objects ----

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current state: " + NetworkClientState);
                return null;
            }
            // The group argument is not used in this stub; PUN puts the new object's views in that
            // interest group.
            return NetworkInstantiate(prefabName, position, rotation, data, s_localPlayer.ActorNumber);
        }

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom || !IsMasterClient)
            {
                Debug.LogError("Failed to InstantiateRoomObject prefab: " + prefabName + ". Client should be in a room and the Master Client. Current state: " + NetworkClientState);
                return null;
            }
            return NetworkInstantiate(prefabName, position, rotation, data, 0);
        }

        /// <summary>Clones the prefab (inactive), gives each of its PhotonViews an id, the owner and the data,
        /// activates it, then calls OnPhotonInstantiate on the root's components.</summary>
        static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, int owner)
        {
            GameObject go = s_pool.Instantiate(prefabName, position, rotation);
            if (go == null) return null;
            PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
            if (views.Length == 0)
            {
                Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
                s_pool.Destroy(go);
                return null;
            }
            foreach (PhotonView view in views)
            {
                view.OwnerActorNr = owner;
                view.InstantiationData = data;
                view.isRuntimeInstantiated = true;
                view.ViewID = PhotonView.AllocateId(owner);
            }
            if (!go.activeSelf) go.SetActive(true);
            var info = new PhotonMessageInfo(views[0]);
            foreach (IPunInstantiateMagicCallback callback in go.GetComponents<IPunInstantiateMagicCallback>())
                callback.OnPhotonInstantiate(info);
            return go;
        }

        /// <summary>Destroys a networked object and removes its views (in a room: only by its controller or the
        /// Master Client).</summary>
        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null) return;
            PhotonView[] views = targetGo.GetComponentsInChildren<PhotonView>(true);
            if (views.Length == 0)
            {
                Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
                return;
            }
            if (InRoom && !views[0].IsMine && !IsMasterClient)
            {
                Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + views[0]);
                return;
            }
            foreach (PhotonView view in views) view.Unregister();
            s_pool.Destroy(targetGo);
        }

        public static void Destroy(PhotonView targetView) { if (targetView != null) Destroy(targetView.gameObject); }

        // ---- levels ----

        /// <summary>Loads the scene through the SceneManager; incoming messages pause until it is loaded.</summary>
        public static void LoadLevel(string levelName)
        {
            // PUN loads the level with SceneManager.LoadSceneAsync, and LevelLoadingProgress
            // follows that operation. This stub calls the synchronous LoadScene, so the progress
            // stays 0 until SceneLoaded sets it to 1.
            s_levelProgress = 0f;
            s_loadingLevel = true;
            s_queueRunning = false;
            SceneManager.LoadScene(levelName);
        }

        public static float LevelLoadingProgress { get { return s_levelProgress; } }

        static void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (!s_loadingLevel) return;
            s_loadingLevel = false;
            s_levelProgress = 1f;
            s_queueRunning = true;
        }
    }
}
