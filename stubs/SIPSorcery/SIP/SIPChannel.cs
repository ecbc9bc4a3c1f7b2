// Stands in for SIPSorcery.SIP's SIPChannel and SIPClientWebSocketChannel: a channel carries SIP
// messages to and from the transport; the WebSocket client channel connects (RFC 7118, sub-protocol
// "sip", one message per text frame) to ws:// or wss:// at the destination address and port.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;

namespace SIPSorcery.SIP;

public delegate Task SIPMessageReceivedAsyncDelegate(SIPChannel sipChannel, SIPEndPoint localEndPoint, SIPEndPoint remoteEndPoint, byte[] buffer);

public abstract class SIPChannel : IDisposable
{
    public string ID { get; } = Guid.NewGuid().ToString("N")[..8];
    public SIPProtocolsEnum SIPProtocol { get; protected set; }
    public bool IsSecure { get; protected set; }
    public bool IsReliable { get; protected set; }
    public bool Closed { get; protected set; }
    public Encoding SIPEncoding { get; set; } = Encoding.UTF8;

    /// <summary>Set by the transport the channel is added to; called for each whole message.</summary>
    public SIPMessageReceivedAsyncDelegate SIPMessageReceived;

    public abstract Task<SocketError> SendAsync(SIPEndPoint dstEndPoint, byte[] buffer, bool canInitiateConnection, string connectionIDHint = null);
    public abstract Task<SocketError> SendSecureAsync(SIPEndPoint dstEndPoint, byte[] buffer, string serverCertificateName, bool canInitiateConnection, string connectionIDHint = null);
    public abstract bool HasConnection(string connectionID);
    public abstract bool HasConnection(SIPEndPoint remoteEndPoint);
    public abstract bool HasConnection(Uri serverUri);
    public abstract bool IsAddressFamilySupported(AddressFamily addresFamily);
    public abstract bool IsProtocolSupported(SIPProtocolsEnum protocol);
    public abstract void Close();
    public abstract void Dispose();
}

public class SIPClientWebSocketChannel : SIPChannel
{
    private readonly ConcurrentDictionary<string, ClientWebSocket> _sockets = new();
    private readonly SemaphoreSlim _connectGate = new(1, 1);
    private readonly CancellationTokenSource _cts = new();

    public SIPClientWebSocketChannel()
    {
        SIPProtocol = SIPProtocolsEnum.ws;
        IsReliable = true;
    }

    private static Uri ServerUri(SIPEndPoint dst) =>
        new($"{(dst.Protocol == SIPProtocolsEnum.wss ? "wss" : "ws")}://{dst.Address}:{dst.Port}/");

    public override Task<SocketError> SendAsync(SIPEndPoint dstEndPoint, byte[] buffer, bool canInitiateConnection, string connectionIDHint = null)
        => SendToAsync(dstEndPoint, buffer);

    public override Task<SocketError> SendSecureAsync(SIPEndPoint dstEndPoint, byte[] buffer, string serverCertificateName, bool canInitiateConnection, string connectionIDHint = null)
        => SendToAsync(dstEndPoint, buffer);

    private async Task<SocketError> SendToAsync(SIPEndPoint dst, byte[] buffer)
    {
        if (Closed) return SocketError.OperationAborted;
        var uri = ServerUri(dst);
        try
        {
            var ws = await ConnectAsync(uri, dst).ConfigureAwait(false);
            await ws.SendAsync(buffer, WebSocketMessageType.Text, true, _cts.Token).ConfigureAwait(false);
            return SocketError.Success;
        }
        catch (Exception)
        {
            return SocketError.ConnectionRefused;
        }
    }

    private async Task<ClientWebSocket> ConnectAsync(Uri uri, SIPEndPoint dst)
    {
        var key = uri.ToString();
        if (_sockets.TryGetValue(key, out var open) && open.State == WebSocketState.Open) return open;
        await _connectGate.WaitAsync(_cts.Token).ConfigureAwait(false);
        try
        {
            if (_sockets.TryGetValue(key, out open) && open.State == WebSocketState.Open) return open;
            var ws = new ClientWebSocket();
            ws.Options.AddSubProtocol("sip");
            await ws.ConnectAsync(uri, _cts.Token).ConfigureAwait(false);
            _sockets[key] = ws;
            var remote = new SIPEndPoint(dst.Protocol, dst.Address, dst.Port, ID, key);
            var local = new SIPEndPoint(dst.Protocol, IPAddress.Any, 0, ID, key);
            _ = Task.Run(() => ReceiveLoopAsync(ws, local, remote));
            return ws;
        }
        finally
        {
            _connectGate.Release();
        }
    }

    private async Task ReceiveLoopAsync(ClientWebSocket ws, SIPEndPoint local, SIPEndPoint remote)
    {
        var buffer = new byte[65536];
        var message = new MemoryStream();
        try
        {
            while (ws.State == WebSocketState.Open && !_cts.IsCancellationRequested)
            {
                var result = await ws.ReceiveAsync(buffer, _cts.Token).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close) break;
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage) continue;
                var bytes = message.ToArray();
                message.SetLength(0);
                var handler = SIPMessageReceived;
                if (handler != null) await handler(this, local, remote, bytes).ConfigureAwait(false);
            }
        }
        catch (Exception)
        {
            // The socket ended; the next send reconnects.
        }
    }

    public override bool HasConnection(string connectionID) =>
        _sockets.TryGetValue(connectionID, out var ws) && ws.State == WebSocketState.Open;

    public override bool HasConnection(SIPEndPoint remoteEndPoint) => HasConnection(ServerUri(remoteEndPoint).ToString());

    public override bool HasConnection(Uri serverUri) => HasConnection(serverUri.ToString());

    public override bool IsAddressFamilySupported(AddressFamily addresFamily) => true;

    public override bool IsProtocolSupported(SIPProtocolsEnum protocol) =>
        protocol == SIPProtocolsEnum.ws || protocol == SIPProtocolsEnum.wss;

    public override void Close()
    {
        if (Closed) return;
        Closed = true;
        _cts.Cancel();
        foreach (var ws in _sockets.Values)
        {
            try { ws.Abort(); ws.Dispose(); } catch { }
        }
        _sockets.Clear();
    }

    public override void Dispose() => Close();
}
