using SIPSorcery.Net;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;

namespace Softphone.Tests.Sip;

/// <summary>
/// A plain SIP phone at the far end of a softphone call (the SIP library used directly, as any
/// other phone would be), for what the softphone has no API to observe: the DTMF it receives and
/// the transfer it is asked to make. It answers every call; asked to transfer, it calls the
/// target with its own account and reports that call's answer back.
/// </summary>
public sealed class FarPhone : IDisposable
{
    private readonly string _user;
    public SIPTransport Transport { get; } = SipTestServer.NewTransport();
    public RTCPeerConnection Pc { get; } = SipTestServer.NewPeerConnection();
    public SIPUserAgent? Agent { get; private set; }
    public List<byte> Tones { get; } = new();
    /// <summary>Whether any RFC 4733 telephone event came in the RTP stream.</summary>
    public bool SawRtpEvents { get; private set; }
    public SIPURI? TransferTarget { get; private set; }

    private FarPhone(string user)
    {
        _user = user;
        Pc.OnRtpEvent += (_, _, _) => SawRtpEvents = true;
        Transport.SIPTransportRequestReceived += async (_, _, request) =>
        {
            if (request.Method != SIPMethodsEnum.INVITE) return;
            var agent = Agent = new SIPUserAgent(Transport, SipTestServer.WsEndPoint);
            agent.OnDtmfTone += (tone, _) => { lock (Tones) Tones.Add(tone); };
            agent.OnTransferRequested += (target, replaces) =>
            {
                TransferTarget = target;
                _ = CallTransferTargetAsync(agent, target);
                return true;
            };
            await agent.Answer(agent.AcceptCall(request), Pc);
        };
    }

    public static async Task<FarPhone> RegisterAsync(string user)
    {
        var phone = new FarPhone(user);
        Assert.True(await SipTestServer.RegisterAsync(phone.Transport, user, SipTestServer.Password(user)));
        return phone;
    }

    private async Task CallTransferTargetAsync(SIPUserAgent transferee, SIPURI target)
    {
        var agent = new SIPUserAgent(Transport, SipTestServer.WsEndPoint);
        var descriptor = new SIPCallDescriptor(_user, SipTestServer.Password(_user), target.ToString(),
            $"sip:{_user}@{SipTestServer.Domain}", null, null, null, null, SIPCallDirection.Out, "application/sdp", null, null);
        var answered = await agent.Call(descriptor, SipTestServer.NewPeerConnection());
        await transferee.NotifyTransferProgress(answered ? SIPResponseStatusCodesEnum.Ok : SIPResponseStatusCodesEnum.Decline);
    }

    public void Dispose() => Transport.Dispose();
}
