// Stand-in for Photon PUN 2 (PhotonView, MonoBehaviourPun, MonoBehaviourPunCallbacks, RPCs, player numbers):
// in-process, no server is reached. A view gets its id from PhotonNetwork.Instantiate or, when it starts
// without one (as a scene object), from the room-object range; RPCs run by name on the [PunRPC] methods of
// the view's GameObject for the targets that include this client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public readonly PhotonView photonView;
        public PhotonMessageInfo(PhotonView view) { photonView = view; }
    }

    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>The values an observed component writes or reads (no other client here drives it).</summary>
    public class PhotonStream
    {
        readonly List<object> m_data;
        int m_read;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            m_data = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }

        public bool IsWriting { get; }
        public bool IsReading { get { return !IsWriting; } }
        public void SendNext(object obj) { m_data.Add(obj); }
        public object ReceiveNext() { return m_read < m_data.Count ? m_data[m_read++] : null; }
    }

    public class PhotonView : MonoBehaviour
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<int, PhotonView> s_views = new Dictionary<int, PhotonView>();
        static readonly Dictionary<int, int> s_lastNumber = new Dictionary<int, int>();
        static readonly Dictionary<Type, MethodInfo[]> s_rpcMethods = new Dictionary<Type, MethodInfo[]>();

        int m_viewId;
        public bool isRuntimeInstantiated;

        static PhotonView() { EngineLoop.Resetting += ClearRegistry; }

        internal static void ClearRegistry() { s_views.Clear(); s_lastNumber.Clear(); }

        public int ViewID { get { return m_viewId; } set { Unregister(); m_viewId = value; Register(); } }
        /// <summary>The actor who created the view, or 0 for a room or scene object.</summary>
        public int OwnerActorNr { get; internal set; }
        public object[] InstantiationData { get; internal set; }
        public Player Owner { get { return PhotonNetwork.CurrentRoom?.GetPlayer(OwnerActorNr); } }
        /// <summary>The owner while in the room, otherwise the Master Client.</summary>
        public Player Controller { get { return Owner ?? PhotonNetwork.MasterClient; } }
        public bool IsMine { get { Player c = Controller; return c != null && c == PhotonNetwork.LocalPlayer; } }

        public void TransferOwnership(Player newOwner) { OwnerActorNr = newOwner == null ? 0 : newOwner.ActorNumber; }

        void Awake()
        {
            PhotonView other;
            if (m_viewId != 0 && (!s_views.TryGetValue(m_viewId, out other) || other == null || other == this))
            {
                Register();
                return;
            }
            // No id yet, or a copy of a live view: a scene object of its own.
            OwnerActorNr = 0;
            InstantiationData = null;
            isRuntimeInstantiated = false;
            ViewID = AllocateId(0);
        }

        void OnDestroy() { Unregister(); }

        void Register() { if (m_viewId != 0) s_views[m_viewId] = this; }

        internal void Unregister()
        {
            PhotonView held;
            if (m_viewId != 0 && s_views.TryGetValue(m_viewId, out held) && ReferenceEquals(held, this)) s_views.Remove(m_viewId);
        }

        /// <summary>A free id in the owner's range (owner * 1000 + 1..999), after the last one handed out.</summary>
        internal static int AllocateId(int owner)
        {
            int last;
            s_lastNumber.TryGetValue(owner, out last);
            for (int i = 1; i < 1000; i++)
            {
                int n = (last + i - 1) % 999 + 1;
                PhotonView held;
                if (!s_views.TryGetValue(owner * 1000 + n, out held) || held == null)
                {
                    s_lastNumber[owner] = n;
                    return owner * 1000 + n;
                }
            }
            Debug.LogError("AllocateViewID() failed. All view ids of actor " + owner + " are in use.");
            return 0;
        }

        internal static PhotonView[] AllViews() { return s_views.Values.Where(v => v != null).ToArray(); }

        public static PhotonView Find(int viewID)
        {
            PhotonView view;
            return s_views.TryGetValue(viewID, out view) && view != null ? view : null;
        }

        /// <summary>The PhotonView on the component's GameObject or its nearest parent.</summary>
        public static PhotonView Get(Component component)
        {
            for (Transform t = component == null ? null : component.transform; t != null; t = t.parent)
            {
                PhotonView view = t.GetComponent<PhotonView>();
                if (view != null) return view;
            }
            return null;
        }

        // ---- RPCs ----

        /// <summary>Runs the RPC at once on this client when the target includes it (All*, or MasterClient
        /// while master); Others reach nobody, as there is no other client.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
                return;
            }
            if (target == RpcTarget.Others || target == RpcTarget.OthersBuffered) return;
            if (target == RpcTarget.MasterClient && !PhotonNetwork.IsMasterClient) return;
            ExecuteRpc(methodName, parameters ?? new object[0]);
        }

        void ExecuteRpc(string methodName, object[] args)
        {
            bool named = false;
            int calls = 0;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo method in RpcMethods(behaviour.GetType()))
                {
                    if (method.Name != methodName) continue;
                    named = true;
                    object[] callArgs = Arguments(method.GetParameters(), args);
                    if (callArgs == null) continue;
                    calls++;
                    try { method.Invoke(behaviour, callArgs); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    break;
                }
            }
            if (calls > 0) return;
            string types = string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
            if (named) Debug.LogError("PhotonView with ID " + m_viewId + " has no (non-static) method \"" + methodName + "\" that takes " + args.Length + " argument(s): " + types);
            else Debug.LogError("PhotonView with ID " + m_viewId + " has no (non-static) method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + types);
        }

        /// <summary>The [PunRPC] methods of a type and its bases, any access; for each name and signature
        /// only the most derived declaration.</summary>
        static MethodInfo[] RpcMethods(Type type)
        {
            MethodInfo[] result;
            if (s_rpcMethods.TryGetValue(type, out result)) return result;
            var found = new List<MethodInfo>();
            var seen = new HashSet<string>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    string key = m.Name + "(" + string.Join(",", m.GetParameters().Select(p => p.ParameterType.FullName)) + ")";
                    if (Attribute.IsDefined(m, typeof(PunRPC), true) && seen.Add(key)) found.Add(m);
                }
            return s_rpcMethods[type] = found.ToArray();
        }

        /// <summary>The call's arguments when they fit the parameters as PUN matches them (an enum parameter takes
        /// its underlying type; a trailing PhotonMessageInfo is added; a single object[] parameter takes all
        /// arguments), else null.</summary>
        object[] Arguments(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length == args.Length && Fits(ps, args)) return Converted(ps, args, 0);
            if (ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo) && Fits(ps, args))
                return Converted(ps, args, 1);
            if (ps.Length == 1 && ps[0].ParameterType == typeof(object[])) return new object[] { args };
            return null;
        }

        static bool Fits(ParameterInfo[] ps, object[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Type p = ps[i].ParameterType;
                object a = args[i];
                if (a == null ? p.IsValueType && Nullable.GetUnderlyingType(p) == null
                    : !p.IsInstanceOfType(a) && !(p.IsEnum && Enum.GetUnderlyingType(p) == a.GetType())) return false;
            }
            return true;
        }

        object[] Converted(ParameterInfo[] ps, object[] args, int extra)
        {
            var result = new object[args.Length + extra];
            for (int i = 0; i < args.Length; i++)
                result[i] = args[i] != null && ps[i].ParameterType.IsEnum && !ps[i].ParameterType.IsInstanceOfType(args[i])
                    ? Enum.ToObject(ps[i].ParameterType, args[i]) : args[i];
            if (extra == 1) result[args.Length] = new PhotonMessageInfo(this);
            return result;
        }
    }

    /// <summary>A MonoBehaviour with a cached reference to the PhotonView on its GameObject or a parent.</summary>
    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView m_photonView;

        public PhotonView photonView
        {
            get
            {
                if (m_photonView == null) m_photonView = PhotonView.Get(this);
                return m_photonView;
            }
        }
    }

    /// <summary>A MonoBehaviourPun that is a callback target while enabled.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() { PhotonNetwork.AddCallbackTarget(this); }
        public virtual void OnDisable() { PhotonNetwork.RemoveCallbackTarget(this); }

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }

    /// <summary>Plain component: the game only looks it up.</summary>
    public class PhotonTransformView : MonoBehaviour { }

    public static class Extensions
    {
        public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
    }
}

namespace Photon.Pun.UtilityScripts
{
    public static class PlayerNumberingExtensions
    {
        /// <summary>The player's number in the room: the lowest number free when the player joined (0 for the
        /// first), kept until the player leaves; -1 outside a room.</summary>
        public static int GetPlayerNumber(this Player player) { return player == null ? -1 : player.number; }
    }
}
