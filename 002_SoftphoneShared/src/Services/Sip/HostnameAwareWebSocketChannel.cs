/*
 * Sends and receives SIP messages over one secure WebSocket connection to a fixed server URI,
 * opening it on demand when a message is sent. Both send overrides ignore the destination and use
 * one path: it makes sure a connection exists, under a one-caller gate, then writes the buffer as
 * a single text frame. Each successful connect starts a background receive loop. The loop buffers
 * frames, cuts out complete SIP messages and passes each to SIPMessageReceived with the channel's
 * fixed endpoints. One cancellation source links send, connect and receive to Close; when the loop
 * ends without that cancellation, LoopClosed is raised instead.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SIPSorcery.SIP;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Softphone.Shared.Services.Sip
{
    /// <summary>
    /// SIPClientWebSocketChannel equivalent with hostname-in-URI support.
    ///
    /// The channel talks to a single secure WebSocket server URI, which may
    /// carry a hostname, such as
    ///   wss://203.0.113.10.sip.example:8089/ws
    /// and connects to it on demand, on the first send.
    ///
    /// SIP is one message per WebSocket text frame (RFC 7118); frames
    /// are still buffered and split by SIPMessageBuffer, which leaves
    /// partial remainders for the next frame.</summary>
    internal sealed class HostnameAwareWebSocketChannel : SIPClientWebSocketChannel
    {
        /// <summary>
        /// Offered as the WebSocket subprotocol in the handshake; the server's choice is only
        /// logged.
        /// </summary>
        private const string SipSubProtocol = "sip";

        private readonly Uri _serverUri;
        /// <summary>
        /// Tags both endpoints passed to receivers and is the value HasConnection(string) matches.
        /// </summary>
        private readonly string _connectionID;
        private readonly ILogger _appLogger;

        /// <summary>
        /// Replaced on each reconnect; readers copy it to a local first because another thread may
        /// swap or dispose it.
        /// </summary>
        private ClientWebSocket _ws;
        private Task _receiveLoop;
        /// <summary>
        /// Both endpoints carry IPAddress.None because the peer is identified by URI and connection
        /// ID, not by address.
        /// </summary>
        private SIPEndPoint _localEndpoint;
        private SIPEndPoint _remoteEndpoint;
        /// <summary>
        /// Lets one caller connect at a time, so concurrent first sends open a single socket.
        /// </summary>
        private readonly SemaphoreSlim _connectGate = new(1, 1);
        /// <summary>
        /// Cancelled only by Close; the receive loop reads its state to tell a deliberate shutdown
        /// from a lost connection.
        /// </summary>
        private readonly CancellationTokenSource _channelCts = new();
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

        public HostnameAwareWebSocketChannel(WssEndpointKey endpoint, ILogger logger = null)
        {
            _serverUri = endpoint.ToWssUri();
            _appLogger = logger;
            // SHA-256 yields 64 hex characters; keeping the first 16 means the same URI always
            // gives the same ID.
            _connectionID = Convert.ToHexString(
                SHA256.HashData(Encoding.UTF8.GetBytes(_serverUri.ToString()))).Substring(0, 16);
            SIPProtocol = SIPProtocolsEnum.wss;
            IsSecure = true;
            IsReliable = true;
        }

        /// <summary>
        /// dst, canInitiateConnection and the hint are ignored: every send goes to the one server
        /// URI and may open the connection.
        /// </summary>
        public override Task<SocketError> SendAsync(SIPEndPoint dst, byte[] buffer,
            bool canInitiateConnection, string connectionIDHint = null)
            => SendInternalAsync(buffer);

        public override Task<SocketError> SendSecureAsync(SIPEndPoint dst, byte[] buffer,
            string serverCertificateName, bool canInitiateConnection, string connectionIDHint = null)
            => SendInternalAsync(buffer);

        /// <summary>
        /// Reports results as SocketError instead of throwing: OperationAborted after Close or
        /// cancellation, NotConnected if the socket isn't open after connecting, SocketError for
        /// other failures, including a connect failure rethrown by EnsureConnectedAsync.
        /// </summary>
        private async Task<SocketError> SendInternalAsync(byte[] buffer)
        {
            if (Closed)
                return SocketError.OperationAborted;

            try
            {
                await EnsureConnectedAsync().ConfigureAwait(false);

                // Snapshot so a concurrent reconnect or Close cannot swap the socket between the
                // state check and the send.
                var ws = _ws;
                if (ws == null || ws.State != WebSocketState.Open)
                {
                    _appLogger?.LogWarning("[WSS-CHANNEL] Send aborted; state={State}", ws?.State);
                    return SocketError.NotConnected;
                }

                await ws.SendAsync(
                    new ArraySegment<byte>(buffer),
                    WebSocketMessageType.Text,
                    endOfMessage: true,
                    _channelCts.Token).ConfigureAwait(false);

                return SocketError.Success;
            }
            catch (OperationCanceledException)
            {
                return SocketError.OperationAborted;
            }
            catch (Exception ex)
            {
                _appLogger?.LogWarning(ex, "[WSS-CHANNEL] Send to {Uri} failed", _serverUri);
                return SocketError.SocketError;
            }
        }

        /// <summary>
        /// Returns at once if already open; otherwise drops any old socket and builds a new one, so
        /// a lost connection is reopened on the next send.
        /// </summary>
        private async Task EnsureConnectedAsync()
        {
            if (_ws?.State == WebSocketState.Open)
                return;

            // The wait honours the channel token, so Close releases queued callers with
            // OperationCanceledException.
            await _connectGate.WaitAsync(_channelCts.Token).ConfigureAwait(false);
            try
            {
                // Re-check under the gate (another caller may have won the race).
                if (_ws?.State == WebSocketState.Open)
                    return;

                try { _ws?.Dispose(); } catch { }
                _ws = null;

                var ws = new ClientWebSocket();
                ws.Options.AddSubProtocol(SipSubProtocol);

                _appLogger?.LogInformation("[WSS-CHANNEL] Connecting to {Uri}", _serverUri);

                using var connectCts = CancellationTokenSource.CreateLinkedTokenSource(_channelCts.Token);
                connectCts.CancelAfter(ConnectTimeout);
                await ws.ConnectAsync(_serverUri, connectCts.Token).ConfigureAwait(false);

                _appLogger?.LogInformation("[WSS-CHANNEL] Connected to {Uri} (subprotocol={SubProtocol})",
                    _serverUri, ws.SubProtocol);

                // Endpoints are rebuilt on each connect; the remote port comes from the URI and
                // the local port is 0.
                _remoteEndpoint = new SIPEndPoint(SIPProtocol, IPAddress.None, _serverUri.Port, ID, _connectionID);
                _localEndpoint = new SIPEndPoint(SIPProtocol, IPAddress.None, 0, ID, _connectionID);
                // Published only after both endpoints are set, so code that sees an open socket
                // also sees endpoints.
                _ws = ws;
                // The loop receives this instance, not the field, so it keeps reading its own
                // socket even if _ws is later replaced.
                _receiveLoop = Task.Run(() => ReceiveLoopAsync(ws));

                // Handler exceptions are logged and swallowed so they cannot turn a completed
                // connect into a failed send.
                try { Opened?.Invoke(this, EventArgs.Empty); }
                catch (Exception hex) { _appLogger?.LogWarning(hex, "[WSS-CHANNEL] Opened handler threw"); }
            }
            catch (Exception ex)
            {
                // _ws stays null after a failure, so the next send attempts a new connect.
                _appLogger?.LogError(ex, "[WSS-CHANNEL] Connect to {Uri} failed", _serverUri);
                throw;
            }
            finally
            {
                _connectGate.Release();
            }
        }

        /// <summary>Raised once the WebSocket is open and the receive loop
        /// has been started.</summary>
        public event EventHandler Opened;

        /// <summary>Raised when the socket's receive loop ends with the channel
        /// still nominally open.</summary>
        public event EventHandler<string> LoopClosed;

        /// <summary>
        /// Bytes accumulate in pending between start and end. Each frame is appended and as many
        /// whole messages as possible are parsed from start, leaving any remainder for the next
        /// frame.
        /// </summary>
        private async Task ReceiveLoopAsync(ClientWebSocket ws)
        {
            // 131070 bytes each; a frame longer than recv arrives over several ReceiveAsync calls,
            // each appended in turn.
            byte[] recv = new byte[65535 * 2];
            byte[] pending = new byte[65535 * 2];
            int start = 0;
            int end = 0;

            string closeReason = "loop ended normally";
            try
            {
                while (!_channelCts.IsCancellationRequested && ws.State == WebSocketState.Open)
                {
                    var result = await ws
                        .ReceiveAsync(new ArraySegment<byte>(recv), _channelCts.Token)
                        .ConfigureAwait(false);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        closeReason = $"server close: {result.CloseStatus} {result.CloseStatusDescription}";
                        _appLogger?.LogInformation("[WSS-CHANNEL] {Uri} closed by server: {Status} {Desc}",
                            _serverUri, result.CloseStatus, result.CloseStatusDescription);
                        break;
                    }

                    // Append to pending, then drain complete SIP messages.
                    if (end + result.Count > pending.Length)
                    {
                        // Should never happen with a 2× buffer and max-size SIP
                        // message; log loudly and reset rather than corrupt.
                        _appLogger?.LogWarning(
                            "[WSS-CHANNEL] Receive buffer overrun on {Uri} — discarding {DroppedBytes} buffered bytes (incoming={Incoming}, buffer={BufferSize})",
                             _serverUri, end - start, result.Count, pending.Length);
                        // Space before start is not reclaimed, so the check uses end: with end
                        // 100000 and 40000 incoming, 140000 exceeds 131070 and the 100000 buffered
                        // bytes are dropped.
                        start = end = 0;
                    }

                    Buffer.BlockCopy(recv, 0, pending, end, result.Count);
                    end += result.Count;

                    while (true)
                    {
                        int skipped;
                        var msg = SIPMessageBuffer.ParseSIPMessageFromStream(
                            pending, start, end, SIPEncoding, out skipped);
                        if (msg == null)
                            break; // partial message — wait for the next frame
                        // Moves past the message and any skipped prefix: start 0, skipped 2 and a
                        // 500-byte message give start 502.
                        start += msg.Length + skipped;

                        var handler = SIPMessageReceived;
                        if (handler != null && _localEndpoint != null && _remoteEndpoint != null)
                        {
                            try
                            {
                                // Awaited one at a time, so messages are handled in arrival order
                                // and the next receive waits for the handler.
                                await handler(this, _localEndpoint, _remoteEndpoint, msg)
                                    .ConfigureAwait(false);
                            }
                            catch (Exception hex)
                            {
                                // A throwing handler loses only that message; the loop carries on.
                                _appLogger?.LogWarning(hex, "[WSS-CHANNEL] SIPMessageReceived handler threw");
                            }
                        }

                        if (start == end)
                        {
                            start = end = 0; // fully consumed — reuse buffer from the start
                            break;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Only Close cancels the token, so this counts as a deliberate stop.
                closeReason = "cancelled";
            }
            catch (Exception ex) when (_channelCts.IsCancellationRequested || Closed)
            {
                // Any other exception while Close is under way comes from the shutdown, not from
                // the connection.
                closeReason = $"cancelled (raced with {ex.GetType().Name})";
                _appLogger?.LogDebug("[WSS-CHANNEL] Receive loop on {Uri} ended during shutdown ({Type})",
                    _serverUri, ex.GetType().Name);
            }
            catch (WebSocketException wse) when (wse.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
            {
                closeReason = "connection dropped";
                _appLogger?.LogInformation("[WSS-CHANNEL] Receive loop on {Uri} ended: connection dropped",
                    _serverUri);
            }
            catch (Exception ex)
            {
                closeReason = $"error: {ex.GetType().Name}: {ex.Message}";
                _appLogger?.LogWarning(ex, "[WSS-CHANNEL] Receive loop on {Uri} ended with error", _serverUri);
            }

            // Unexpected loop end = broken channel. Skipped on an explicit
            // Close (token cancelled).
            if (!_channelCts.IsCancellationRequested)
            {
                // Listeners get the reason set above; a later send reconnects, because the socket
                // is no longer open.
                try { LoopClosed?.Invoke(this, closeReason); }
                catch (Exception hex) { _appLogger?.LogWarning(hex, "[WSS-CHANNEL] LoopClosed handler threw"); }
            }
        }

        // ── SIPChannel abstract members ────────────────────────────────────

        public override bool HasConnection(string connectionID)
            => connectionID == _connectionID && _ws?.State == WebSocketState.Open;

        /// <summary>
        /// The endpoint is not compared: any endpoint matches while the socket is open.
        /// </summary>
        public override bool HasConnection(SIPEndPoint endpoint)
            => _ws?.State == WebSocketState.Open;

        public override bool HasConnection(Uri serverUri)
            => serverUri == _serverUri && _ws?.State == WebSocketState.Open;

        public override bool IsAddressFamilySupported(AddressFamily family)
            => true; // URI-keyed, not resolver-keyed

        /// <summary>
        /// Accepts plain ws as well as wss, though connections always use the configured URI.
        /// </summary>
        public override bool IsProtocolSupported(SIPProtocolsEnum protocol)
            => protocol == SIPProtocolsEnum.ws || protocol == SIPProtocolsEnum.wss;

        /// <summary>
        /// Closed makes repeat calls no-ops. Cancelling first stops the receive loop, pending
        /// connects and sends, which also suppresses LoopClosed.
        /// </summary>
        public override void Close()
        {
            if (Closed) return;
            Closed = true;

            try { _channelCts.Cancel(); } catch { }
            try
            {
                var ws = _ws;
                // Closing is attempted only in states that allow a close frame, and waits at most
                // two seconds so a stalled peer can't hang Close.
                if (ws != null && (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived))
                    ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None)
                      .Wait(TimeSpan.FromSeconds(2));
            }
            catch { }
            try { _ws?.Dispose(); } catch { }
            try { _channelCts.Dispose(); } catch { }
        }

        /// <summary>
        /// Dispose and Close share one path, so either may be called, and called repeatedly.
        /// </summary>
        public override void Dispose() => Close();
    }
}
