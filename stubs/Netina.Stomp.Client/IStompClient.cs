// Stand-in for Netina.Stomp.Client (not served): IStompClient.
using Netina.Stomp.Client.Messages;
using Netina.Stomp.Client.Utils;
using Websocket.Client;
using Websocket.Client.Models;

namespace Netina.Stomp.Client.Interfaces
{
    public interface IStompClient : IDisposable
    {
        /// <summary>The server answered CONNECTED (also after a reconnect).</summary>
        event EventHandler<StompMessage> OnConnect;

        /// <summary>The socket was reopened after a loss.</summary>
        event EventHandler<ReconnectionInfo> OnReconnect;

        /// <summary>The server sent an ERROR frame.</summary>
        event EventHandler<StompMessage> OnError;

        /// <summary>The socket was closed or lost.</summary>
        event EventHandler<DisconnectionInfo> OnClose;

        StompConnectionState StompState { get; }

        /// <summary>Opens the socket and sends CONNECT with these headers.</summary>
        Task ConnectAsync(IDictionary<string, string> headers);

        /// <summary>Sends SEND to the destination: a string body as it is, anything else as JSON.</summary>
        Task SendAsync(object body, string destination, IDictionary<string, string> headers);

        /// <summary>Sends SUBSCRIBE; every MESSAGE of this subscription goes to the handler.</summary>
        Task SubscribeAsync(string topic, IDictionary<string, string> headers, EventHandler<StompMessage> handler);

        /// <summary>Sends DISCONNECT and closes the socket.</summary>
        Task DisconnectAsync();
    }
}
