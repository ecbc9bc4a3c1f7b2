/*
 * Drives the running desktop program through the entry points the host itself uses and checks the
 * shell, account, registration and call state that results. Those entry points are links handed to
 * the app delegate, workspace notifications, window and status-item calls, and HTTP requests to
 * the control server. Every test shares one program through the collection fixture, so accounts
 * and registrations carry over from test to test. ProvisionAsync provisions 102 at most once per
 * run through a shared static task, and on every call it makes 102 the default account again. Call
 * tests talk to a far phone registered as 103.
 */
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using AVFoundation;
using Foundation;
using Microsoft.Maui.Controls;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using Softphone.Desktop.Views;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;
using Softphone.Tests.Sip;
using Stubs.MacHost;
using UIKit;

namespace Softphone.Tests.Desktop;

/// <summary>
/// The jobs of the desktop program's start (start, provisioning link, registration, tel: link,
/// control server, update check, status item and close-to-hide, microphone), each driven the way
/// the host drives the running program: links handed to the app delegate, notifications, window and
/// status-item clicks, and the control server over HTTP. Only SIP accounts 102 and 103 are used.
/// </summary>
[Collection(DesktopProgramCollection.Name)]
public class StartJobsTests(DesktopProgram program)
{
    /// <summary>
    /// The token goes into the provisioning link's query, and ProvisionAsync then expects an
    /// account named 102 to exist.
    /// </summary>
    private const string ProvisioningToken = "PROV-DEMO-102-7F3K9Q2M";
    /// <summary>
    /// Static because xUnit builds a new class instance for each test. If provisioning fails, the
    /// faulted task is kept, so every later await rethrows the same failure.
    /// </summary>
    private static Task? _provisioned;

    /// <summary>A link handed to the app delegate on the main thread, as macOS (and the host, for a stdin line) does.</summary>
    private Task<bool> OpenUrlAsync(string url) => program.OnMain(() =>
        Task.FromResult(UIApplication.SharedApplication.Delegate!.OpenUrl(UIApplication.SharedApplication, new NSUrl(url), new NSDictionary())));

    /// <summary>
    /// Extension 102 added from its provisioning link (once per run, whichever test needs it first),
    /// then made the default account again (other tests add and pick their own accounts).
    /// </summary>
    private async Task ProvisionAsync()
    {
        // The task is created only when none exists yet. Later callers await that same task, even
        // after it has finished.
        await (_provisioned ??= Task.Run(async () =>
        {
            Assert.True(await OpenUrlAsync($"beacon://provision?token={ProvisioningToken}"));
            // Steps through the two prompts that the provisioning link raises, in the order they
            // appear.
            await program.ChooseAsync("Add Account", 1);
            await program.ChooseAsync("Success", 0);
        }));
        var accounts = program.Get<ISipAccountService>();
        // This runs on every call, not only the first, because other tests may have picked another
        // default. Single throws if 102 is missing or listed twice.
        await accounts.SetDefaultAccountAsync((await accounts.GetAccountsAsync()).Single(a => a.Username == "102").Id);
        var sip = program.Get<SipService>();
        // Passes only once the service is registered and its current account is 102, not just any
        // registered account.
        await DesktopProgram.WaitUntilAsync(() => sip.IsRegistered && sip.CurrentAccount?.Username == "102", 30);
    }

    /// <summary>
    /// Reads AppKitHost's non-public static Application property by reflection and returns its
    /// first window. First throws when there are no windows.
    /// </summary>
    private static object HostWindow()
    {
        var application = typeof(AppKitHost).GetProperty("Application", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        return ((System.Collections.IEnumerable)application.GetType().GetProperty("Windows")!.GetValue(application)!).Cast<object>().First();
    }

    /// <summary>
    /// Calls HostWindow twice, once for the type and once for the instance; both calls give the
    /// same first window.
    /// </summary>
    private static bool WindowMiniaturized => (bool)HostWindow().GetType().GetProperty("IsMiniaturized")!.GetValue(HostWindow())!;

    [Fact]
    public async Task TheProgramStartsWithItsShellOnTheDialTabAndKeepsRunning()
    {
        var app = program.Application!;
        Assert.IsType<Softphone.Desktop.AppShell>(app.Windows[0].Page);
        var shellPage = program.Get<DesktopShellPage>();
        await DesktopProgram.WaitUntilAsync(() => Shell.Current?.CurrentPage == shellPage);
        Element? parent = program.Get<DialPage>();
        while (parent is not null and not DesktopShellPage) parent = parent.Parent;
        Assert.Same(shellPage, parent);
        Assert.True(File.Exists(program.DatabasePath));
        await DesktopProgram.WaitUntilAsync(() => AppKitHost.AutomaticTerminationDisabled); // the close interceptor, 1 s after launch

        using var http = DesktopProgram.ControlClient();
        Assert.Contains("ok", await http.GetStringAsync(DesktopProgram.Control("/health")));
        // A plain text match, so it depends on the JSON being written without spaces around the
        // colon.
        Assert.Contains("\"activeCallCount\":0", await http.GetStringAsync(DesktopProgram.Control("/status")));
    }

    [Fact]
    public async Task ATelLinkOpensTheDialPadWithTheNumber()
    {
        Assert.True(await OpenUrlAsync("tel:5551234"));
        var dial = (DialViewModel)program.Get<DialPage>().BindingContext;
        await DesktopProgram.WaitUntilAsync(() => dial.PhoneNumber == "5551234");
        // The tel: link fills in the number without navigating away from the shell page.
        Assert.Same(program.Get<DesktopShellPage>(), Shell.Current!.CurrentPage);
    }

    [Fact]
    public async Task AProvisioningLinkAddsTheAccountWhichRegisters()
    {
        await ProvisionAsync();
        var accounts = await program.Get<ISipAccountService>().GetAccountsAsync();
        Assert.Contains(accounts, a => a.Username == "102" && a.Domain == SipTestServer.Domain);
        using var http = DesktopProgram.ControlClient();
        Assert.Contains("\"registered\":true,\"username\":\"102\"", await http.GetStringAsync(DesktopProgram.Control("/status")));
    }

    [Fact]
    public async Task SleepSuspendsRegistrationRetriesAndWakeResumesThem()
    {
        await ProvisionAsync();
        var sip = program.Get<SipService>();
        // Sleep is posted first so that the unregistration below happens while retries are
        // suspended.
        await program.OnMain(() => AppKitHost.WorkspaceCenter.PostNotificationName("NSWorkspaceWillSleepNotification", null));
        await sip.UnregisterAccountAsync(sip.CurrentAccount!.Id);
        await Task.Delay(TimeSpan.FromSeconds(7)); // past the 5 s retry of a running program
        bool Registered() => sip.RegisteredAccounts.Any(a => a.Username == "102"); // other tests' accounts stay registered
        Assert.False(Registered());
        await program.OnMain(() => AppKitHost.WorkspaceCenter.PostNotificationName("NSWorkspaceDidWakeNotification", null));
        // Only the wake notification should bring 102's registration back.
        await DesktopProgram.WaitUntilAsync(Registered, 30);
    }

    [Fact]
    public async Task TheCloseButtonHidesTheWindowAndTheStatusItemRestoresIt()
    {
        // Waits for the window and the close interceptor, because the close below must be caught
        // for the window to end minimized instead of closed.
        await DesktopProgram.WaitUntilAsync(() => HostWindow() is not null && AppKitHost.AutomaticTerminationDisabled);
        await program.OnMain(AppKitHost.CloseWindow);
        Assert.True(WindowMiniaturized);
        // The window is only minimized, so the application still holds it.
        Assert.NotEmpty(program.Application!.Windows);
        await program.OnMain(AppKitHost.ClickStatusItem);
        Assert.False(WindowMiniaturized);
    }

    [Fact]
    public async Task TheDialPadAsksForTheMicrophoneAndItIsGranted()
    {
        await ProvisionAsync();
        using var far = await FarPhone.RegisterAsync("103");
        var dial = (DialViewModel)program.Get<DialPage>().BindingContext;
        await program.OnMain(async () =>
        {
            await dial.LoadAccountsAsync();
            dial.SelectedAccount = dial.Accounts.Single(a => a.Username == "102");
            dial.PhoneNumber = "103";
            await dial.MakeCallCommand.ExecuteAsync(null);
        });
        // Checked after the call is started, since placing the call is what triggers the
        // microphone request.
        Assert.Equal(AVAuthorizationStatus.Authorized, AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Audio));
        var sip = program.Get<SipService>();
        await DesktopProgram.WaitUntilAsync(() => far.Agent?.IsCallActive == true);
        // The keys are copied to a list first because hanging up removes entries from ActiveCalls.
        foreach (var id in sip.ActiveCalls.Keys.ToList()) await sip.HangupCallAsync(id);
    }

    [Fact]
    public async Task TheControlServerPlacesAndAnswersCallsWithDtmfListenAndHangUp()
    {
        await ProvisionAsync();
        using var http = DesktopProgram.ControlClient();
        using var far = await FarPhone.RegisterAsync("103");

        // POST with an empty body; the reply must report the registration as true.
        Assert.Contains("\"registered\":true", await Post(http, "/register", ""));
        using var placed = JsonDocument.Parse(await Post(http, "/calls", "{\"destination\":\"103\"}"));
        var callId = placed.RootElement.GetProperty("callId").GetString()!;
        var sip = program.Get<SipService>();
        // answered at both ends: the program sends DTMF only on a call it has seen answered
        await DesktopProgram.WaitUntilAsync(() => far.Agent?.IsCallActive == true && sip.GetCall(callId)?.State == SipEngineCallState.Answered);
        Assert.Contains(callId, await http.GetStringAsync(DesktopProgram.Control("/calls")));
        Assert.Contains("\"ok\":true", await Post(http, $"/calls/{callId}/dtmf", "{\"digits\":\"5#\"}"));
        // The digits "5#" should produce at least two tones at the far end. Tones is read under
        // its own lock because the far phone adds to it.
        await DesktopProgram.WaitUntilAsync(() => { lock (far.Tones) return far.Tones.Count >= 2; });
        Assert.Contains($"\"callId\":\"{callId}\"", await http.GetStringAsync(DesktopProgram.Control($"/calls/{callId}/listen?transcribe=0")));
        using (var say = await http.PostAsync(DesktopProgram.Control($"/calls/{callId}/say"), new StringContent("{\"text\":\"hello\"}", Encoding.UTF8, "application/json")))
            Assert.Equal(503, (int)say.StatusCode);
        Assert.Contains("\"hungUp\":true", await Post(http, $"/calls/{callId}/hangup", ""));

        // The far end calls in; the control server answers it.
        var caller = new SIPUserAgent(far.Transport, SipTestServer.WsEndPoint);
        var descriptor = new SIPCallDescriptor("103", SipTestServer.Password("103"), $"sip:102@{SipTestServer.Domain}",
            $"sip:103@{SipTestServer.Domain}", null, null, null, null, SIPCallDirection.Out, "application/sdp", null, null);
        var answered = caller.Call(descriptor, SipTestServer.NewPeerConnection());
        // Waits until the program sees exactly one call, which Single then picks as the incoming
        // one.
        await DesktopProgram.WaitUntilAsync(() => sip.ActiveCalls.Count == 1);
        var incoming = sip.ActiveCalls.Keys.Single();
        Assert.Contains("\"ok\":true", await Post(http, $"/calls/{incoming}/answer", ""));
        // The caller's task completes with true once the program's answer reaches it.
        Assert.True(await answered);
        Assert.Contains("\"hungUp\":true", await Post(http, $"/calls/{incoming}/hangup", ""));
    }

    /// <summary>
    /// Returns the response body whatever the status code, so callers check the body text rather
    /// than the status.
    /// </summary>
    private static async Task<string> Post(HttpClient http, string path, string json)
    {
        using var response = await http.PostAsync(DesktopProgram.Control(path), new StringContent(json, Encoding.UTF8, "application/json"));
        return await response.Content.ReadAsStringAsync();
    }
}
