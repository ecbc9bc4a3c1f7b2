using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging;
using SIPSorcery.SIP;

namespace Softphone.Shared.Services.Sip;

/// <summary>
/// One secure WebSocket connection to a SIP server (RFC 7118), shared through
/// <see cref="WssSipConnectionPool"/>. It owns the SIP transport bound to a
/// <see cref="HostnameAwareWebSocketChannel"/>; when the socket drops (or a user reports it as
/// dead) the transport is rebuilt on a fresh socket and <see cref="StateChanged"/> goes
/// Reconnecting → Connected, which is the engine's cue to register again.
///
/// Incoming SIP messages pass through <see cref="SipTransportProtection"/> and a
/// <see cref="SipTransportHealthMonitor"/> restarts the transport when it looks stuck.
/// </summary>
public sealed class WssSipConnection : IDisposable
{
    // RFC 5626 keep-alive: a bare CRLF pair, which opens the socket without sending SIP.
    private static readonly byte[] KeepAlive = Encoding.ASCII.GetBytes("\r\n\r\n");
    private static readonly TimeSpan[] ReconnectDelays =
        { TimeSpan.Zero, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5) };

    private readonly ILoggerFactory? _loggerFactory;
    private readonly ILogger? _logger;
    private readonly SipTransportProtection _protection;
    private readonly SipTransportHealthMonitor _healthMonitor;
    private readonly SemaphoreSlim _rebuildGate = new(1, 1);
    private volatile bool _closed;

    internal WssSipConnection(WssEndpointKey endpoint, ILoggerFactory? loggerFactory)
    {
        Endpoint = endpoint;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory?.CreateLogger<WssSipConnection>();
        OutboundProxy = new SIPEndPoint(SIPProtocolsEnum.wss,
            IPAddress.TryParse(endpoint.Host, out var address) ? address : IPAddress.None, endpoint.Port);
        _protection = new SipTransportProtection(loggerFactory?.CreateLogger<SipTransportProtection>());
        // The connection carries no calls of its own; the monitor restarts it only for runaway traffic.
        _healthMonitor = new SipTransportHealthMonitor(
            loggerFactory?.CreateLogger<SipTransportHealthMonitor>(),
            () => 0,
            () => ReportDisconnectedAsync("transport health check"),
            _protection);
    }

    public WssEndpointKey Endpoint { get; }

    /// <summary>Where requests are sent: the server of <see cref="Endpoint"/>.</summary>
    public SIPEndPoint OutboundProxy { get; }

    /// <summary>The SIP transport over the current socket; null while it is being rebuilt.</summary>
    public SIPTransport? Transport { get; private set; }

    public WssConnectionState State { get; private set; } = WssConnectionState.Idle;

    public event EventHandler<WssConnectionStateChangedEventArgs>? StateChanged;

    /// <summary>Raised for each request before it is sent, so headers may still be added.</summary>
    public event Action<SIPRequest>? RequestSending;

    /// <summary>Opens the first socket. Throws when the server cannot be reached.</summary>
    internal async Task ConnectAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        SetState(WssConnectionState.Connecting);
        if (!await BuildTransportAsync().ConfigureAwait(false))
        {
            Close();
            throw new IOException($"Could not connect to {Endpoint}");
        }
        SetState(WssConnectionState.Connected);
        _healthMonitor.Start();
    }

    /// <summary>
    /// Drops the current socket and transport and connects again on a fresh one.
    /// </summary>
    public async Task ReportDisconnectedAsync(string reason)
    {
        if (_closed) return;
        await _rebuildGate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_closed) return;
            _logger?.LogWarning("[WSS-CONN] {Endpoint} reported disconnected ({Reason}) — reconnecting", Endpoint, reason);
            SetState(WssConnectionState.Reconnecting);
            TearDownTransport();
            for (var attempt = 0; !_closed; attempt++)
            {
                await Task.Delay(ReconnectDelays[Math.Min(attempt, ReconnectDelays.Length - 1)]).ConfigureAwait(false);
                if (await BuildTransportAsync().ConfigureAwait(false))
                {
                    // Closed while the new socket was opening: it is not kept.
                    if (_closed) TearDownTransport();
                    else SetState(WssConnectionState.Connected);
                    return;
                }
            }
        }
        finally
        {
            _rebuildGate.Release();
        }
    }

    private async Task<bool> BuildTransportAsync()
    {
        var channel = new HostnameAwareWebSocketChannel(Endpoint, _loggerFactory?.CreateLogger<HostnameAwareWebSocketChannel>());
        var transport = new SIPTransport();
        transport.AddSIPChannel(channel);
        var deliver = channel.SIPMessageReceived;
        channel.SIPMessageReceived = (ch, local, remote, buffer) =>
            _protection.TryProcessMessageAsync(() => deliver(ch, local, remote, buffer));
        transport.SIPRequestOutTraceEvent += (_, _, request) => RequestSending?.Invoke(request);

        var result = await channel.SendAsync(OutboundProxy, KeepAlive, true).ConfigureAwait(false);
        if (result != SocketError.Success)
        {
            _logger?.LogWarning("[WSS-CONN] Connect to {Endpoint} failed: {Result}", Endpoint, result);
            transport.Shutdown();
            return false;
        }

        channel.LoopClosed += (_, why) => _ = ReportDisconnectedAsync(why);
        Transport = transport;
        return true;
    }

    private void TearDownTransport()
    {
        var transport = Transport;
        Transport = null;
        try { transport?.Shutdown(); }
        catch (Exception ex) { _logger?.LogDebug(ex, "[WSS-CONN] Transport shutdown threw (benign)"); }
    }

    private void SetState(WssConnectionState state)
    {
        var previous = State;
        State = state;
        try { StateChanged?.Invoke(this, new WssConnectionStateChangedEventArgs(previous, state)); }
        catch (Exception ex) { _logger?.LogWarning(ex, "[WSS-CONN] StateChanged handler threw"); }
    }

    /// <summary>Closes the socket for good (the pool calls this when the last user releases it).</summary>
    internal void Close()
    {
        if (_closed) return;
        _closed = true;
        _healthMonitor.Dispose();
        TearDownTransport();
        SetState(WssConnectionState.Closed);
    }

    public void Dispose() => Close();
}
