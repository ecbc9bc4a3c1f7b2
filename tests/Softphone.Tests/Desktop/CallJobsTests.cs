/*
 * Drives real calls through the running program. Each test gets the alice account from one gated
 * helper that adds it once per process. Tests place or take calls against phones registered on the
 * local SIP server, tap named elements of the main window, and poll until call snapshots, bar
 * visibility and labels agree with the far end. Every test that places a call waits until the
 * program lists no active calls before it returns, so the next test starts idle. The control
 * server is read with its key for status and the call list.
 */
using System.Net.Http;
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Softphone.Desktop.ViewModels;
using Softphone.Desktop.Views;
using Softphone.Shared.Models;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;
using Softphone.Tests.Sip;
using UserNotifications;

namespace Softphone.Tests.Desktop;

/// <summary>
/// The call jobs of the running desktop program (alice, added through its Add Account form) with
/// bob and carol of the local SIP server at the far end: the dial pad, the incoming and active
/// call bars of the main window, the transfer picker and the audio devices.
/// </summary>
[Collection(DesktopProgramCollection.Name)]
public class CallJobsTests(DesktopProgram program)
{
    /// <summary>
    /// Serialises AliceAsync so only one caller creates the account. It is static because xunit
    /// builds a new class instance for each test.
    /// </summary>
    private static readonly SemaphoreSlim AliceGate = new(1, 1);
    /// <summary>
    /// Set on the first successful save and shared by every later test in the process.
    /// </summary>
    private static SipAccount? _alice;

    private DesktopShellPage Shell => program.Get<DesktopShellPage>();
    /// <summary>
    /// Resolves the dial page each time it is read and returns that page's binding context.
    /// </summary>
    private DialViewModel Dial => (DialViewModel)program.Get<DialPage>().BindingContext;
    private CallLifecycleService Calls => program.Get<CallLifecycleService>();

    [Fact]
    public async Task AliceAddedInTheProgramRegisters()
    {
        var alice = await AliceAsync();

        // Registration is checked in two places: in the stored account and in the status JSON of
        // the control server.
        Assert.Equal(SipRegistrationStatus.Registered, (await program.Get<ISipAccountService>().GetAccountAsync(alice.Id))!.RegistrationStatus);
        Assert.Contains("\"registered\":true", await ControlAsync("status"));
    }

    /// <summary>
    /// The pad takes digits only (it strips letters, so "bob" cannot be dialled from it): the far
    /// end is the server's numbered account 103, which other desktop tests also use only as a far end.
    /// </summary>
    [Fact]
    public async Task DialPadCallsANumberThatAnswers()
    {
        // The far phone answers each incoming offer by itself, so the call reaches Connected
        // without a tap.
        using var far = await SipPhone.RegisteredAsync("103");
        far.Calls.ShowIncomingCallUI += (_, vm) => _ = far.Calls.AnswerCallAsync(vm.CallId);

        var callId = await DialAsync("103");

        await DesktopProgram.WaitUntilAsync(() => State(callId) == CallState.Connected && Visible("ActiveCallBar"));
        Assert.Equal(CallState.Connected, far.Calls.GetActiveCallSnapshots().Single().CallState);
        Assert.Contains("103", Text("ActiveCallerNameLabel"));
        // The call id from the dial pad must also appear in the control server's call list.
        Assert.Contains(callId, await ControlAsync("calls"));
        await EndAsync();
    }

    [Fact]
    public async Task IncomingCallShowsTheBarRingsIsAnsweredAndTheNextIsDeclined()
    {
        await AliceAsync();
        using var bob = await SipPhone.RegisteredAsync("bob");
        // Notifications delivered before this call are counted. Skip(rings).Single() then fails if
        // the call raised no ring or more than one.
        var rings = UNUserNotificationCenter.Current.Delivered.Length;

        var first = (await bob.Calls.MakeCallAsync("alice"))!;
        await DesktopProgram.WaitUntilAsync(() => Visible("IncomingCallBar") && Visible("IncomingCallOverlay"));
        Assert.Contains("bob", Text("IncomingCallerLabel"));
        var ring = UNUserNotificationCenter.Current.Delivered.Skip(rings).Single();
        Assert.Equal(("Incoming Call", UNNotificationSound.Default), (ring.Content.Title, ring.Content.Sound));
        await TapAsync("AnswerTap");
        await DesktopProgram.WaitUntilAsync(() => bob.Calls.GetActiveCallSnapshots().Single().CallState == CallState.Connected
            && !Visible("IncomingCallBar") && Visible("ActiveCallBar"));
        // The far side hangs up, and the program must then drop the call and hide its bar.
        Assert.True(await bob.Calls.EndCallAsync(first));
        await DesktopProgram.WaitUntilAsync(() => !Visible("ActiveCallBar") && Calls.GetActiveCallSnapshots().Count == 0);

        // A second call shows that Decline ends the offer on both sides without answering it.
        await bob.Calls.MakeCallAsync("alice");
        await DesktopProgram.WaitUntilAsync(() => Visible("IncomingCallBar"));
        await TapAsync("DeclineTap");
        await DesktopProgram.WaitUntilAsync(() => bob.Calls.GetActiveCallSnapshots().Count == 0
            && Calls.GetActiveCallSnapshots().Count == 0 && !Visible("IncomingCallBar"));
    }

    [Fact]
    public async Task ActiveCallBarMutesHoldsSendsDtmfAndHangsUp()
    {
        // This far phone also records the DTMF tones it receives and any transfer request, which
        // the checks below read.
        using var far = await FarPhone.RegisterAsync("bob");
        var callId = await CallBobAsync();
        await DesktopProgram.WaitUntilAsync(() => State(callId) == CallState.Connected && Visible("ActiveCallBar"));

        // Each tap toggles the action. The label flips to the opposite action and the call
        // snapshot follows, so two taps return to the start.
        await TapAsync("MuteTap");
        await DesktopProgram.WaitUntilAsync(() => Text("CallBarMuteLabel") == "Unmute" && Snapshot(callId)!.IsMuted);
        await TapAsync("MuteTap");
        await DesktopProgram.WaitUntilAsync(() => Text("CallBarMuteLabel") == "Mute" && !Snapshot(callId)!.IsMuted);
        await TapAsync("HoldTap");
        await DesktopProgram.WaitUntilAsync(() => Text("CallBarHoldLabel") == "Resume" && Snapshot(callId)!.IsOnHold);
        await TapAsync("HoldTap");
        await DesktopProgram.WaitUntilAsync(() => Text("CallBarHoldLabel") == "Hold" && !Snapshot(callId)!.IsOnHold);

        // During a call, digits sent through the dial pad's command go out as DTMF. The far end's
        // tone count grows by one per digit.
        foreach (var (digit, count) in new[] { ("1", 1), ("#", 2) })
        {
            await program.OnMain(() => Dial.AddDigitCommand.Execute(digit));
            await DesktopProgram.WaitUntilAsync(() => far.Tones.Count == count);
        }
        // In the telephone-event numbering, "1" is 1 and "#" is 11.
        Assert.Equal(new byte[] { 1, 11 }, far.Tones);
        // The digits went to the call, not into the pad's number.
        Assert.Empty(Dial.PhoneNumber);
        // The duration label must have started counting, past blank and zero.
        await DesktopProgram.WaitUntilAsync(() => Text("ActiveCallDurationLabel") is not ("" or "00:00"));

        await EndAsync();
        Assert.Contains("\"activeCallCount\":0", await ControlAsync("status"));
    }

    [Theory]
    [InlineData("BlindTransferTap")]
    [InlineData("AttendedTransferTap")]
    public async Task TransferPickerHandsTheCallToCarol(string button)
    {
        using var far = await FarPhone.RegisterAsync("bob");
        using var carol = await SipPhone.RegisteredAsync("carol");
        // carol answers whatever rings, so the transfer is complete once bob's side follows it.
        carol.Calls.ShowIncomingCallUI += (_, vm) => _ = carol.Calls.AnswerCallAsync(vm.CallId);
        var callId = await CallBobAsync();
        await DesktopProgram.WaitUntilAsync(() => State(callId) == CallState.Connected && Visible("ActiveCallBar"));

        await TapAsync("TransferTap");
        var picker = program.Get<TransferPickerViewModel>();
        // Typing the name makes it the picker's effective target, which the transfer buttons act
        // on.
        await program.OnMain(() => picker.SearchText = "carol");
        Assert.True(Visible("TransferOverlay"));
        Assert.Equal("carol", picker.EffectiveTarget);
        await TapAsync(button);
        // An attended transfer first holds the call and shows the banner, and only the Complete
        // tap hands it over. A blind transfer goes straight to the checks below.
        if (button == "AttendedTransferTap")
        {
            await DesktopProgram.WaitUntilAsync(() => Visible("AttendedTransferBanner") && Snapshot(callId)!.IsOnHold);
            await TapAsync("CompleteTransferTap");
        }

        // Success is judged at the far ends: bob was sent to carol, and carol holds a connected
        // call from bob.
        await DesktopProgram.WaitUntilAsync(() => far.TransferTarget?.User == "carol"
            && carol.Calls.GetActiveCallSnapshots().Any(c => c.Number == "bob" && c.CallState == CallState.Connected));
        // Then alice's own call is gone, and the call bar and the transfer overlay are closed.
        await DesktopProgram.WaitUntilAsync(() => Calls.GetActiveCallSnapshots().Count == 0 && !Visible("ActiveCallBar") && !Visible("TransferOverlay"));
    }

    /// <summary>
    /// On the Mac the settings page offers no device pickers (the system's devices are used); the
    /// audio service lists the built-in microphone and speaker and applies a choice to the session.
    /// </summary>
    [Fact]
    public async Task AudioDevicesAreListedAndTheChoiceIsApplied()
    {
        var audio = program.Get<IAudioService>();
        var settings = (SettingsViewModel)program.Get<SettingsPage>().BindingContext;
        Assert.False(settings.ShowDevicePickers);
        Assert.Empty(settings.AvailableInputDevices);

        var devices = audio.GetAvailableDevices();
        var mic = devices.Single(d => d.Direction == AudioDeviceDirection.Input);
        var speaker = devices.Single(d => d.Direction == AudioDeviceDirection.Output);
        Assert.Equal(("Built-in Microphone", "Built-in Speaker"), (mic.Name, speaker.Name));

        // The output is chosen by device id and the input by device name. Both results are read
        // back from the shared AVAudioSession.
        await audio.SetOutputDeviceAsync(speaker.Id);
        await audio.SetInputDeviceAsync(mic.Name);
        Assert.Equal(AVFoundation.AVAudioSessionPortOverride.Speaker, AVFoundation.AVAudioSession.SharedInstance().OutputOverride);
        Assert.Equal(mic.Name, AVFoundation.AVAudioSession.SharedInstance().PreferredInput?.PortName);
    }

    /// <summary>alice, added once through the program's Add Account form, registered.</summary>
    private async Task<SipAccount> AliceAsync()
    {
        // The gate stays held through the registration wait, so every caller gets back an account
        // that is already registered.
        await AliceGate.WaitAsync();
        try
        {
            // Only the first caller fills in the form; later callers go straight to the
            // registration wait.
            if (_alice is null)
            {
                var form = program.Get<AddAccountViewModel>();
                // The form's fields and its Save command run on the main thread, as they would
                // from the page.
                await program.OnMain(async () =>
                {
                    form.Username = "alice";
                    form.Password = SipTestServer.Password("alice");
                    form.Server = SipTestServer.Domain;
                    await form.SaveCommand.ExecuteAsync(null);
                });
                // A non-null error means the save failed, and the lookup below would then find no
                // account.
                Assert.Null(form.ErrorMessage);
                _alice = (await program.Get<ISipAccountService>().GetAccountsAsync()).Single(a => a.Username == "alice");
            }
            var id = _alice.Id;
            // Later calls depend on the SIP service listing the account as registered.
            await DesktopProgram.WaitUntilAsync(() => program.Get<SipService>().RegisteredAccounts.Any(a => a.Id == id));
            return _alice;
        }
        finally
        {
            AliceGate.Release();
        }
    }

    /// <summary>Dials the number from the dial pad with alice's account; returns the call's id.</summary>
    private async Task<string> DialAsync(string number)
    {
        var alice = await AliceAsync();
        // Dial resolves the page on every read. A local keeps one view model for the main-thread
        // work and for the checks after it.
        var dial = Dial;
        await program.OnMain(async () =>
        {
            await dial.LoadAccountsAsync();
            // The pad's accounts are loaded before one is picked. Picking by id avoids the other
            // accounts added by other tests.
            dial.SelectedAccount = dial.Accounts.Single(a => a.Id == alice.Id);
            dial.PhoneNumber = number;
            await dial.MakeCallCommand.ExecuteAsync(null);
        }).WaitAsync(TimeSpan.FromSeconds(30));
        // CallStatus is the assertion message, so a failed call shows the pad's reason.
        Assert.True(dial.HasActiveCall, dial.CallStatus);
        return dial.ActiveCallId!;
    }

    /// <summary>Calls bob through the program's control server from alice, made the default account; returns the call's id.</summary>
    private async Task<string> CallBobAsync()
    {
        // The request below names only a destination, so alice is made the default account first.
        await program.Get<ISipAccountService>().SetDefaultAccountAsync((await AliceAsync()).Id);
        using var http = DesktopProgram.ControlClient();
        var answer = await http.PostAsync(DesktopProgram.Control("/calls"),
            new StringContent("{\"destination\":\"bob\"}", System.Text.Encoding.UTF8, "application/json"));
        using var json = System.Text.Json.JsonDocument.Parse(await answer.Content.ReadAsStringAsync());
        // The returned callId is the id under which the call appears in the call snapshots.
        return json.RootElement.GetProperty("callId").GetString()!;
    }

    /// <summary>Hangs up from the active call bar.</summary>
    private async Task EndAsync()
    {
        await TapAsync("EndCallTap");
        await DesktopProgram.WaitUntilAsync(() => Calls.GetActiveCallSnapshots().Count == 0 && !Visible("ActiveCallBar"));
    }

    /// <summary>
    /// Null once the call has ended or before it appears. SingleOrDefault throws if two snapshots
    /// share the id.
    /// </summary>
    private CallViewModel? Snapshot(string callId) => Calls.GetActiveCallSnapshots().SingleOrDefault(c => c.CallId == callId);

    private CallState? State(string callId) => Snapshot(callId)?.CallState;

    private bool Visible(string name) => Shell.FindByName<VisualElement>(name).IsVisible;

    /// <summary>
    /// A null label text reads as empty, so comparisons with "" work.
    /// </summary>
    private string Text(string name) => Shell.FindByName<Label>(name).Text ?? string.Empty;

    /// <summary>A tap on the named element of the main window, as a click delivers it.</summary>
    private Task TapAsync(string name) => program.TapAsync(Shell.FindByName<TapGestureRecognizer>(name));

    /// <summary>
    /// Static, because it needs only the static control address and key; each request gets a new
    /// client.
    /// </summary>
    private static async Task<string> ControlAsync(string path)
    {
        using var http = DesktopProgram.ControlClient();
        return await http.GetStringAsync(DesktopProgram.Control($"/{path}"));
    }
}
