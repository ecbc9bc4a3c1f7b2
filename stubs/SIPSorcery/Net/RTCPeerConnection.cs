// Stands in for SIPSorcery.Net's RTCPeerConnection and its RTP types. It carries RTP (RFC 3550)
// and RFC 4733 telephone events over one UDP socket on this machine's loopback address (its only
// ICE host candidate) to the address and port the remote SDP names.
// Plain stand-ins, not the real thing: ICE does no connectivity checks (the state goes
// checking -> connected once both descriptions are set), STUN/TURN servers in the configuration
// are kept but not contacted (no relaying), and there is no DTLS-SRTP: media is sent as plain RTP
// with an RTP/AVP media line.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using SIPSorcery.SIP.App;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Net;

public enum RTCIceCredentialType
{
    password
}

public enum RTCIceConnectionState
{
    @new,
    checking,
    connected,
    failed,
    disconnected,
    closed
}

public enum RTCIceGatheringState
{
    @new,
    gathering,
    complete
}

public enum RTCPeerConnectionState
{
    @new,
    connecting,
    connected,
    failed,
    disconnected,
    closed
}

public class RTCIceServer
{
    public string urls;
    public string username;
    public string credential;
    public RTCIceCredentialType credentialType;
}

public class RTCConfiguration
{
    public List<RTCIceServer> iceServers;
}

public class RTCIceCandidate
{
    public string type { get; init; }
    public string protocol { get; init; }
    public string address { get; init; }
    public ushort port { get; init; }
    public string foundation { get; init; }
    public uint priority { get; init; }

    public override string ToString() => $"candidate:{foundation} 1 {protocol} {priority} {address} {port} typ {type}";
}

public class MediaStreamTrack
{
    public List<SDPAudioVideoMediaFormat> Capabilities { get; }
    public MediaStreamStatusEnum StreamStatus { get; set; }

    /// <summary>
    /// Here kind and isRemote are ignored, unlike SIPSorcery, whose track keeps them as its Kind
    /// and IsRemote properties.
    /// </summary>
    public MediaStreamTrack(SDPMediaTypesEnum kind, bool isRemote, List<SDPAudioVideoMediaFormat> capabilities,
        MediaStreamStatusEnum streamStatus = MediaStreamStatusEnum.SendRecv)
    {
        Capabilities = capabilities;
        StreamStatus = streamStatus;
    }
}

public class RTPHeader
{
    public int MarkerBit { get; set; }
    public int PayloadType { get; set; }
    public ushort SequenceNumber { get; set; }
    public uint Timestamp { get; set; }
    public uint SyncSource { get; set; }
}

public class RTPPacket
{
    public RTPHeader Header { get; } = new();
    public byte[] Payload { get; set; }

    /// <summary>
    /// The CSRC list and any header extension are only stepped over to find the payload and are not
    /// kept, unlike SIPSorcery, whose RTPHeader holds them.
    /// </summary>
    public static RTPPacket Parse(byte[] data, int length)
    {
        if (length < 12 || data[0] >> 6 != 2) return null;
        var csrcCount = data[0] & 0x0F;
        var offset = 12 + 4 * csrcCount;
        if ((data[0] & 0x10) != 0 && length >= offset + 4)
            offset += 4 + 4 * BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(offset + 2));
        if (offset > length) return null;
        var p = new RTPPacket { Payload = data.AsSpan(offset, length - offset).ToArray() };
        p.Header.MarkerBit = data[1] >> 7;
        p.Header.PayloadType = data[1] & 0x7F;
        p.Header.SequenceNumber = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(2));
        p.Header.Timestamp = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(4));
        p.Header.SyncSource = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(8));
        return p;
    }

    /// <summary>
    /// This stub always writes a bare 12-byte header (version 2, no padding, extension or CSRCs),
    /// unlike SIPSorcery, which writes those fields from the header's own values.
    /// </summary>
    public byte[] GetBytes()
    {
        var b = new byte[12 + Payload.Length];
        b[0] = 0x80;
        b[1] = (byte)((Header.MarkerBit << 7) | (Header.PayloadType & 0x7F));
        BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(2), Header.SequenceNumber);
        BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(4), Header.Timestamp);
        BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(8), Header.SyncSource);
        Payload.CopyTo(b, 12);
        return b;
    }
}

/// <summary>An RFC 4733 telephone event payload.</summary>
public class RTPEvent
{
    public byte EventID { get; init; }
    public bool EndOfEvent { get; init; }
    public ushort Volume { get; init; }
    public ushort Duration { get; init; }

    public static RTPEvent Parse(byte[] payload) => payload.Length < 4 ? null : new RTPEvent
    {
        EventID = payload[0],
        EndOfEvent = (payload[1] & 0x80) != 0,
        Volume = (ushort)(payload[1] & 0x3F),
        Duration = BinaryPrimitives.ReadUInt16BigEndian(payload.AsSpan(2))
    };

    public byte[] GetBytes()
    {
        var b = new byte[4];
        b[0] = EventID;
        b[1] = (byte)((EndOfEvent ? 0x80 : 0) | (Volume & 0x3F));
        BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(2), Duration);
        return b;
    }
}

public class RTCPeerConnection : IMediaSession
{
    private const int DtmfVolume = 10;
    private const int DtmfPacketMs = 20;

    private readonly RTCConfiguration _configuration;
    private readonly UdpClient _socket;
    private readonly object _sendLock = new();
    private readonly CancellationTokenSource _cts = new();
    private MediaStreamTrack _localTrack;
    private IPEndPoint _remoteRtp;
    private MediaStreamStatusEnum _remoteStatus = MediaStreamStatusEnum.SendRecv;
    private List<SDPAudioVideoMediaFormat> _negotiated = new();
    private SDPAudioVideoMediaFormat _sendFormat;
    private SDPAudioVideoMediaFormat _eventFormat;
    private ushort _seq = (ushort)Random.Shared.Next(ushort.MaxValue);
    private uint _timestamp = (uint)Random.Shared.Next();
    private readonly uint _ssrc = (uint)Random.Shared.Next();
    private int _sdpVersion;
    private bool _gathered;
    private bool _started;

    public RTCPeerConnection(RTCConfiguration configuration)
    {
        _configuration = configuration;
        _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    }

    public event Action<List<AudioFormat>> OnAudioFormatsNegotiated;
    public event Action<IPEndPoint, SDPMediaTypesEnum, RTPPacket> OnRtpPacketReceived;
    public event Action<IPEndPoint, RTPEvent, RTPHeader> OnRtpEvent;
    public event Action<RTCIceConnectionState> oniceconnectionstatechange;
    public event Action<RTCIceGatheringState> onicegatheringstatechange;
    public event Action<RTCIceCandidate> onicecandidate;
    public event Action<RTCIceCandidate, string> onicecandidateerror;
    public event Action<RTCPeerConnectionState> onconnectionstatechange;

    public SDP RemoteDescription { get; private set; }
    public bool IsClosed { get; private set; }
    private IPEndPoint LocalEndPoint => (IPEndPoint)_socket.Client.LocalEndPoint;

    public void addTrack(MediaStreamTrack track) => _localTrack = track;

    public void SetMediaStreamStatus(MediaStreamStatusEnum status)
    {
        if (_localTrack is not null) _localTrack.StreamStatus = status;
    }

    private void Gather()
    {
        if (_gathered) return;
        _gathered = true;
        onicegatheringstatechange?.Invoke(RTCIceGatheringState.gathering);
        onicecandidate?.Invoke(new RTCIceCandidate
        {
            type = "host", protocol = "udp", address = LocalEndPoint.Address.ToString(),
            port = (ushort)LocalEndPoint.Port, foundation = "1", priority = 2130706431
        });
        onicecandidate?.Invoke(null);
        onicegatheringstatechange?.Invoke(RTCIceGatheringState.complete);
    }

    private SDP BuildDescription(IEnumerable<SDPAudioVideoMediaFormat> formats, MediaStreamStatusEnum status)
    {
        Gather();
        var sdp = new SDP { ConnectionAddress = LocalEndPoint.Address.ToString(), Version = _sdpVersion++ };
        var media = new SDPMediaAnnouncement { Port = LocalEndPoint.Port, ConnectionAddress = null, Status = status };
        media.MediaFormats.AddRange(formats);
        sdp.Media.Add(media);
        return sdp;
    }

    public SDP CreateOffer() =>
        BuildDescription(_localTrack?.Capabilities ?? new(), _localTrack?.StreamStatus ?? MediaStreamStatusEnum.SendRecv);

    /// <summary>Answers the remote offer with the common formats (in the offer's order and payload
    /// types) and the direction that fits both sides.</summary>
    public SDP CreateAnswer()
    {
        var local = _localTrack?.StreamStatus ?? MediaStreamStatusEnum.SendRecv;
        var canSend = Sends(local) && Receives(_remoteStatus);
        var canReceive = Receives(local) && Sends(_remoteStatus);
        var status = canSend && canReceive ? MediaStreamStatusEnum.SendRecv
            : canSend ? MediaStreamStatusEnum.SendOnly
            : canReceive ? MediaStreamStatusEnum.RecvOnly : MediaStreamStatusEnum.Inactive;
        var formats = _negotiated.ToList();
        if (_eventFormat is not null) formats.Add(_eventFormat);
        return BuildDescription(formats, status);
    }

    private static bool Sends(MediaStreamStatusEnum s) => s is MediaStreamStatusEnum.SendRecv or MediaStreamStatusEnum.SendOnly;
    private static bool Receives(MediaStreamStatusEnum s) => s is MediaStreamStatusEnum.SendRecv or MediaStreamStatusEnum.RecvOnly;

    public SetDescriptionResultEnum SetRemoteDescription(SdpType type, SDP sdp)
    {
        var media = sdp.Media.FirstOrDefault(m => m.Media == SDPMediaTypesEnum.audio);
        if (media is null || _localTrack is null) return SetDescriptionResultEnum.AudioIncompatible;
        var ours = _localTrack.Capabilities;
        var common = media.MediaFormats.Where(r => !r.IsTelephoneEvent && ours.Any(l => l.Matches(r))).ToList();
        if (common.Count == 0) return SetDescriptionResultEnum.AudioIncompatible;

        var address = media.ConnectionAddress ?? sdp.ConnectionAddress;
        if (!IPAddress.TryParse(address, out var ip)) return SetDescriptionResultEnum.Error;
        lock (_sendLock)
        {
            _remoteRtp = new IPEndPoint(ip, media.Port);
            _remoteStatus = media.Status;
            _negotiated = common;
            _sendFormat = common[0];
            _eventFormat = media.MediaFormats.FirstOrDefault(r => r.IsTelephoneEvent && ours.Any(l => l.Matches(r)));
        }
        RemoteDescription = sdp;
        OnAudioFormatsNegotiated?.Invoke(common.Select(f => f.ToAudioFormat()).ToList());
        return SetDescriptionResultEnum.OK;
    }

    /// <summary>Starts receiving; the ICE stand-in then reports the connection as up.</summary>
    public Task Start()
    {
        if (_started || IsClosed) return Task.CompletedTask;
        _started = true;
        _ = Task.Run(ReceiveLoopAsync);
        SetIceState(RTCIceConnectionState.checking);
        SetIceState(RTCIceConnectionState.connected);
        onconnectionstatechange?.Invoke(RTCPeerConnectionState.connected);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only re-reports checking then connected; SIPSorcery's restartIce also renews the local ICE
    /// credentials.
    /// </summary>
    public void restartIce()
    {
        if (IsClosed) return;
        SetIceState(RTCIceConnectionState.checking);
        SetIceState(RTCIceConnectionState.connected);
    }

    private void SetIceState(RTCIceConnectionState state) => oniceconnectionstatechange?.Invoke(state);

    private async Task ReceiveLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            UdpReceiveResult result;
            try { result = await _socket.ReceiveAsync(_cts.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
            catch (ObjectDisposedException) { break; }
            catch (SocketException) { continue; }

            var packet = RTPPacket.Parse(result.Buffer, result.Buffer.Length);
            if (packet is null) continue;
            var eventFormat = _eventFormat;
            if (eventFormat is not null && packet.Header.PayloadType == eventFormat.ID)
            {
                if (RTPEvent.Parse(packet.Payload) is { } rtpEvent) OnRtpEvent?.Invoke(result.RemoteEndPoint, rtpEvent, packet.Header);
                continue;
            }
            OnRtpPacketReceived?.Invoke(result.RemoteEndPoint, SDPMediaTypesEnum.audio, packet);
        }
    }

    private bool CanSend => !IsClosed && _remoteRtp is not null
        && Sends(_localTrack?.StreamStatus ?? MediaStreamStatusEnum.SendRecv) && Receives(_remoteStatus);

    private void SendPacket(int payloadType, bool marker, uint timestamp, byte[] payload)
    {
        var packet = new RTPPacket { Payload = payload };
        packet.Header.PayloadType = payloadType;
        packet.Header.MarkerBit = marker ? 1 : 0;
        packet.Header.SequenceNumber = _seq++;
        packet.Header.Timestamp = timestamp;
        packet.Header.SyncSource = _ssrc;
        var bytes = packet.GetBytes();
        try { _socket.Send(bytes, bytes.Length, _remoteRtp); }
        catch (Exception) { /* closed or unreachable: the frame is lost, as on a network */ }
    }

    /// <summary>Sends one encoded audio frame in the negotiated format; the timestamp then moves on
    /// by its duration in RTP clock units.</summary>
    public void SendAudio(uint durationRtpUnits, byte[] sample)
    {
        lock (_sendLock)
        {
            if (!CanSend || _sendFormat is null) return;
            SendPacket(_sendFormat.ID, false, _timestamp, sample);
            _timestamp += durationRtpUnits;
        }
    }

    /// <summary>Sends one DTMF tone (0-9, 10 = *, 11 = #) as RFC 4733 events: a packet every
    /// 20 ms with the growing duration, the first marked, then the end packet three times.</summary>
    public async Task SendDtmf(byte tone, CancellationToken cancellationToken, int durationMs = 100)
    {
        SDPAudioVideoMediaFormat format;
        uint start;
        lock (_sendLock)
        {
            format = _eventFormat;
            start = _timestamp;
        }
        if (format is null) throw new InvalidOperationException("The remote party did not offer telephone-event");
        var unitsPerMs = format.ClockRate / 1000;
        for (var ms = DtmfPacketMs; ms <= durationMs; ms += DtmfPacketMs)
        {
            var ev = new RTPEvent { EventID = tone, Volume = DtmfVolume, Duration = (ushort)(ms * unitsPerMs) };
            lock (_sendLock) if (CanSend) SendPacket(format.ID, ms == DtmfPacketMs, start, ev.GetBytes());
            await Task.Delay(DtmfPacketMs, cancellationToken).ConfigureAwait(false);
        }
        var end = new RTPEvent { EventID = tone, EndOfEvent = true, Volume = DtmfVolume, Duration = (ushort)(durationMs * unitsPerMs) };
        lock (_sendLock)
        {
            for (var i = 0; i < 3; i++) if (CanSend) SendPacket(format.ID, false, start, end.GetBytes());
            _timestamp += (uint)(durationMs * unitsPerMs);
        }
    }

    /// <summary>
    /// The reason is ignored and no RTCP is sent, unlike SIPSorcery, which sends an RTCP BYE
    /// carrying the reason when the session closes.
    /// </summary>
    public void Close(string reason)
    {
        if (IsClosed) return;
        IsClosed = true;
        _cts.Cancel();
        _socket.Dispose();
        SetIceState(RTCIceConnectionState.closed);
        onconnectionstatechange?.Invoke(RTCPeerConnectionState.closed);
    }
}
