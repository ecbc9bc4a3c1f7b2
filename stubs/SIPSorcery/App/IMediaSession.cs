// Stands in for SIPSorcery.SIP.App's IMediaSession: what the user agent needs of a media session
// (RTCPeerConnection here) to offer/answer SDP, hold, send DTMF and end.
using System.Net;
using SIPSorcery.Net;

namespace SIPSorcery.SIP.App;

public interface IMediaSession
{
    SDP RemoteDescription { get; }
    bool IsClosed { get; }
    event Action<IPEndPoint, RTPEvent, RTPHeader> OnRtpEvent;

    SDP CreateOffer();
    SDP CreateAnswer();
    SetDescriptionResultEnum SetRemoteDescription(SdpType type, SDP sdp);
    void SetMediaStreamStatus(MediaStreamStatusEnum status);
    Task Start();
    Task SendDtmf(byte tone, CancellationToken cancellationToken, int durationMs = 100);
    void Close(string reason);
}
