// Stand-in for Netina.Stomp.Client (not served): StompClient, a STOMP 1.2 client over Websocket.Client.
using System.Net.WebSockets;
using System.Text;
using Netina.Stomp.Client.Interfaces;
using Netina.Stomp.Client.Messages;
using Netina.Stomp.Client.Utils;
using Newtonsoft.Json;
using Websocket.Client;
using Websocket.Client.Models;

namespace Netina.Stomp.Client
{
    public class StompClient : IStompClient
    {
        private readonly WebsocketClient _socket;
        private readonly List<IDisposable> _socketSubscriptions = new List<IDisposable>();
        private readonly Dictionary<string, Subscription> _subscriptions = new Dictionary<string, Subscription>();
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private readonly StringBuilder _incoming = new StringBuilder();
        private IDictionary<string, string> _connectHeaders = new Dictionary<string, string>();
        private int _nextSubscriptionId;
        private bool _renewSubscriptions;

        public StompClient(string url)
        {
            _socket = new WebsocketClient(new Uri(url), () =>
            {
                var native = new ClientWebSocket();
                native.Options.AddSubProtocol("v12.stomp");
                native.Options.AddSubProtocol("v11.stomp");
                native.Options.AddSubProtocol("v10.stomp");
                return native;
            })
            {
                // STOMP connects without heart-beats here, so a quiet server is no reason to reconnect.
                ReconnectTimeout = null
            };

            _socketSubscriptions.Add(_socket.MessageReceived.Subscribe(OnSocketMessage));
            _socketSubscriptions.Add(_socket.ReconnectionHappened.Subscribe(OnSocketReconnected));
            _socketSubscriptions.Add(_socket.DisconnectionHappened.Subscribe(OnSocketDisconnected));
        }

        public event EventHandler<StompMessage> OnConnect;
        public event EventHandler<ReconnectionInfo> OnReconnect;
        public event EventHandler<StompMessage> OnError;
        public event EventHandler<DisconnectionInfo> OnClose;

        public StompConnectionState StompState { get; private set; } = StompConnectionState.Closed;

        public async Task ConnectAsync(IDictionary<string, string> headers)
        {
            _connectHeaders = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
            if (!_socket.IsRunning)
            {
                // The first CONNECT is sent from the Initial reconnection notice, once the socket is open.
                StompState = StompConnectionState.Connecting;
                await _socket.StartOrFail().ConfigureAwait(false);
            }
            else
            {
                await SendConnectFrame().ConfigureAwait(false);
            }
        }

        public Task SendAsync(object body, string destination, IDictionary<string, string> headers)
        {
            string text = body as string ?? JsonConvert.SerializeObject(body);
            var frameHeaders = new Dictionary<string, string>();
            AddAll(frameHeaders, headers);
            frameHeaders["destination"] = destination;
            if (!(body is string))
            {
                frameHeaders["content-type"] = "application/json;charset=UTF-8";
            }

            frameHeaders["content-length"] = Encoding.UTF8.GetByteCount(text).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return SendFrame(new StompMessage(StompCommands.Send, text, frameHeaders));
        }

        public Task SubscribeAsync(string topic, IDictionary<string, string> headers, EventHandler<StompMessage> handler)
        {
            var subscription = new Subscription(
                "sub-" + Interlocked.Increment(ref _nextSubscriptionId).ToString(System.Globalization.CultureInfo.InvariantCulture),
                topic,
                headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>(),
                handler);
            lock (_subscriptions)
            {
                _subscriptions[subscription.Id] = subscription;
            }

            return SendFrame(subscription.ToFrame());
        }

        public async Task DisconnectAsync()
        {
            if (StompState == StompConnectionState.Open)
            {
                await SendFrame(new StompMessage(StompCommands.Disconnect)).ConfigureAwait(false);
            }

            StompState = StompConnectionState.Closed;
            lock (_subscriptions)
            {
                _subscriptions.Clear();
            }

            // The close handshake waits for the server's answer; a server that no longer answers does not hold us.
            await Task.WhenAny(_socket.Stop(WebSocketCloseStatus.NormalClosure, "DISCONNECT"), Task.Delay(TimeSpan.FromSeconds(5)))
                .ConfigureAwait(false);
        }

        public void Dispose()
        {
            _socketSubscriptions.ForEach(x => x.Dispose());
            _socketSubscriptions.Clear();
            _socket.Dispose();
            _sendLock.Dispose();
        }

        private Task SendConnectFrame()
        {
            var headers = new Dictionary<string, string>
            {
                ["accept-version"] = "1.2",
                ["host"] = _socket.Url.Host,
                ["heart-beat"] = "0,0"
            };
            AddAll(headers, _connectHeaders);
            StompState = StompConnectionState.Connecting;
            return SendFrame(new StompMessage(StompCommands.Connect, string.Empty, headers));
        }

        private async Task SendFrame(StompMessage frame)
        {
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await _socket.SendInstant(frame.Serialize()).ConfigureAwait(false);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        private async void OnSocketReconnected(ReconnectionInfo info)
        {
            try
            {
                if (info.Type != ReconnectionType.Initial)
                {
                    _renewSubscriptions = true;
                    StompState = StompConnectionState.Reconnecting;
                    OnReconnect?.Invoke(this, info);
                }

                // Every new socket needs its own CONNECT; the subscriptions are renewed on CONNECTED.
                await SendConnectFrame().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new StompMessage(StompCommands.Error, e.Message));
            }
        }

        private void OnSocketDisconnected(DisconnectionInfo info)
        {
            StompState = StompConnectionState.Closed;
            lock (_incoming)
            {
                _incoming.Clear();
            }

            OnClose?.Invoke(this, info);
        }

        private void OnSocketMessage(ResponseMessage message)
        {
            string text = message.MessageType == WebSocketMessageType.Binary && message.Binary != null
                ? Encoding.UTF8.GetString(message.Binary)
                : message.Text;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // A socket message may hold several frames, or end inside one; only whole frames (up to NUL) are read.
            var frames = new List<StompMessage>();
            lock (_incoming)
            {
                _incoming.Append(text);
                string buffered = _incoming.ToString();
                int start = 0, end;
                while ((end = buffered.IndexOf('\0', start)) >= 0)
                {
                    string frame = buffered.Substring(start, end - start);
                    if (frame.Trim('\r', '\n').Length > 0)
                    {
                        frames.Add(StompMessage.Parse(frame));
                    }

                    start = end + 1;
                }

                _incoming.Clear();
                string rest = buffered.Substring(start);
                // What is left is a heart-beat (newlines) or the start of the next frame.
                if (rest.Trim('\r', '\n').Length > 0)
                {
                    _incoming.Append(rest);
                }
            }

            frames.ForEach(Dispatch);
        }

        private void Dispatch(StompMessage frame)
        {
            switch (frame.Command)
            {
                case StompCommands.Connected:
                    StompState = StompConnectionState.Open;
                    if (_renewSubscriptions)
                    {
                        _renewSubscriptions = false;
                        Resubscribe();
                    }

                    OnConnect?.Invoke(this, frame);
                    break;
                case StompCommands.Message:
                    Subscription target = null;
                    lock (_subscriptions)
                    {
                        if (frame.Headers.TryGetValue("subscription", out string id))
                        {
                            _subscriptions.TryGetValue(id, out target);
                        }
                    }

                    target?.Handler?.Invoke(this, frame);
                    break;
                case StompCommands.Error:
                    OnError?.Invoke(this, frame);
                    break;
            }
        }

        // After a reconnect the server knows none of the earlier subscriptions: send them again.
        private void Resubscribe()
        {
            List<Subscription> renew;
            lock (_subscriptions)
            {
                renew = _subscriptions.Values.ToList();
            }

            foreach (Subscription subscription in renew)
            {
                _ = SendFrame(subscription.ToFrame());
            }
        }

        private static void AddAll(IDictionary<string, string> target, IDictionary<string, string> source)
        {
            if (source == null)
            {
                return;
            }

            foreach (KeyValuePair<string, string> header in source)
            {
                if (header.Value != null && !target.ContainsKey(header.Key))
                {
                    target[header.Key] = header.Value;
                }
            }
        }

        private sealed class Subscription
        {
            private readonly IDictionary<string, string> _headers;

            public Subscription(string id, string destination, IDictionary<string, string> headers, EventHandler<StompMessage> handler)
            {
                Id = id;
                Destination = destination;
                _headers = headers;
                Handler = handler;
            }

            public string Id { get; }

            public string Destination { get; }

            public EventHandler<StompMessage> Handler { get; }

            public StompMessage ToFrame()
            {
                var headers = new Dictionary<string, string>
                {
                    ["id"] = Id,
                    ["destination"] = Destination,
                    ["ack"] = "auto"
                };
                AddAll(headers, _headers);
                return new StompMessage(StompCommands.Subscribe, string.Empty, headers);
            }
        }
    }
}
