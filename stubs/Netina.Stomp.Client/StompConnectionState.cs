// Stand-in for Netina.Stomp.Client (not served): StompConnectionState and the STOMP 1.2 command names.
namespace Netina.Stomp.Client.Utils
{
    public enum StompConnectionState
    {
        /// <summary>No socket, or the socket was closed.</summary>
        Closed,

        /// <summary>The socket is open and CONNECT was sent; no CONNECTED yet.</summary>
        Connecting,

        /// <summary>The server answered CONNECTED: frames can be sent.</summary>
        Open,

        /// <summary>The socket is being reopened after a loss.</summary>
        Reconnecting
    }
}

namespace Netina.Stomp.Client.Messages
{
    internal static class StompCommands
    {
        public const string Connect = "CONNECT";
        public const string Connected = "CONNECTED";
        public const string Send = "SEND";
        public const string Subscribe = "SUBSCRIBE";
        public const string Unsubscribe = "UNSUBSCRIBE";
        public const string Disconnect = "DISCONNECT";
        public const string Message = "MESSAGE";
        public const string Receipt = "RECEIPT";
        public const string Error = "ERROR";
    }
}
