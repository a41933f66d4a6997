/*
 * Wraps a ClientWebSocket as an event-driven client that connects, sends text, receives text and
 * binary messages, and tries to reconnect after the link drops. Connect builds a ws or wss URI and
 * calls DoConnect, which opens the socket, reports Connected and starts the StartListen loop. That
 * loop hands each complete message to the message events and calls DoReconnect on a Close frame or
 * a read error. DoReconnect retries DoConnect until the socket opens, the ChangeState handler
 * refuses, or ReconnectWindow has passed since the drop. One cancellation token, cancelled by
 * Disconnect and Dispose, is shared by every connect, send and read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Syvatec.Core.WebSocket.Services;

namespace Syvatec.Core.WebSocket
{
    internal class WebSocketWrapper : IDisposable
    {
        Uri _uri;
        string _protocol;
        IDictionary<string, string> _headers;
        /// <summary>
        /// Changed through the State setter, which consults ChangeState first; EnsureReconnecting
        /// writes it directly.
        /// </summary>
        WebSocketService.ConnectionState _state;

        
        /// <summary>
        /// Chunk size handed to WebSocketMessageReader for each read of a message.
        /// </summary>
        const int _receiveLoopBufferSize = 4096;
        /// <summary>
        /// Created once per instance and never replaced, so after Disconnect or Dispose cancels it,
        /// every later connect, send and read using the token is cancelled.
        /// </summary>
        readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        readonly CancellationToken _cancellationToken;

        public event Action<WebSocketWrapper> Opened;
        public event Action<string, WebSocketWrapper> MessageReceived;
        public event Action<byte[], WebSocketWrapper> BinaryMessageReceived;
        public event Action<WebSocketWrapper> Closed;
        public event Action<Exception> Error;
        /// <summary>
        /// Receives the old and new state before the change. With several handlers, only the last
        /// handler's return value is seen.
        /// </summary>
        public event Func<WebSocketService.ConnectionState, WebSocketService.ConnectionState, bool> ChangeState;

        ClientWebSocket _ws;
        /// <summary>
        /// Serializes SendAsync calls, since ClientWebSocket allows only one send in flight at a
        /// time.
        /// </summary>
        AsyncLock _asyncLock = new AsyncLock();

        public WebSocketWrapper()
        {
            _state = WebSocketService.ConnectionState.Disconnected;
            _cancellationToken = _cancellationTokenSource.Token;

            ReconnectDelay = TimeSpan.FromMilliseconds(2000);
            ReconnectWindow = TimeSpan.FromMilliseconds(30000);
        }


        public static WebSocketWrapper Create() => new WebSocketWrapper();

        public TimeSpan ReconnectDelay { get; set; }
        public TimeSpan ReconnectWindow { get; set; }
        /// <summary>
        /// Stamped only when the listen loop loses the connection, marking the start of the
        /// reconnect window. Before any drop it is DateTime.MinValue, so VerifyLastActive sees the
        /// window as already passed.
        /// </summary>
        private DateTime LastActiveAt { get; set; }
        public WebSocketService.ConnectionState State
        {
            get { return _state; }
            private set
            {
                if (_state == value)
                    return;
                // The setter ignores the handler's result, so the state changes even if the
                // handler returns false.
                CallOnChangeState(_state, value);
                _state = value;
            }
        }


        public static Uri ConvertToWebSocketUri(string uriString)
        {
            var uriBuilder = new UriBuilder(uriString);

            if ((uriBuilder.Scheme != "http") && (uriBuilder.Scheme != "https"))
            {
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Uri scheme '{0}' is not valid. The only valid uri schemes are 'http' and 'https'.", uriBuilder.Scheme));
            }

            uriBuilder.Scheme = uriBuilder.Scheme == "https" ? "wss" : "ws";
            return uriBuilder.Uri;
        }

        public async Task<bool> Connect(string uri, string protocol = null, IDictionary<string, string> headers = null)
        {
            _uri = ConvertToWebSocketUri("http://" + uri + "/");
            _protocol = protocol;
            _headers = headers;
            
            await DoConnect();

            return _ws != null && _ws.State == WebSocketState.Open;
        }

        async Task DoConnect()
        {
            _ws = new ClientWebSocket();
            // Turns off the client's automatic keep-alive pings.
            _ws.Options.KeepAliveInterval = Timeout.InfiniteTimeSpan;
            if (_protocol != null)
                _ws.Options.AddSubProtocol(_protocol);
            if (_headers != null)
            {
                foreach (var header in _headers)
                    _ws.Options.SetRequestHeader(header.Key, header.Value);
            }
            try
            {
                await _ws.ConnectAsync(_uri, _cancellationToken);
            } catch (Exception ex)
            {
                // A failed connect is reported through Error and then falls through to the state
                // check below, which reports Disconnected.
                CallOnError(ex);
            }
            if (_ws.State == WebSocketState.Open)
            {
                CallOnConnected();
                StartListen();
            } else
            {
                CallOnDisconnected();
            }
        }

        public async Task Disconnect()
        {
            try
            {
                // Cancelling first stops the listen loop. CloseOutputAsync uses
                // CancellationToken.None so the close frame can still be sent. Any failure here is
                // ignored.
                _cancellationTokenSource.Cancel();
                await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "",
                                           CancellationToken.None);
            }
            catch (Exception)
            {
            }
        }

        public async Task SendMessage(string message)
        {
            if (_ws.State != WebSocketState.Open)
            {
                // Raised synchronously on the caller's thread, unlike CallOnError, which starts a
                // task.
                Error?.Invoke(new Exception("WebSocket:Send : Connection is not open."));
                return;
            }

            try
            {
                var messageBuffer = Encoding.UTF8.GetBytes(message);

                using (await _asyncLock.LockAsync())
                {
                    // The whole message goes out as one final text frame.
                    await _ws.SendAsync(new ArraySegment<byte>(messageBuffer, 0, messageBuffer.Length), WebSocketMessageType.Text,
                                        true, _cancellationToken);
                }
            } catch (Exception ex)
            {
                CallOnError(ex);
            }
        }

        /// <summary>
        /// Not awaited by DoConnect. It keeps reading for as long as the socket stays Open.
        /// </summary>
        async void StartListen()
        {
            try
            {
                while (_ws.State == WebSocketState.Open)
                {
                    WebSocketMessage result = null;
                    do
                    {
                        result = await WebSocketMessageReader.ReadMessageAsync(
                            _ws,
                            _receiveLoopBufferSize, null, _cancellationToken);
                        switch (result.MessageType)
                        {
                            case WebSocketMessageType.Close:
                                // A Close frame from the peer is treated as a dropped link rather
                                // than a requested shutdown.
                                LastActiveAt = DateTime.UtcNow;
                                DoReconnect();
                                return;
                            case WebSocketMessageType.Binary:
                                CallOnMessage((byte[])result.Data);
                                break;
                            case WebSocketMessageType.Text:
                                CallOnMessage((string)result.Data);
                                break;
                        }
                    } while (WebSocketMessageType.Close != result.MessageType);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation comes from Disconnect or Dispose, so this ends without a reconnect.
                CallOnDisconnected();
            }
            catch (Exception)
            {
                LastActiveAt = DateTime.UtcNow;
                DoReconnect();
            }
        }

        public async Task<bool> VerifyLastActive()
        {
            // For example, a drop at time t with the default 30 s window still allows retries at
            // t+29 s, but at t+31 s the socket is closed and Disconnected is reported.
            var diff = DateTime.UtcNow - LastActiveAt;
            if (diff >= ReconnectWindow)
            {
                await Disconnect();
                CallOnDisconnected();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when no handler is attached, which makes EnsureReconnecting refuse.
        /// </summary>
        public bool CallOnChangeState(WebSocketService.ConnectionState oldState, WebSocketService.ConnectionState newState) => ChangeState != null && ChangeState(oldState, newState);
        public bool EnsureReconnecting()
        {
            // Always passes Connected as the old state, even on retries after DoConnect has set
            // Disconnected. Writing _state directly avoids a second ChangeState call from the
            // setter.
            if (CallOnChangeState(WebSocketService.ConnectionState.Connected, WebSocketService.ConnectionState.Reconnecting))
                _state = WebSocketService.ConnectionState.Reconnecting;
            // Also true when the state was already Reconnecting, and the handler refused.
            return State == WebSocketService.ConnectionState.Reconnecting;
        }

        /// <summary>
        /// Each loop first checks the reconnect window, then asks to enter Reconnecting. If that is
        /// refused, Disconnected is reported and the loop ends. The loop ends once the socket opens
        /// or the token is cancelled; DoConnect reports Disconnected itself when it fails. The delay
        /// runs after a failed connect or an error other than cancellation.
        /// </summary>
        async void DoReconnect()
        {
            while (await VerifyLastActive())
            {
                if (!EnsureReconnecting())
                {
                    if (State != WebSocketService.ConnectionState.Disconnected)
                        CallOnDisconnected();
                    break;
                }
                try
                {
                    // The old socket is aborted and released before DoConnect creates a new one.
                    _ws.Abort();
                    _ws.Dispose();
                    _ws = null;

                    await DoConnect();
                    if (_ws.State == WebSocketState.Open || _cancellationToken.IsCancellationRequested)
                        break;
                }
                catch (OperationCanceledException) { break; }
                catch (Exception ex) { CallOnError(ex); }
                await Task.Delay(ReconnectDelay);
            }
        }

        void CallOnMessage(string result)
        {
            // The handler is copied to a local so that an unsubscribe between the check and the
            // call cannot null it.
            var handler = MessageReceived;
            if (handler != null)
                RunInTask(() => { handler.Invoke(result, this); });
        }

        void CallOnMessage(byte[] result)
        {
            var handler = BinaryMessageReceived;
            if (handler != null)
                RunInTask(() => handler.Invoke(result, this));
        }

        void CallOnDisconnected()
        {
            // May call ChangeState through the setter, and only when the state actually changes.
            State = WebSocketService.ConnectionState.Disconnected;
            var handler = Closed;
            if (handler != null)
                RunInTask(() => handler(this));
        }

        void CallOnConnected()
        {
            State = WebSocketService.ConnectionState.Connected;
            var handler = Opened;
            if (handler != null)
                RunInTask(() => handler(this));
        }

        void CallOnError(Exception ex)
        {
            var handler = Error;
            if (handler != null)
                RunInTask(() => handler(ex));
        }

        /// <summary>
        /// Fire-and-forget: the task is not awaited, so handler exceptions stay in the task and
        /// handlers may run in any order.
        /// </summary>
        static void RunInTask(Action action) => Task.Factory.StartNew(action);

        public void Dispose()
        {
            if (_ws != null)
            {
                // Runs only when a socket exists. The token source itself is cancelled but not
                // disposed.
                _cancellationTokenSource.Cancel();
                _ws.Dispose();
                _ws = null;
            }
        }
    }
}
