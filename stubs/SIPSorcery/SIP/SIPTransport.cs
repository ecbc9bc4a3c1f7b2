// Stands in for SIPSorcery.SIP's SIPTransport: sends and receives SIP messages over its channels
// and keeps client transactions (responses matched by Via branch and CSeq method; over reliable
// channels nothing is retransmitted). Requests of a known Call-ID go to the dialog or subscription
// that owns it; other requests raise SIPTransportRequestReceived.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SIPSorcery.SIP;

public delegate Task SIPTransportRequestAsyncDelegate(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPRequest sipRequest);

public class SIPTransport : IDisposable
{
    /// <summary>Time to wait for any answer to a request (RFC 3261 timer B/F).</summary>
    public static readonly TimeSpan TransactionTimeout = TimeSpan.FromSeconds(32);
    /// <summary>Time an INVITE that has had a provisional answer may wait for the final one.</summary>
    public static readonly TimeSpan InviteRingTimeout = TimeSpan.FromMinutes(3);

    private readonly List<SIPChannel> _channels = new();
    private readonly ConcurrentDictionary<string, ClientTransaction> _transactions = new();
    private readonly ConcurrentDictionary<string, Func<SIPRequest, Task>> _dialogHandlers = new();
    private readonly SemaphoreSlim _sendGate = new(1, 1);

    private sealed class ClientTransaction
    {
        public readonly TaskCompletionSource<SIPResponse> Final = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public Action<SIPResponse> Provisional;
        public volatile bool GotProvisional;
        public SIPRequest Request;
        public SIPEndPoint Destination;
    }

    /// <summary>The host part of this transport's Contact URIs (RFC 7118 .invalid form).</summary>
    public string ContactHost { get; } = Guid.NewGuid().ToString("N")[..12] + ".invalid";

    public event SIPTransportRequestAsyncDelegate SIPTransportRequestReceived;

    /// <summary>Raised for each request about to be sent, before it is serialised, so handlers
    /// may still add headers.</summary>
    public event Action<SIPEndPoint, SIPEndPoint, SIPRequest> SIPRequestOutTraceEvent;

    public void AddSIPChannel(SIPChannel channel)
    {
        channel.SIPMessageReceived = OnMessageReceived;
        lock (_channels) _channels.Add(channel);
    }

    public void Shutdown()
    {
        lock (_channels)
        {
            foreach (var c in _channels) c.Close();
            _channels.Clear();
        }
        foreach (var tx in _transactions.Values) tx.Final.TrySetResult(null);
    }

    public void Dispose() => Shutdown();

    private SIPChannel ChannelFor(SIPEndPoint dst)
    {
        lock (_channels)
            return _channels.FirstOrDefault(c => !c.Closed && (dst is null || c.IsProtocolSupported(dst.Protocol)));
    }

    /// <summary>A Contact URI for a user reachable through this transport.</summary>
    public SIPURI GetContactURI(string user, SIPEndPoint dst)
    {
        var protocol = ChannelFor(dst)?.SIPProtocol ?? SIPProtocolsEnum.ws;
        return new SIPURI(user, ContactHost, $";transport={protocol}");
    }

    /// <summary>Requests of this Call-ID whose To tag is <paramref name="localTag"/> go to the
    /// handler (a CANCEL, which has no To tag, to the handler added with localTag "uas").</summary>
    internal void AddDialogHandler(string callId, string localTag, Func<SIPRequest, Task> handler) =>
        _dialogHandlers[callId + "|" + localTag] = handler;

    internal void RemoveDialogHandler(string callId, string localTag) => _dialogHandlers.TryRemove(callId + "|" + localTag, out _);

    public async Task<SocketError> SendRequestAsync(SIPEndPoint dst, SIPRequest request)
    {
        var channel = ChannelFor(dst);
        if (channel is null) return SocketError.NotConnected;
        if (request.Header.Vias.Count == 0)
            request.Header.Vias.Add(new SIPViaHeader(channel.SIPProtocol.ToString().ToUpperInvariant(), ContactHost, SIPText.NewBranch()));
        SIPRequestOutTraceEvent?.Invoke(null, dst, request);
        return await SendAsync(channel, dst, request.ToString()).ConfigureAwait(false);
    }

    public Task<SocketError> SendResponseAsync(SIPResponse response)
    {
        var remote = response.RemoteSIPEndPoint;
        SIPChannel channel;
        lock (_channels)
            channel = _channels.FirstOrDefault(c => c.ID == remote?.ChannelID) ?? _channels.FirstOrDefault(c => !c.Closed);
        return channel is null ? Task.FromResult(SocketError.NotConnected) : SendAsync(channel, remote, response.ToString());
    }

    /// <summary>One message at a time: a WebSocket takes no overlapping sends, and responses
    /// must leave in the order they were made.</summary>
    private async Task<SocketError> SendAsync(SIPChannel channel, SIPEndPoint dst, string text)
    {
        dst ??= new SIPEndPoint(channel.SIPProtocol, IPAddress.None, 0);
        var bytes = Encoding.UTF8.GetBytes(text);
        await _sendGate.WaitAsync().ConfigureAwait(false);
        try
        {
            return channel.IsSecure
                ? await channel.SendSecureAsync(dst, bytes, null, true, dst.ConnectionID).ConfigureAwait(false)
                : await channel.SendAsync(dst, bytes, true, dst.ConnectionID).ConfigureAwait(false);
        }
        finally
        {
            _sendGate.Release();
        }
    }

    /// <summary>
    /// Sends a request as a client transaction and returns its final response, or null on
    /// timeout or send failure. Provisional responses go to <paramref name="provisional"/>. A
    /// non-2xx final answer to an INVITE is acknowledged here.
    /// </summary>
    public async Task<SIPResponse> SendTransactionAsync(SIPEndPoint dst, SIPRequest request,
        Action<SIPResponse> provisional = null, CancellationToken cancellationToken = default)
    {
        var channel = ChannelFor(dst);
        if (channel is null) return null;
        if (request.Header.Vias.Count == 0)
            request.Header.Vias.Add(new SIPViaHeader(channel.SIPProtocol.ToString().ToUpperInvariant(), ContactHost, SIPText.NewBranch()));
        var key = request.Header.Vias[0].Branch + request.Method;
        var tx = new ClientTransaction { Provisional = provisional, Request = request, Destination = dst };
        _transactions[key] = tx;
        try
        {
            if (await SendRequestAsync(dst, request).ConfigureAwait(false) != SocketError.Success) return null;
            var started = DateTime.UtcNow;
            while (!tx.Final.Task.IsCompleted)
            {
                var limit = tx.GotProvisional && request.Method == SIPMethodsEnum.INVITE ? InviteRingTimeout : TransactionTimeout;
                var left = started + limit - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return null;
                try { await Task.WhenAny(tx.Final.Task, Task.Delay(TimeSpan.FromMilliseconds(Math.Min(left.TotalMilliseconds, 500)), cancellationToken)).ConfigureAwait(false); }
                catch (OperationCanceledException) { }
                if (cancellationToken.IsCancellationRequested) return null;
            }
            return await tx.Final.Task.ConfigureAwait(false);
        }
        finally
        {
            _transactions.TryRemove(key, out _);
        }
    }

    private async Task OnMessageReceived(SIPChannel channel, SIPEndPoint local, SIPEndPoint remote, byte[] buffer)
    {
        SIPMessageBase message;
        try
        {
            message = SIPMessageBase.Parse(channel.SIPEncoding.GetString(buffer));
        }
        catch (Exception)
        {
            return; // not a SIP message this stand-in can read
        }
        message.LocalSIPEndPoint = local;
        message.RemoteSIPEndPoint = remote;

        if (message is SIPResponse response)
        {
            var via = response.Header.Vias.FirstOrDefault();
            if (via is null || !_transactions.TryGetValue(via.Branch + response.Header.CSeqMethod, out var tx)) return;
            if (response.StatusCode < 200)
            {
                tx.GotProvisional = true;
                tx.Provisional?.Invoke(response);
                return;
            }
            if (tx.Request.Method == SIPMethodsEnum.INVITE && response.StatusCode >= 300)
                await SendRequestAsync(tx.Destination, BuildNon2xxAck(tx.Request, response)).ConfigureAwait(false);
            tx.Final.TrySetResult(response);
            return;
        }

        var request = (SIPRequest)message;
        try
        {
            var localTag = request.Method == SIPMethodsEnum.CANCEL ? "uas" : request.Header.To?.ToTag;
            if (localTag is not null && _dialogHandlers.TryGetValue(request.Header.CallId + "|" + localTag, out var dialogHandler))
            {
                await dialogHandler(request).ConfigureAwait(false);
            }
            else if (request.Header.To?.ToTag is not null)
            {
                if (request.Method != SIPMethodsEnum.ACK)
                    await SendResponseAsync(SIPResponse.GetResponse(request, SIPResponseStatusCodesEnum.CallLegTransactionDoesNotExist, null)).ConfigureAwait(false);
            }
            else if (SIPTransportRequestReceived is { } handlers)
            {
                foreach (SIPTransportRequestAsyncDelegate h in handlers.GetInvocationList())
                    await h(local, remote, request).ConfigureAwait(false);
            }
        }
        catch (Exception)
        {
            // A failing handler must not stop the channel's receive loop.
        }
    }

    private static SIPRequest BuildNon2xxAck(SIPRequest invite, SIPResponse response)
    {
        var ack = new SIPRequest(SIPMethodsEnum.ACK, invite.URI);
        ack.Header.Vias.Add(invite.Header.Vias[0]);
        ack.Header.Routes = invite.Header.Routes.ToList();
        ack.Header.From = invite.Header.From;
        ack.Header.To = response.Header.To;
        ack.Header.CallId = invite.Header.CallId;
        ack.Header.CSeq = invite.Header.CSeq;
        ack.Header.CSeqMethod = SIPMethodsEnum.ACK;
        return ack;
    }
}
