// Stand-in for the Photon transport types (ExitGames.Client.Photon): the property Hashtable, event data,
// send options and the protocol/log-level enums. In-process: nothing is sent anywhere.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(IDictionary<object, object> source) : base(source) { }

        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }

    /// <summary>An event as received: its code and its content.</summary>
    public class EventData
    {
        public byte Code;
        public object CustomData { get; }

        public EventData(byte code, object customData)
        {
            Code = code;
            CustomData = customData;
        }
    }

    public struct SendOptions
    {
        public bool Reliability;
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };
    }

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1, WebSocket = 4, WebSocketSecure = 5 }

    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }
}

namespace ExitGames.Client.Photon.StructWrapping
{
    /// <summary>The game imports this namespace without using anything from it.</summary>
    public static class Placeholder { }
}
