// Stand-in for Photon Chat (Photon.Chat): an in-process chat server whose channels deliver each published
// message to every ChatClient subscribed to them in this process. As in Photon Chat, a client's listener is
// called only from its Service(). Nothing leaves the process.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon.Chat
{
    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnecting, Disconnected }

    public class AuthenticationValues
    {
        public AuthenticationValues(string userId) { UserId = userId; }
        public string UserId { get; set; }
    }

    public class ChatAppSettings
    {
        public string AppIdChat;
        public string AppVersion;
        public string FixedRegion;
        public string Server;
        public ushort Port;
        public ConnectionProtocol Protocol = ConnectionProtocol.Udp;
        public bool EnableProtocolFallback = true;
        public DebugLevel NetworkLogging = DebugLevel.ERROR;
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
        void OnUserSubscribed(string channel, string user);
        void OnUserUnsubscribed(string channel, string user);
    }

    /// <summary>A channel this client has subscribed to.</summary>
    public class ChatChannel
    {
        public readonly string Name;

        /// <summary>
        /// In Photon Chat a channel also keeps the messages and senders it has received; this
        /// stub's channel holds only its name, so received messages reach the listener's
        /// OnGetMessages and are not stored here.
        /// </summary>
        public ChatChannel(string name) { Name = name; }
    }

    public class ChatClient
    {
        readonly IChatClientListener m_listener;
        readonly Queue<Action> m_incoming = new Queue<Action>();
        readonly Dictionary<string, ChatChannel> m_channels = new Dictionary<string, ChatChannel>();

        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            // Photon Chat builds its connection with the protocol argument; this stub ignores it,
            // and nothing is sent over any protocol.
            m_listener = listener;
        }

        public string ChatRegion { get; set; } = "EU";
        public ChatState State { get; private set; } = ChatState.Uninitialized;
        public string UserId { get; private set; }
        public bool CanChat { get { return State == ChatState.ConnectedToFrontEnd; } }

        /// <summary>
        /// In this stub appId and appVersion are neither checked nor used, so any values connect.
        /// Photon Chat sends them to its name server to authenticate the app.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (State == ChatState.ConnectingToFrontEnd || State == ChatState.ConnectedToFrontEnd) return false;
            UserId = authValues == null ? null : authValues.UserId;
            State = ChatState.ConnectingToFrontEnd;
            m_incoming.Enqueue(() =>
            {
                if (State != ChatState.ConnectingToFrontEnd) return;
                State = ChatState.ConnectedToFrontEnd;
                m_listener.OnChatStateChange(State);
                m_listener.OnConnected();
            });
            return true;
        }

        /// <summary>Calls the listener for what arrived since the last call.</summary>
        public void Service()
        {
            for (int n = m_incoming.Count; n > 0 && m_incoming.Count > 0; n--) m_incoming.Dequeue()();
        }

        public bool TryGetChannel(string channelName, out ChatChannel channel)
        {
            return m_channels.TryGetValue(channelName, out channel);
        }

        /// <summary>Joins the channel; messagesFromHistory: how many earlier messages to get (-1: all kept).</summary>
        public bool Subscribe(string channel, int messagesFromHistory = -1)
        {
            if (!CanChat || string.IsNullOrEmpty(channel)) return false;
            var history = ChatServer.Subscribe(this, channel);
            var recent = history.Skip(messagesFromHistory < 0 ? 0 : Math.Max(0, history.Count - messagesFromHistory)).ToArray();
            m_incoming.Enqueue(() =>
            {
                m_channels[channel] = new ChatChannel(channel);
                m_listener.OnSubscribed(new[] { channel }, new[] { true });
                if (recent.Length == 0) return;
                m_listener.OnGetMessages(channel, recent.Select(m => m.Key).ToArray(), recent.Select(m => m.Value).ToArray());
            });
            return true;
        }

        /// <summary>Sends the message to every client subscribed to the channel, this one included.</summary>
        public bool PublishMessage(string channelName, object message)
        {
            if (!CanChat || !ChatServer.IsSubscribed(this, channelName))
            {
                m_listener.DebugReturn(DebugLevel.ERROR, "PublishMessage failed: not connected or not subscribed to channel " + channelName);
                return false;
            }
            ChatServer.Publish(channelName, UserId, message);
            return true;
        }

        public void Disconnect()
        {
            if (State == ChatState.Uninitialized || State == ChatState.Disconnected) return;
            ChatServer.Leave(this);
            State = ChatState.Disconnected;
            m_channels.Clear();
            m_incoming.Enqueue(() =>
            {
                m_listener.OnChatStateChange(ChatState.Disconnected);
                m_listener.OnDisconnected();
            });
        }

        internal void Receive(string channelName, string sender, object message)
        {
            m_incoming.Enqueue(() =>
            {
                if (!m_channels.ContainsKey(channelName)) return;
                m_listener.OnGetMessages(channelName, new[] { sender }, new[] { message });
            });
        }
    }

    /// <summary>The chat server in this process: channel members and each channel's messages.</summary>
    internal static class ChatServer
    {
        static readonly Dictionary<string, List<ChatClient>> s_members = new Dictionary<string, List<ChatClient>>();
        static readonly Dictionary<string, List<KeyValuePair<string, object>>> s_history = new Dictionary<string, List<KeyValuePair<string, object>>>();

        static ChatServer()
        {
            EngineLoop.Resetting += () => { s_members.Clear(); s_history.Clear(); };
        }

        internal static List<KeyValuePair<string, object>> Subscribe(ChatClient client, string channel)
        {
            List<ChatClient> members;
            if (!s_members.TryGetValue(channel, out members)) s_members[channel] = members = new List<ChatClient>();
            if (!members.Contains(client)) members.Add(client);
            List<KeyValuePair<string, object>> history;
            return s_history.TryGetValue(channel, out history) ? history : new List<KeyValuePair<string, object>>();
        }

        internal static bool IsSubscribed(ChatClient client, string channel)
        {
            List<ChatClient> members;
            return channel != null && s_members.TryGetValue(channel, out members) && members.Contains(client);
        }

        internal static void Publish(string channel, string sender, object message)
        {
            List<KeyValuePair<string, object>> history;
            if (!s_history.TryGetValue(channel, out history)) s_history[channel] = history = new List<KeyValuePair<string, object>>();
            history.Add(new KeyValuePair<string, object>(sender, message));
            foreach (ChatClient member in s_members[channel].ToArray()) member.Receive(channel, sender, message);
        }

        internal static void Leave(ChatClient client)
        {
            foreach (List<ChatClient> members in s_members.Values) members.Remove(client);
        }
    }
}

namespace Photon.Chat.Demo
{
    /// <summary>Plain stand-in for the chat demo's window: it records which channel it was asked to show.</summary>
    public class ChatGui : MonoBehaviour
    {
        public string selectedChannelName;
        public void ShowChannel(string channelName) { selectedChannelName = channelName; }
    }
}

namespace Photon.Chat.UtilityScripts
{
    /// <summary>The game imports this namespace without using anything from it.</summary>
    public static class Placeholder { }
}
