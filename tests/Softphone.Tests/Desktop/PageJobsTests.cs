/*
 * Runs the desktop pages' jobs inside the started program against the local portal and SIP
 * servers. Accounts are added through the Add Account form and shared across tests by gated
 * helpers. Posting call events straight to the portal makes calls appear in the history.
 * Confirmation alerts are answered by clicking their buttons once they are on screen. Browser
 * launches and sign-in pages are caught from the host's prefixed lines on standard output. A
 * restart is imitated by building new view models or services from the program's container and
 * reading stored values back.
 */
using System.Net.Http;
using System.Net.Http.Json;
using DataModels.Enums;
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Softphone.Desktop.ViewModels;
using AudioPickerViewModel = Softphone.Mobile.Core.ViewModels.AudioPickerViewModel;
using Softphone.Mobile.Core.ViewModels.Account;
using Softphone.Mobile.Core.ViewModels.Voicemail;
using Softphone.Mobile.Core.Views;
using Softphone.Shared.Models;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Auth;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;
using Softphone.Shared.ViewModels.OperatorConsole;
using UIKit;
using AppTheme = Softphone.Shared.Models.AppTheme;
using BrowserLaunchMode = Softphone.Shared.Services.Interfaces.BrowserLaunchMode;

namespace Softphone.Tests.Desktop;

/// <summary>
/// The desktop pages' jobs, run in the started program through the view models its pages bind
/// (there is no screen: commands are driven and bound properties read on the main thread).
/// </summary>
[Collection(DesktopProgramCollection.Name)]
public class PageJobsTests(DesktopProgram program)
{
    /// <summary>
    /// The portal address: call events are posted here and streamed logs are read back from here.
    /// </summary>
    private const string Portal = "http://127.0.0.1:5080";
    /// <summary>
    /// The phone system id sent with each call event posted to the portal.
    /// </summary>
    private const string PhoneSystem = "11111111-1111-1111-1111-111111111111";
    /// <summary>
    /// One gate shared by ReceptionAsync and SignedInAsync, so their one-time setups never overlap.
    /// </summary>
    private static readonly SemaphoreSlim Once = new(1, 1);
    /// <summary>
    /// Extension 100's account, created once per process and read directly by the voicemail test.
    /// </summary>
    private static SipAccount? _reception;

    [Fact]
    public async Task AddAccount_RefusesAnEmptyPassword_ThenSavesAndRegisters()
    {
        await ReceptionAsync();
        var vm = program.Get<AddAccountViewModel>();
        // The first save has no password, so the form must show an error and add no account.
        await program.OnMain(async () =>
        {
            vm.DisplayName = "PageJobs add";
            vm.Username = "101";
            vm.Server = "localhost";
            await vm.SaveCommand.ExecuteAsync(null);
        });
        Assert.True(vm.HasError);
        Assert.DoesNotContain(await Accounts.GetAccountsAsync(), a => a.AccountName == "PageJobs add");

        var dismissed = false;
        // The form closes itself through OnDismiss after a successful save. The error message
        // explains the failure when it does not close.
        vm.OnDismiss = () => dismissed = true;
        await program.OnMain(async () =>
        {
            vm.Password = "secret101";
            await vm.SaveCommand.ExecuteAsync(null);
        });
        Assert.True(dismissed, vm.ErrorMessage);
        var added = (await Accounts.GetAccountsAsync()).Single(a => a.AccountName == "PageJobs add");
        // Registration happens after the save, so the stored status is polled.
        await DesktopProgram.WaitUntilAsync(() => Accounts.GetAccountAsync(added.Id).Result?.RegistrationStatus == SipRegistrationStatus.Registered);
    }

    [Fact]
    public async Task EditAccount_WithAdvancedCodecAndDtmfSettings_IsSaved()
    {
        var account = await AddAccountAsync("101", "PageJobs edit");
        var edit = program.Get<EditAccountViewModel>();
        var advanced = program.Get<AdvancedAccountSettingsViewModel>();
        SipAccount? opened = null;
        var closed = 0;
        await program.OnMain(async () =>
        {
            edit.LoadAccount(account);
            // The edit form passes the account for the advanced page to this callback; the test
            // keeps it instead of navigating.
            edit.OnNavigateToAdvancedSettings = a => opened = a;
            edit.OnDismiss = () => closed++;
            edit.DisplayName = "PageJobs edited";
            edit.OutboundDisplayName = "Edited Caller";
            edit.OpenAdvancedSettingsCommand.Execute(null);
            await edit.SaveCommand.ExecuteAsync(null);

            advanced.LoadAccount(opened!);
            advanced.OnDismiss = () => closed++;
            // The first codec is switched off. The saved preferences must list the enabled codecs
            // in the view's order and leave that codec out.
            advanced.Codecs[0].IsEnabled = false;
            advanced.SelectedDtmfMode = advanced.DtmfModeOptions.Single(o => o.Mode == DtmfMode.SipInfo);
            await advanced.SaveCommand.ExecuteAsync(null);
        });

        // Each form closes through OnDismiss once its save succeeds, so the count reaches 2 only
        // if both saves went through.
        Assert.Equal(2, closed);
        var saved = (await Accounts.GetAccountAsync(account.Id))!;
        Assert.Equal(("PageJobs edited", "Edited Caller"), (saved.AccountName, saved.OutboundDisplayName));
        Assert.Equal(DtmfMode.SipInfo, saved.DtmfMode);
        Assert.Equal(advanced.Codecs.Where(r => r.IsEnabled).Select(r => r.Codec), saved.CodecPreferences!.EnabledInOrder);
        Assert.DoesNotContain(advanced.Codecs[0].Codec, saved.CodecPreferences.EnabledInOrder);
    }

    [Fact]
    public async Task Accounts_DisableSetDefaultAndDelete()
    {
        var reception = await ReceptionAsync();
        var account = await AddAccountAsync("100", "PageJobs manage"); // a second account on reception's extension
        var vm = program.Get<AccountsViewModel>();
        // Looks the row up again on every use, from the list as it stands at that moment.
        SipAccount Row() => vm.Accounts.Single(a => a.Id == account.Id);
        await program.OnMain(() => vm.LoadAccountsAsync());

        // Disabling changes both the list row and the stored account.
        await program.OnMain(() => vm.ToggleEnabledCommand.ExecuteAsync(Row()));
        Assert.False(Row().IsEnabled);
        Assert.False((await Accounts.GetAccountAsync(account.Id))!.IsEnabled);

        await program.OnMain(() => vm.SetDefaultAccountCommand.ExecuteAsync(Row()));
        Assert.True(Row().IsDefault);
        Assert.Equal(account.Id, (await Accounts.GetDefaultAccountAsync())!.Id);
        var dial = program.Get<Softphone.Shared.ViewModels.DialViewModel>(); // a disabled default is not dialled from
        await program.OnMain(() => dial.LoadAccountsAsync());
        Assert.NotEqual(account.Id, dial.SelectedAccount?.Id);

        // The delete command waits for a confirmation alert. It is started without awaiting,
        // button 1 of the alert is clicked, and only then is the command awaited.
        var deleting = program.OnMain(() => vm.DeleteAccountCommand.ExecuteAsync(Row()));
        await program.ChooseAsync("Delete Account", 1);
        await deleting;
        Assert.DoesNotContain(vm.Accounts, a => a.Id == account.Id);
        Assert.Null(await Accounts.GetAccountAsync(account.Id));

        // Its extension is signed out: the default falls back to a remaining account, whose portal
        // calls the history page shows, and the voicemail page lists each message once.
        var tokens = program.Get<ITokenManager>();
        // The authenticated list is polled until the deleted account's id leaves it.
        await DesktopProgram.WaitUntilAsync(() => !tokens.GetAuthenticatedExtensionsAsync().Result.Contains(account.Id));
        // The token manager's new default extension id gives the remaining account. The portal
        // call then goes to that account's username, so it shows in its history.
        var fallback = (await Accounts.GetAccountAsync((await tokens.GetDefaultExtensionIdAsync())!.Value))!;
        var number = await PortalCallAsync(fallback.Username);
        var history = program.Get<CallHistoryViewModel>();
        // Activating the history page runs its own sync, so the portal call appears without a call
        // to the sync service.
        await program.OnMain(() => program.Get<Softphone.Desktop.Views.CallHistoryPage>().OnActivated());
        await DesktopProgram.WaitUntilAsync(() => Items(history).Any(i => i.CallRecord.FromNumber == number));

        var voicemail = program.Get<VoicemailViewModel>();
        await program.OnMain(() => voicemail.OnAppearing());
        await DesktopProgram.WaitUntilAsync(() => voicemail.VoicemailItems.Count > 0 && !voicemail.IsBusy);
        await program.OnMain(() => { }); // past the main thread's turn that lists them
        Assert.Equal(voicemail.VoicemailItems.Select(i => i.Item.Id).Distinct().Count(), voicemail.VoicemailItems.Count);
        // Reception becomes the default again for the tests that follow.
        await Accounts.SetDefaultAccountAsync(reception.Id);
    }

    [Fact]
    public async Task CallHistory_ListsACallSyncedFromThePortal()
    {
        // With sync set to false, the sync is left to the history page's activation.
        var number = await NewPortalCallAsync(sync: false);
        var history = program.Get<CallHistoryViewModel>();
        await program.OnMain(() => program.Get<Softphone.Desktop.Views.CallHistoryPage>().OnActivated());
        await DesktopProgram.WaitUntilAsync(() => Items(history).Any(i => i.CallRecord.FromNumber == number));
        Assert.True(history.HasCallHistory);
    }

    [Fact]
    public async Task CallHistoryDetail_ShowsTranscriptAndRecording()
    {
        await NewPortalCallAsync();
        var detail = program.Get<CallHistoryDetailViewModel>();
        // The test expects this fixed record id to come back with a contact, a transcript and a
        // recording.
        await program.OnMain(() => detail.RecordId = "77777777-0000-0000-0000-000000000001");
        // && binds tighter than ||, so the wait ends on a complete detail or on an error. An error
        // then fails the assertions below with its message instead of a timeout.
        await DesktopProgram.WaitUntilAsync(() => detail.HasRecording && detail.HasTranscript || detail.HasError);
        Assert.Equal("Priya Patel", detail.ContactName);
        Assert.True(detail.HasTranscript, detail.ErrorMessage);
        using var http = new HttpClient();
        // The recording URL must serve audio/wav when fetched directly.
        Assert.Equal("audio/wav", (await http.GetAsync(detail.RecordingUrl)).Content.Headers.ContentType?.MediaType);
    }

    [Fact]
    public async Task CallHistoryRedial_ReachesTheDialPadWithTheNumber()
    {
        var number = await NewPortalCallAsync();
        var history = program.Get<CallHistoryViewModel>();
        await program.OnMain(() => history.LoadCallHistoryAsync());
        await DesktopProgram.WaitUntilAsync(() => Items(history).Any(i => i.CallRecord.FromNumber == number));
        var record = Items(history).First(i => i.CallRecord.FromNumber == number).CallRecord;

        // The redial also dials (autodial) from the pad's account, which clears the pad once the call starts.
        var dial = (DialViewModel)program.Get<Softphone.Desktop.Views.DialPage>().BindingContext;
        var held = false;
        // PropertyChanged catches the moment the pad holds the number, since the pad may already
        // be cleared when the test reads it.
        dial.PropertyChanged += (_, e) => held |= e.PropertyName == nameof(dial.PhoneNumber) && dial.PhoneNumber == number;
        await program.OnMain(() => history.CallBackCommand.ExecuteAsync(record));
        await DesktopProgram.WaitUntilAsync(() => held);
        await program.OnMain(() => { }); // past the main thread's turn that set the number and began the call
        await DesktopProgram.WaitUntilAsync(() => !dial.IsBusy);
        var sip = program.Get<SipService>();
        // Hangs up any call the autodial started, so later tests begin with no active calls.
        foreach (var id in sip.ActiveCalls.Keys.ToList()) await sip.HangupCallAsync(id);
    }

    [Fact]
    public async Task Voicemail_ListPlayCallBackAndDelete()
    {
        await ReceptionAsync();
        var vm = program.Get<VoicemailViewModel>();
        await program.OnMain(() => vm.OnAppearing());
        await DesktopProgram.WaitUntilAsync(() => vm.VoicemailItems.Count > 0);
        var item = vm.VoicemailItems[^1];

        await program.OnMain(() => vm.PlayPauseCommand.Execute(item));
        await DesktopProgram.WaitUntilAsync(() => vm.IsPlaying && vm.CurrentlyPlaying == item);

        var calls = new List<string>();
        // A callback shows through ShowActiveCallUI with the call's number. The handler is removed
        // afterwards, so later calls don't add to this list.
        EventHandler<CallViewModel> placed = (_, call) => calls.Add(call.Number);
        program.Get<CallLifecycleService>().ShowActiveCallUI += placed;
        await program.OnMain(() => vm.CallBackCommand.Execute(item));
        await DesktopProgram.WaitUntilAsync(() => calls.Contains(item.Item.CallerId));
        program.Get<CallLifecycleService>().ShowActiveCallUI -= placed;

        await program.OnMain(() => vm.DeleteVoicemailCommand.Execute(item));
        // Button 1 of the confirmation alert confirms the delete.
        await program.ChooseAsync("Delete Voicemail", 1);
        await DesktopProgram.WaitUntilAsync(() => !vm.VoicemailItems.Contains(item));
        // Re-reads up to 50 items from the service, to check that the message is gone there and
        // not only from the view.
        var left = await program.Get<IVoicemailService>().GetVoicemailItemsAsync(_reception!.Id, item.Item.VoicemailId, 50);
        Assert.DoesNotContain(left, i => i.Id == item.Item.Id);
    }

    [Fact]
    public async Task VoicemailSettings_GreetingPickedFromTheLibrary_AreSavedAndReadBack()
    {
        var reception = await ReceptionAsync();
        // Next(2, 12) gives 2 to 11, so the timeout is 10 to 55 seconds in steps of 5. The
        // read-back can then tell this save from an earlier one.
        var timeout = Random.Shared.Next(2, 12) * 5;
        // A greeting is saved to the audio library first, so the picker has a known item to
        // choose. Its name carries the timeout.
        var greeting = await program.Get<IApiClient>().SaveAudioAsync(reception.Id, $"PageJobs greeting {timeout}",
            "Please leave a message", Guid.Parse("66666666-0000-0000-0000-000000000001"));

        // Accounts -> the extension's voicemail settings, shown as a sub-page of the desktop shell.
        var shell = program.Get<Softphone.Desktop.Views.DesktopShellPage>();
        var area = shell.FindByName<ContentView>("ContentArea");
        await program.OnMain(() => shell.ShowAccountsPage());
        // The accounts page's voicemail settings command replaces the shell's content area with
        // the settings page, whose view model is then checked by type.
        await program.OnMain(() => ((AccountsViewModel)area.Content.BindingContext).VoicemailSettingsCommand.ExecuteAsync(reception));
        var vm = Assert.IsType<VoicemailSettingsViewModel>(area.Content.BindingContext);
        await DesktopProgram.WaitUntilAsync(() => !vm.IsBusy && vm.TimeoutOptions.Count > 0 && !vm.IsNotEnabled);

        // Change greeting opens the audio picker over the shell; picking an item comes back to the settings.
        await program.OnMain(() => vm.ChangeGreetingCommand.Execute(null));
        AudioPickerPage? page = null;
        // The picker is pushed on the shell's navigation stack. The assignment inside the
        // condition keeps the page once it is found.
        await DesktopProgram.WaitUntilAsync(() => (page = Microsoft.Maui.Controls.Shell.Current.Navigation.NavigationStack.LastOrDefault() as AudioPickerPage) != null);
        var picker = (AudioPickerViewModel)page!.BindingContext;
        await DesktopProgram.WaitUntilAsync(() => picker.AudioLibrary.Any(a => a.Id == greeting!.Id));
        await program.OnMain(() => picker.SelectAudioCommand.Execute(picker.AudioLibrary.First(a => a.Id == greeting!.Id)));
        // Picking closes the picker and updates the settings, whose title takes the greeting's
        // name; the wait also lets any save finish.
        await DesktopProgram.WaitUntilAsync(() => vm.GreetingTitle == greeting!.Name && !vm.IsSaving);
        Assert.DoesNotContain(Microsoft.Maui.Controls.Shell.Current.Navigation.NavigationStack, p => p is AudioPickerPage);

        await program.OnMain(() =>
        {
            vm.AnswerTimeoutSeconds = timeout;
            vm.NotificationEmail = "pagejobs@example.test";
            // The command is not awaited, so IsSaving is polled until the save ends.
            vm.SaveCommand.Execute(null);
        });
        await DesktopProgram.WaitUntilAsync(() => !vm.IsSaving);

        var fresh = program.Get<VoicemailSettingsViewModel>();
        // A second view model given the same ids and loaded afresh reads back what was stored.
        await program.OnMain(async () =>
        {
            (fresh.ExtensionId, fresh.VoicemailId) = (vm.ExtensionId, vm.VoicemailId);
            await fresh.LoadAsync();
        });
        Assert.Equal((timeout, "pagejobs@example.test", $"PageJobs greeting {timeout}"), (fresh.AnswerTimeoutSeconds, fresh.NotificationEmail, fresh.GreetingTitle));
    }

    [Fact]
    public async Task Console_ShowsTheBoardAndDialsFromTheDirectory()
    {
        // Signed in, the sidebar shows Console; a click on it opens the board.
        await SignedInAsync();
        var shell = program.Get<Softphone.Desktop.Views.DesktopShellPage>();
        var nav = shell.FindByName<Border>("NavConsole");
        // The Console entry is polled until the shell shows it.
        await DesktopProgram.WaitUntilAsync(() => nav.IsVisible);
        await program.TapAsync(nav.GestureRecognizers.OfType<TapGestureRecognizer>().Single());
        var board = Assert.IsType<Softphone.Desktop.Views.ConsolePage>(shell.FindByName<ContentView>("ContentArea").Content);
        var vm = (ConsoleViewModel)board.BindingContext;
        // At least four entries across the groups show that the board has loaded.
        await DesktopProgram.WaitUntilAsync(() => vm.Groups.SelectMany(g => g).Count() >= 4);

        await program.OnMain(() => vm.SearchDirectoryAsync("alice"));
        var alice = vm.DirectoryResults.First(e => e.Name == "Alice Smith");
        // Dialling a directory entry places the call from the console. The status names the person
        // dialled.
        await program.OnMain(() => vm.DialAsync(alice.Destination));
        Assert.Equal("Calling Alice Smith.", vm.StatusMessage);

        // The call shows on extension 100's tile, and the test hangs it up from the board.
        await DesktopProgram.WaitUntilAsync(() => vm.Groups.SelectMany(g => g).Any(t => t.ExtensionNumber == "100" && t.HasCall));
        await program.OnMain(async () =>
        {
            await vm.HangupAsync(vm.Groups.SelectMany(g => g).First(t => t.ExtensionNumber == "100"));
        });
        // Returns the shell to the dial page for the tests that follow.
        await program.TapAsync(shell.FindByName<Border>("NavDial").GestureRecognizers.OfType<TapGestureRecognizer>().Single());
    }

    [Fact]
    public async Task Crm_ScreenPopFindsTheCallerAndOpensTheRecord()
    {
        var alice = await AddAccountAsync("101", "PageJobs crm");
        // The search matches the number written with a space and must find exactly one contact.
        var contact = (await program.Get<ICrmService>().SearchContactsByPhoneAsync(alice.Id, "07700 900123")).Single();
        Assert.Equal("Priya Patel", contact.DisplayName);

        // Capture starts before the open, so the host's line cannot be printed before the test
        // listens.
        using var opened = new OutputLines();
        await program.OnMain(() => program.Get<IBrowserService>().OpenAsync(contact.CrmUrl!, BrowserLaunchMode.SystemPreferred));
        // The host prints the URL it opens; fetching that URL checks that the record page names
        // the contact.
        var url = await opened.WaitForAsync("[MacHost] open in the browser: ");
        using var http = new HttpClient();
        Assert.Contains("Priya Patel", await http.GetStringAsync(url));
    }

    [Fact]
    public async Task CrmIntegration_ConnectTestAndDisconnect()
    {
        var reception = await ReceptionAsync();
        // Built from the program's services instead of taken from the container, and given its
        // account by the test.
        var vm = ActivatorUtilities.CreateInstance<CrmIntegrationViewModel>(program.Services);
        vm.Account = reception;

        using var opened = new OutputLines();
        // Connecting waits on a success alert. It runs unawaited while the test fetches the
        // sign-in page and clicks the alert.
        var connecting = program.OnMain(() => vm.ConnectToHubSpotCommand.ExecuteAsync(null));
        var signIn = await opened.WaitForAsync("[MacHost] open in the browser: ");
        using var http = new HttpClient();
        // Fetching the printed URL does the browser's part; the page must report the connection.
        Assert.Contains("Connected", await http.GetStringAsync(signIn));
        await program.ChooseAsync("Success", 0);
        await connecting;
        Assert.True(vm.IsConnected);

        var testing = program.OnMain(() => vm.TestConnectionCommand.ExecuteAsync(null));
        await program.ChooseAsync("Success", 0);
        await testing;

        var disconnecting = program.OnMain(() => vm.DisconnectCommand.ExecuteAsync(null));
        // Disconnecting asks for confirmation first (button 1), then reports success (button 0).
        await program.ChooseAsync("Disconnect CRM", 1);
        await program.ChooseAsync("Success", 0);
        await disconnecting;
        Assert.False(vm.IsConnected);
    }

    [Fact]
    public async Task PortalSignIn_CompletesAndTheSessionIsRestored()
    {
        var account = await SignedInAsync();
        Assert.Equal("operator@example.test", account.UserEmail);

        // The restart: a new token store, sign-in service and view model over the stored session.
        var store = ActivatorUtilities.CreateInstance<OidcTokenStore>(program.Services);
        // The new sign-in service gets the new store explicitly; its other dependencies come from
        // the container.
        var auth = ActivatorUtilities.CreateInstance<UserAuthService>(program.Services, store);
        var restored = new UserAccountViewModel(auth, program.Get<IPortalHostProvider>());
        await program.OnMain(() => restored.InitialiseAsync());
        Assert.True(restored.IsSignedIn);
        Assert.Equal("operator@example.test", restored.UserEmail);
    }

    [Fact]
    public async Task Settings_AreSavedAndReadBackAfterARestart()
    {
        var vm = program.Get<SettingsViewModel>();
        await program.OnMain(async () =>
        {
            await vm.LoadAsync();
            vm.StartAtLogin = true;
            vm.DesktopNotifications = false;
            vm.PlayRingtone = false;
            vm.KeepAppOnTop = true;
        });

        // The restart: a fresh view model from the program's container reads the stored values.
        SettingsViewModel fresh = null!;
        // A new view model is taken from the container and loaded on each poll until KeepAppOnTop
        // reads true. Wait() blocks that poll until its load finishes.
        await DesktopProgram.WaitUntilAsync(() =>
        {
            fresh = program.Get<SettingsViewModel>();
            program.OnMain(() => fresh.LoadAsync()).Wait();
            return fresh.KeepAppOnTop;
        });
        Assert.Equal((true, false, false, true), (fresh.StartAtLogin, fresh.DesktopNotifications, fresh.PlayRingtone, fresh.KeepAppOnTop));
    }

    [Fact]
    public async Task Theme_SavedPartnerThemeIsReadBackAndApplied()
    {
        var themes = program.Get<ThemeService>();
        var partner = Guid.NewGuid();
        // A theme saved under a new partner id, then loaded by that id, must set the application's
        // Primary resource.
        await themes.SaveThemeAsync(new AppTheme { Id = "partner", Name = "PageJobs", PartnerId = partner, Primary = "#123456" });

        var loaded = await themes.LoadPartnerThemeAsync(partner);
        await program.OnMain(() => themes.ApplyTheme(loaded!));
        Assert.Equal(Microsoft.Maui.Graphics.Color.FromArgb("#123456"), program.Application!.Resources["Primary"]);
        // Restores the default theme so later tests see the normal resources.
        await program.OnMain(() => themes.ResetToDefault());
    }

    [Fact]
    public async Task LogStreaming_SendsLinesAndIsReadBackAfterARestart()
    {
        var vm = program.Get<SettingsViewModel>();
        await program.OnMain(async () =>
        {
            await vm.LoadAsync();
            // Turning streaming on makes the view model show a reference code, and the portal keys
            // the streamed logs by that code.
            vm.IsLogStreamingEnabled = true;
        });
        await DesktopProgram.WaitUntilAsync(() => vm.ShowLogStreamingInfo);
        // A warning logged through the program's logger, carrying the code, must reach the
        // portal's log endpoint for that code.
        program.Get<Microsoft.Extensions.Logging.ILogger<PageJobsTests>>().LogWarning("pagejobs line {Code}", vm.LogStreamingReferenceCode);
        using var http = new HttpClient();
        await DesktopProgram.WaitUntilAsync(() => http.GetStringAsync($"{Portal}/api/v1/logs/{vm.LogStreamingReferenceCode}").Result.Contains("pagejobs line"));

        var fresh = program.Get<SettingsViewModel>();
        await program.OnMain(() => fresh.LoadAsync());
        Assert.True(fresh.IsLogStreamingEnabled);
        // Turning streaming off in the second view model must stop the shared streaming service.
        await program.OnMain(() => fresh.IsLogStreamingEnabled = false);
        await DesktopProgram.WaitUntilAsync(() => !program.Get<RemoteLogService>().IsStreaming);
    }

    // ─── Helpers ────────────────────────────────────────────────────────────

    private ISipAccountService Accounts => program.Get<ISipAccountService>();

    /// <summary>
    /// Copies the groups and their items with ToList before reading, as the lists can change on the
    /// main thread while the test polls.
    /// </summary>
    private static IEnumerable<CallHistoryItemViewModel> Items(CallHistoryViewModel history) =>
        history.CallRecordGroups.ToList().SelectMany(g => g.ToList());

    /// <summary>Extension 100, added first (the account whose voicemail and history the tests read).</summary>
    private async Task<SipAccount> ReceptionAsync()
    {
        // Holding the gate means concurrent callers get the same account and only the first adds
        // it.
        await Once.WaitAsync();
        try
        {
            return _reception ??= await AddAccountAsync("100", "PageJobs reception");
        }
        finally
        {
            Once.Release();
        }
    }

    /// <summary>Adds an account through the Add Account form and waits until it is registered.</summary>
    private async Task<SipAccount> AddAccountAsync(string user, string name)
    {
        // Every account except extension 100 waits for reception first, so 100 is always the first
        // account added. Because 100 skips this step, ReceptionAsync can call in here while it
        // holds the gate.
        if (user != "100") await ReceptionAsync();
        var vm = program.Get<AddAccountViewModel>();
        await program.OnMain(async () =>
        {
            vm.DisplayName = name;
            vm.Username = user;
            vm.Password = "secret" + user;
            vm.Server = "localhost";
            await vm.SaveCommand.ExecuteAsync(null);
        });
        Assert.False(vm.HasError, vm.ErrorMessage);
        // Takes the last match, since the same name may be added more than once in one process.
        var account = (await Accounts.GetAccountsAsync()).Last(a => a.AccountName == name);
        // The account is ready once the token manager has authenticated its extension.
        await DesktopProgram.WaitUntilAsync(() => program.Get<ITokenManager>().IsExtensionAuthenticatedAsync(account.Id).Result);
        return (await Accounts.GetAccountAsync(account.Id))!;
    }

    /// <summary>
    /// A portal call (<see cref="PortalCallAsync"/>) to extension 100, made the default account; then
    /// (unless the history page does it) the history synced.
    /// </summary>
    private async Task<string> NewPortalCallAsync(bool sync = true)
    {
        await Accounts.SetDefaultAccountAsync((await ReceptionAsync()).Id); // the history shown is the default account's
        var number = await PortalCallAsync("100");
        // Sync failures fail the test here instead of appearing later as a missing history row.
        if (sync) Assert.True((await program.Get<ISyncService>().SyncCallHistoryAsync()).Success);
        return number;
    }

    /// <summary>A call from a new number that rang the extension and ended, as the phone system reports it to the portal.</summary>
    private static async Task<string> PortalCallAsync(string extension)
    {
        // Seven random digits after 0770 give an 11-digit number that is very likely new to the
        // portal.
        var number = "0770" + Random.Shared.Next(1000000, 9999999);
        var callId = Guid.NewGuid();
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Add("X-Agent-Key", "local-agent-key");
        // A start and an end event for the same call id make one finished inbound call in the
        // portal's records.
        foreach (var type in new[] { "CallStarted", "CallEnded" })
        {
            var sent = await http.PostAsJsonAsync($"{Portal}/api/v1/call-events", new
            {
                phoneSystemId = PhoneSystem, systemCallId = callId, eventType = type, direction = "Inbound",
                extensionNumber = extension, callerNumber = number, calledNumber = extension
            });
            // A rejected event fails at once, instead of the history wait timing out later.
            sent.EnsureSuccessStatusCode();
        }
        return number;
    }

    /// <summary>Signs in to the portal from the account panel, as the operator, once.</summary>
    private async Task<UserAccountViewModel> SignedInAsync()
    {
        var account = program.Get<UserAccountViewModel>();
        // Shares the gate with ReceptionAsync; an operator already signed in returns at once.
        await Once.WaitAsync();
        try
        {
            if (account.IsSignedIn) return account;
            using var output = new OutputLines();
            // The sign-in command waits for the callback, so it runs unawaited while the test does
            // the browser's part.
            var signingIn = program.OnMain(() => account.SignInCommand.ExecuteAsync(null));
            var authorize = await output.WaitForAsync("[MacHost] sign in at: ");

            // The browser: the portal signs the user in and redirects to the app's callback URL,
            // which the system hands to the app delegate.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // Redirects are not followed, so the Location header holds the app's callback URL.
            var callback = (await http.GetAsync(authorize)).Headers.Location!.ToString();
            await program.OnMain(() =>
            {
                UIApplication.SharedApplication.Delegate!.OpenUrl(UIApplication.SharedApplication, new NSUrl(callback), new NSDictionary());
            });
            await signingIn;
        }
        finally
        {
            Once.Release();
        }
        // StatusMessage explains a failed sign-in.
        Assert.True(account.IsSignedIn, account.StatusMessage);
        return account;
    }

    /// <summary>What the program writes to standard output (the host prints the browser and sign-in pages it opens).</summary>
    private sealed class OutputLines : TextWriter
    {
        /// <summary>
        /// Every character is still written to the original output, so the program's console output
        /// stays visible.
        /// </summary>
        private readonly TextWriter _original = Console.Out;
        private readonly List<string> _lines = new();
        private readonly System.Text.StringBuilder _line = new();

        /// <summary>
        /// Replaces Console.Out for the whole process until disposed. Synchronized makes writes
        /// from several threads take turns.
        /// </summary>
        public OutputLines() => Console.SetOut(TextWriter.Synchronized(this));

        public override System.Text.Encoding Encoding => _original.Encoding;

        public override void Write(char value)
        {
            _original.Write(value);
            lock (_lines)
            {
                // A line ends at '\n', with a trailing '\r' trimmed. Text after the last newline
                // stays pending and is never matched.
                if (value == '\n') { _lines.Add(_line.ToString().TrimEnd('\r')); _line.Clear(); }
                else _line.Append(value);
            }
        }

        public async Task<string> WaitForAsync(string prefix)
        {
            string? found = null;
            await DesktopProgram.WaitUntilAsync(() =>
            {
                // Only whole lines are searched, and the first matching line wins.
                lock (_lines) found = _lines.FirstOrDefault(l => l.StartsWith(prefix));
                return found != null;
            });
            // Returns the text after the prefix, trimmed, such as the URL after "open in the
            // browser: ".
            return found![prefix.Length..].Trim();
        }

        protected override void Dispose(bool disposing)
        {
            // Restores the original output before the base writer is disposed.
            Console.SetOut(_original);
            base.Dispose(disposing);
        }
    }
}
