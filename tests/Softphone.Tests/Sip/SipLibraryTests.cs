using SIPSorcery.Net;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;

namespace Softphone.Tests.Sip;

/// <summary>
/// The SIP/RTP library the softphone calls, against the local SIP server: registration, and a
/// call from alice to bob (ringing, answer, RTP both ways, DTMF, hold/resume, transfer, BYE), and
/// alice's voicemail subscription answered by the account "vm".
/// </summary>
[Collection(SipTestServer.Collection)]
public class SipLibraryTests
{
    [Theory]
    [InlineData("alice", true)]
    [InlineData("bob", true)]
    [InlineData("alice", false)]
    public async Task Register_AcceptsTheRightPasswordOnly(string user, bool rightPassword)
    {
        using var transport = SipTestServer.NewTransport();
        var password = rightPassword ? SipTestServer.Password(user) : "wrong-" + SipTestServer.Password(user);

        Assert.Equal(rightPassword, await SipTestServer.RegisterAsync(transport, user, password));
    }

    /// <summary>alice calls bob, bob rings and answers: the parts of a connected call.</summary>
    private sealed class Call : IDisposable
    {
        public readonly SIPTransport AliceTransport = SipTestServer.NewTransport();
        public readonly SIPTransport BobTransport = SipTestServer.NewTransport();
        public SIPUserAgent Alice;
        public SIPUserAgent Bob;
        public readonly RTCPeerConnection AlicePc = SipTestServer.NewPeerConnection();
        public readonly RTCPeerConnection BobPc = SipTestServer.NewPeerConnection();
        public bool AliceHeardRinging;

        public SIPServerUserAgent BobUas;
        public Task<bool> Answered;

        public async Task ConnectAsync()
        {
            await RingAsync();
            Assert.True(await Bob.Answer(BobUas, BobPc));
            Assert.True(await Answered.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        /// <summary>alice calls bob; returns once alice hears bob ringing.</summary>
        public async Task RingAsync()
        {
            Assert.True(await SipTestServer.RegisterAsync(BobTransport, "bob", SipTestServer.Password("bob")));
            var invite = new TaskCompletionSource<SIPRequest>(TaskCreationOptions.RunContinuationsAsynchronously);
            BobTransport.SIPTransportRequestReceived += (_, _, req) =>
            {
                if (req.Method == SIPMethodsEnum.INVITE) invite.TrySetResult(req);
                return Task.CompletedTask;
            };

            Alice = new SIPUserAgent(AliceTransport, SipTestServer.WsEndPoint);
            Alice.ClientCallRinging += _ => AliceHeardRinging = true;
            var descriptor = new SIPCallDescriptor("alice", SipTestServer.Password("alice"), $"sip:bob@{SipTestServer.Domain}",
                $"sip:alice@{SipTestServer.Domain}", null, null, null, null, SIPCallDirection.Out, "application/sdp", null, null);
            Answered = Alice.Call(descriptor, AlicePc);

            var request = await invite.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Bob = new SIPUserAgent(BobTransport, SipTestServer.WsEndPoint);
            BobUas = Bob.AcceptCall(request);
            BobUas.Progress(SIPResponseStatusCodesEnum.Ringing, null, null, null, null);
            await SipTestServer.WaitUntil(() => AliceHeardRinging, "ringing at alice");
            Assert.Equal(SetDescriptionResultEnum.OK, BobPc.SetRemoteDescription(SdpType.offer, SDP.ParseSDPDescription(request.Body)));
        }

        public void Dispose()
        {
            AliceTransport.Dispose();
            BobTransport.Dispose();
        }
    }

    [Fact]
    public async Task Call_RingsIsAnsweredAndCarriesRtpBothWays()
    {
        using var call = new Call();
        int atAlice = 0, atBob = 0;
        call.AlicePc.OnRtpPacketReceived += (_, _, p) => { if (p.Header.PayloadType == 0) Interlocked.Increment(ref atAlice); };
        call.BobPc.OnRtpPacketReceived += (_, _, p) => { if (p.Header.PayloadType == 0) Interlocked.Increment(ref atBob); };
        await call.ConnectAsync();

        for (var i = 0; i < 10; i++)
        {
            call.AlicePc.SendAudio(160, new byte[160]);
            call.BobPc.SendAudio(160, new byte[160]);
        }

        await SipTestServer.WaitUntil(() => atAlice == 10 && atBob == 10, "10 RTP frames each way");
    }

    [Fact]
    public async Task Dtmf_ReachesTheFarEndAsTelephoneEvents()
    {
        using var call = new Call();
        var tones = new List<byte>();
        await call.ConnectAsync();
        call.Bob.OnDtmfTone += (tone, _) => { lock (tones) tones.Add(tone); };

        await call.Alice.SendDtmf(5);
        await call.Alice.SendDtmf(11);

        await SipTestServer.WaitUntil(() => tones.Count == 2, "two DTMF tones at bob");
        Assert.Equal(new byte[] { 5, 11 }, tones);
    }

    [Fact]
    public async Task HoldAndResume_StopAndRestartTheHeldSidesAudio()
    {
        using var call = new Call();
        var atAlice = 0;
        call.AlicePc.OnRtpPacketReceived += (_, _, _) => Interlocked.Increment(ref atAlice);
        await call.ConnectAsync();

        await call.Alice.PutOnHold();
        Assert.True(call.Bob.IsOnRemoteHold);
        call.BobPc.SendAudio(160, new byte[160]);
        await Task.Delay(200);
        Assert.Equal(0, atAlice);

        await call.Alice.TakeOffHold();
        Assert.False(call.Bob.IsOnRemoteHold);
        call.BobPc.SendAudio(160, new byte[160]);
        await SipTestServer.WaitUntil(() => atAlice == 1, "audio after resume");
    }

    [Fact]
    public async Task HangupWhileRinging_CancelsTheCallAtBothEnds()
    {
        using var call = new Call();
        await call.RingAsync();
        var bobCancelled = false;
        call.BobUas.CallCancelled += _ => bobCancelled = true;

        call.Alice.Hangup();

        Assert.False(await call.Answered.WaitAsync(TimeSpan.FromSeconds(10)));
        await SipTestServer.WaitUntil(() => bobCancelled, "CANCEL at bob");
        Assert.False(await call.Bob.Answer(call.BobUas, call.BobPc));
    }

    [Fact]
    public async Task Bye_EndsTheCallAtBothEnds()
    {
        using var call = new Call();
        await call.ConnectAsync();
        var aliceHungUp = false;
        call.Alice.OnCallHungup += _ => aliceHungUp = true;

        call.Bob.Hangup();

        await SipTestServer.WaitUntil(() => aliceHungUp, "BYE at alice");
        Assert.False(call.Alice.IsCallActive);
        Assert.False(call.Bob.IsCallActive);
    }

    [Fact]
    public async Task BlindTransfer_SucceedsWhenTheFarEndReportsTheNewCallAnswered()
    {
        using var call = new Call();
        await call.ConnectAsync();
        SIPURI? target = null;
        call.Bob.OnTransferRequested += (uri, _) => { target = uri; return true; };

        var transfer = call.Alice.BlindTransfer(SIPURI.ParseSIPURI($"sip:carol@{SipTestServer.Domain}"), TimeSpan.FromSeconds(10), default);
        await SipTestServer.WaitUntil(() => target is not null, "REFER at bob");
        Assert.Equal("carol", target!.User);
        await call.Bob.NotifyTransferProgress(SIPResponseStatusCodesEnum.Ok);

        Assert.True(await transfer);
    }

    [Fact]
    public async Task MessageSummary_SubscriptionReceivesTheVoicemailNotify()
    {
        using var aliceTransport = SipTestServer.NewTransport();
        using var vmTransport = SipTestServer.NewTransport();
        Assert.True(await SipTestServer.RegisterAsync(vmTransport, "vm", SipTestServer.Password("vm")));
        vmTransport.SIPTransportRequestReceived += async (_, _, req) =>
        {
            if (req.Method != SIPMethodsEnum.SUBSCRIBE) return;
            var ok = SIPResponse.GetResponse(req, SIPResponseStatusCodesEnum.Ok, null);
            ok.Header.To.ToTag = "vm1";
            ok.Header.Expires = req.Header.Expires;
            ok.Header.Contact.Add(new SIPContactHeader(null, vmTransport.GetContactURI("vm", SipTestServer.WsEndPoint)));
            await vmTransport.SendResponseAsync(ok);
            var notify = SIPDialogue.FromUAS(req, "vm1").GetInDialogRequest(SIPMethodsEnum.NOTIFY);
            notify.Header.Event = "message-summary";
            notify.Header.SubscriptionState = "active";
            notify.Header.Contact.Add(ok.Header.Contact[0]);
            notify.Header.ContentType = "application/simple-message-summary";
            notify.Body = "Messages-Waiting: yes\r\nVoice-Message: 2/1 (0/0)\r\n";
            _ = vmTransport.SendTransactionAsync(SipTestServer.WsEndPoint, notify);
        };
        var body = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var client = new SIPNotifierClient(aliceTransport, SipTestServer.WsEndPoint, SIPEventPackagesEnum.MessageSummary,
            new SIPURI("alice", SipTestServer.Domain, null), "alice", SipTestServer.Domain, SipTestServer.Password("alice"), 300, null);
        client.NotificationReceived += (_, b) => body.TrySetResult(b);

        client.Start();

        Assert.Contains("Voice-Message: 2/1", await body.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        client.Stop();
    }
}
