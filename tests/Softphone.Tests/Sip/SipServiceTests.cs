/*
 * Runs end-to-end calling scenarios between SipPhone instances registered on the local SIP server.
 * The tests share the SIP server collection, so registrations of the same accounts do not overlap.
 * Most call tests use the nested Call helper: alice calls bob, bob's incoming-call event is
 * awaited and answered, and the helper waits until alice reports Connected. Audio checks read the
 * FakeAudioDevice counters, and waits go through SipTestServer.WaitUntil. In the DTMF and transfer
 * tests bob is a FarPhone, and the voicemail test answers SUBSCRIBE itself on a raw SIPSorcery
 * transport.
 */
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using Softphone.Shared.ViewModels;

namespace Softphone.Tests.Sip;

/// <summary>
/// The calling jobs through SipService and CallLifecycleService, as the desktop app joins them,
/// against the local SIP server: phone A (alice) calls phone B (bob); carol is the transfer
/// target; the account "vm" plays the voicemail server.
/// </summary>
[Collection(SipTestServer.Collection)]
public class SipServiceTests
{
    /// <summary>
    /// The wrong-password case covers the failure path: the call returns false, the stored status
    /// becomes Failed, and the account is absent from RegisteredAccounts.
    /// </summary>
    [Theory]
    [InlineData("alice", true)]
    [InlineData("bob", true)]
    [InlineData("alice", false)]
    public async Task AccountRegistersOnlyWithTheRightPassword(string user, bool rightPassword)
    {
        using var phone = await SipPhone.CreateAsync(user, rightPassword ? null : "wrong-password");

        Assert.Equal(rightPassword, await phone.Sip.RegisterAccountAsync(phone.Account));

        var stored = await phone.Accounts.GetAccountAsync(phone.Account.Id);
        Assert.Equal(rightPassword ? SipRegistrationStatus.Registered : SipRegistrationStatus.Failed, stored!.RegistrationStatus);
        Assert.Equal(rightPassword, phone.Sip.RegisteredAccounts.Any(a => a.Id == phone.Account.Id));
    }

    [Fact]
    public async Task ForcedReRegisterRebuildsTheConnectionAndStillTakesCalls()
    {
        using var a = await SipPhone.RegisteredAsync("alice");
        using var b = await SipPhone.RegisteredAsync("bob");
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the handler
        // that raised ShowIncomingCallUI.
        var ringing = new TaskCompletionSource<CallViewModel>(TaskCreationOptions.RunContinuationsAsynchronously);
        a.Calls.ShowIncomingCallUI += (_, vm) => ringing.TrySetResult(vm);

        Assert.True(await a.Sip.ForceReRegisterAccountAsync(a.Account.Id));
        // Polls until A reports registered again on the rebuilt connection, before bob dials.
        await SipTestServer.WaitUntil(() => a.Sip.IsRegistered, "A registered again");

        await b.Calls.MakeCallAsync("alice");
        // A call from bob reaching A shows that the rebuilt connection still receives incoming
        // calls.
        Assert.Equal("bob", (await ringing.Task.WaitAsync(TimeSpan.FromSeconds(10))).Number);
    }

    /// <summary>A calls B; B rings (its incoming-call screen) and answers.</summary>
    private sealed class Call : IDisposable
    {
        public SipPhone A = null!, B = null!;
        /// <summary>
        /// AId is the call id returned by A's MakeCallAsync; BId is the id from B's incoming-call
        /// event.
        /// </summary>
        public string AId = null!, BId = null!;

        public static async Task<Call> ConnectAsync()
        {
            var call = new Call { A = await SipPhone.RegisteredAsync("alice"), B = await SipPhone.RegisteredAsync("bob") };
            var ringing = new TaskCompletionSource<CallViewModel>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler is attached before dialing so the ringing event cannot be missed.
            call.B.Calls.ShowIncomingCallUI += (_, vm) => ringing.TrySetResult(vm);

            call.AId = (await call.A.Calls.MakeCallAsync("bob"))!;
            var incoming = await ringing.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("alice", incoming.Number);
            call.BId = incoming.CallId;
            Assert.True(await call.B.Calls.AnswerCallAsync(call.BId));
            // Returns once A sees Connected; each test checks B's state itself.
            await SipTestServer.WaitUntil(() => call.State(call.A) == CallState.Connected, "A connected");
            return call;
        }

        /// <summary>
        /// Null when the phone has no call; SingleOrDefault throws if there are two or more.
        /// </summary>
        public CallState? State(SipPhone phone) => phone.Calls.GetActiveCallSnapshots().SingleOrDefault()?.CallState;

        public void Dispose()
        {
            A?.Dispose();
            B?.Dispose();
        }
    }

    [Fact]
    public async Task CallRingsIsAnsweredAndCarriesAudioBothWays()
    {
        using var call = await Call.ConnectAsync();

        Assert.Equal(CallState.Connected, call.State(call.B));
        // 25 loud frames of 20 ms each is half a second of tone heard at each end.
        await SipTestServer.WaitUntil(() => call.A.Audio.LoudFramesPlayed >= 25 && call.B.Audio.LoudFramesPlayed >= 25,
            "25 audio frames each way");
    }

    [Fact]
    public async Task HangupAtBEndsTheCallAtBothEnds()
    {
        using var call = await Call.ConnectAsync();

        Assert.True(await call.B.Calls.EndCallAsync(call.BId));

        await SipTestServer.WaitUntil(() => call.State(call.A) is null && call.State(call.B) is null, "call gone at both ends");
        Assert.Empty(call.A.Sip.ActiveCalls);
        Assert.Empty(call.B.Sip.ActiveCalls);
    }

    [Fact]
    public async Task HoldStopsTheHeldSidesAudioAndResumeBringsItBack()
    {
        using var call = await Call.ConnectAsync();

        Assert.True(await call.A.Calls.SetHoldAsync(call.AId, true));
        // The 200 ms pause lets frames already in flight arrive before the count is taken. Over
        // the next 400 ms, about 20 frames of live audio, at most 2 more may arrive.
        await Task.Delay(200);
        var heldAt = call.A.Audio.FramesPlayed;
        await Task.Delay(400);
        Assert.InRange(call.A.Audio.FramesPlayed - heldAt, 0, 2);

        Assert.True(await call.A.Calls.SetHoldAsync(call.AId, false));
        // More than 10 frames after the held count means audio is flowing again.
        await SipTestServer.WaitUntil(() => call.A.Audio.FramesPlayed - heldAt > 10, "audio after resume");
    }

    [Fact]
    public async Task MuteSendsSilenceUntilUnmuted()
    {
        using var call = await Call.ConnectAsync();
        // Waits for tone at B first, so the muted counts are compared against a call already
        // carrying audio.
        await SipTestServer.WaitUntil(() => call.B.Audio.LoudFramesPlayed > 5, "audio at B");

        Assert.True(await call.A.Calls.SetMuteAsync(call.AId, true));
        await Task.Delay(200);
        var (frames, loud) = (call.B.Audio.FramesPlayed, call.B.Audio.LoudFramesPlayed);
        await Task.Delay(400);
        // Frames keep arriving while muted, more than 10 in 400 ms, but at most 2 of them are
        // loud, so A sends silence rather than stopping.
        Assert.True(call.B.Audio.FramesPlayed - frames > 10);
        Assert.InRange(call.B.Audio.LoudFramesPlayed - loud, 0, 2);

        Assert.True(await call.A.Calls.SetMuteAsync(call.AId, false));
        await SipTestServer.WaitUntil(() => call.B.Audio.LoudFramesPlayed - loud > 10, "tone after unmute");
    }

    [Theory]
    [InlineData(DtmfMode.Rfc4733)]
    [InlineData(DtmfMode.SipInfo)]
    public async Task DtmfReachesTheFarEndInTheAccountsMode(DtmfMode mode)
    {
        // The far end registers as bob before alice dials, so the call reaches it.
        using var far = await FarPhone.RegisterAsync("bob");
        using var a = await SipPhone.RegisteredAsync("alice", mode);
        var callId = (await a.Calls.MakeCallAsync("bob"))!;
        await SipTestServer.WaitUntil(() => a.Calls.GetActiveCallSnapshots().Single().CallState == CallState.Connected, "connected");

        // Digits 1, 9 and # are expected at the far end as event codes 1, 9 and 11.
        foreach (var digit in new[] { "1", "9", "#" })
            Assert.True(await a.Calls.SendDtmfAsync(callId, digit));

        await SipTestServer.WaitUntil(() => far.Tones.Count == 3, "three digits at the far end");
        Assert.Equal(new byte[] { 1, 9, 11 }, far.Tones);
        // Only Rfc4733 mode should show RTP telephone events; SipInfo mode must deliver the same
        // digits without them.
        Assert.Equal(mode == DtmfMode.Rfc4733, far.SawRtpEvents);
    }

    [Fact]
    public async Task BlindTransferHandsTheFarEndToTheThirdAccount()
    {
        using var far = await FarPhone.RegisterAsync("bob");
        using var carol = await SipPhone.RegisteredAsync("carol");
        // carol answers each incoming call by itself, so the transferred call connects without the
        // test stepping in.
        carol.Calls.ShowIncomingCallUI += (_, vm) => _ = carol.Calls.AnswerCallAsync(vm.CallId);
        using var a = await SipPhone.RegisteredAsync("alice");
        var callId = (await a.Calls.MakeCallAsync("bob"))!;
        await SipTestServer.WaitUntil(() => a.Calls.GetActiveCallSnapshots().Single().CallState == CallState.Connected, "connected");

        Assert.True(await a.Calls.TransferCallAsync(callId, "carol"));

        // These checks run without polling: the far end's target and carol's connected call are
        // expected once TransferCallAsync returns, and only A's hang-up is awaited.
        Assert.Equal("carol", far.TransferTarget!.User);
        var atCarol = carol.Calls.GetActiveCallSnapshots().Single();
        // At carol the caller is bob, not alice, which shows that bob was handed over.
        Assert.Equal(("bob", CallState.Connected), (atCarol.Number, atCarol.CallState));
        await SipTestServer.WaitUntil(() => a.Calls.GetActiveCallSnapshots().Count == 0, "A's call ended");
    }

    [Fact]
    public async Task VoicemailNotifyUpdatesTheAccountsCounts()
    {
        // A raw SIPSorcery transport registered as account vm answers the subscription itself.
        using var vm = SipTestServer.NewTransport();
        Assert.True(await SipTestServer.RegisterAsync(vm, "vm", SipTestServer.Password("vm")));
        vm.SIPTransportRequestReceived += async (_, _, request) =>
        {
            // Only subscribing requests are answered; an Expires of 0 is an unsubscribe and gets
            // no reply.
            if (request.Method != SIPMethodsEnum.SUBSCRIBE || request.Header.Expires == 0) return;
            var ok = SIPResponse.GetResponse(request, SIPResponseStatusCodesEnum.Ok, null);
            // The To tag vm1 opens the dialog, and the NOTIFY below is built from that same dialog
            // so it belongs to the subscription.
            ok.Header.To.ToTag = "vm1";
            ok.Header.Expires = request.Header.Expires;
            // vm's own URI on the ws end point, reused as the NOTIFY's Contact.
            ok.Header.Contact.Add(new SIPContactHeader(null, vm.GetContactURI("vm", SipTestServer.WsEndPoint)));
            await vm.SendResponseAsync(ok);
            var notify = SIPDialogue.FromUAS(request, "vm1").GetInDialogRequest(SIPMethodsEnum.NOTIFY);
            notify.Header.Event = "message-summary";
            notify.Header.SubscriptionState = "active";
            notify.Header.Contact.Add(ok.Header.Contact[0]);
            notify.Header.ContentType = "application/simple-message-summary";
            // In the message-summary body, Voice-Message 2/1 means 2 new and 1 old messages, which
            // the test expects in MwiNewCount and MwiOldCount.
            notify.Body = "Messages-Waiting: yes\r\nVoice-Message: 2/1 (0/0)\r\n";
            _ = vm.SendTransactionAsync(SipTestServer.WsEndPoint, notify);
        };

        // alice registers only after vm's handler is in place.
        using var a = await SipPhone.RegisteredAsync("alice");

        // Polls the stored account until MwiNewCount reaches 2, then checks both counts.
        await SipTestServer.WaitUntil(() => a.Accounts.GetAccountAsync(a.Account.Id).Result!.MwiNewCount == 2, "MWI counts stored");
        var stored = await a.Accounts.GetAccountAsync(a.Account.Id);
        Assert.Equal((2, 1), (stored!.MwiNewCount, stored.MwiOldCount));
    }
}
