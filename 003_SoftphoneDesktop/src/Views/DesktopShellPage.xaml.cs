/*
 * Runs the desktop shell: a sidebar of five entries (Dial, History, Voicemail, Console, Settings)
 * swaps one content area between injected views, and account-related sub-pages are stacked over
 * the selected view behind a back header. NavigateTo resets the stack, runs the deactivate and
 * activate hooks and moves the sidebar highlight, while PushContent and PopContent change only
 * what is displayed and leave _activeView in place for restoring. The Console entry stays hidden
 * until a probe finds at least one phone system; sign-in repeats that probe and sign-out hides it.
 * Incoming calls are shown in both a bar and an overlay that share the same answer and decline
 * handlers.
 */
using DataModels.ApiModels;
using DataModels.ApiModels.OperatorConsole;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Softphone.Desktop.Services.Interfaces;
using Softphone.Desktop.ViewModels;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Auth;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;
using Softphone.Mobile.Core.Services;
using Softphone.Mobile.Core.ViewModels.Account;
using Softphone.Mobile.Core.ViewModels.Voicemail;
using Softphone.Mobile.Core.Views;
using Softphone.Shared.Services.OperatorConsole;

namespace Softphone.Desktop.Views;

public partial class DesktopShellPage : ContentPage, IQueryAttributable
{
    private readonly MainViewModel _mainViewModel;
    private readonly IServiceProvider _serviceProvider;
    private readonly DialPage _dialView;
    private readonly CallHistoryPage _historyView;
    private readonly VoicemailPage _voicemailView;
    private readonly SettingsPage _settingsView;
    /// <summary>
    /// Optional. When it is null, slot 3 shows the dial view and RevealConsoleIfAvailableAsync
    /// returns before probing, so the entry is never revealed.
    /// </summary>
    private readonly ConsolePage? _consoleView;
    private readonly UserAccountViewModel? _account;
    /// <summary>
    /// Position of the Console entry in the arrays in UpdateNavSelection and in the NavigateTo
    /// switch. The sign-out handling compares against it to leave the Console pane.
    /// </summary>
    private const int ConsoleNavIndex = 3;
    /// <summary>
    /// The root view chosen from the sidebar. Pushed sub-pages never replace it, so PopContent can
    /// show it again once the stack is empty.
    /// </summary>
    private ContentView? _activeView;
    private Border? _activeNavBorder;
    /// <summary>
    /// -1 means nothing is selected yet. The first NavigateTo(0) therefore passes the early-return
    /// guard, and no previous label is reset.
    /// </summary>
    private int _activeIndex = -1;
    /// <summary>
    /// Sub-pages layered over the root view, with the top entry shown. Each entry keeps its own
    /// header title, so a pop can restore the title of the page beneath. The stack is cleared
    /// whenever a sidebar entry is chosen.
    /// </summary>
    private readonly Stack<(ContentView view, string title)> _contentStack = new();

    private ActiveCallViewModel? _activeCallViewModel;
    private IncomingCallViewModel? _incomingCallViewModel;
    private readonly IWindowAttentionService? _windowAttentionService;
    private readonly ILogger<DesktopShellPage>? _logger;
    private bool _pulseAnimationRunning;


    /// <summary>
    /// Resolved from the service provider rather than injected. It is null when no auth service is
    /// registered, and then only the probe started in the constructor can reveal the Console entry.
    /// </summary>
    private readonly IUserAuthService? _auth;

    private TransferPickerViewModel? _transferPicker;
    private bool _transferTapsWired;
    private IAudioService? _audioService;

    public DesktopShellPage(
        MainViewModel mainViewModel,
        IServiceProvider serviceProvider,
        DialPage dialView,
        CallHistoryPage historyView,
        VoicemailPage voicemailView,
        SettingsPage settingsView,
        IWindowAttentionService? windowAttentionService = null,
        ILogger<DesktopShellPage>? logger = null,
        UserAccountViewModel? account = null,
        ConsolePage? consoleView = null)
    {
        _account = account;
        _mainViewModel = mainViewModel;
        _serviceProvider = serviceProvider;
        _dialView = dialView;
        _historyView = historyView;
        _voicemailView = voicemailView;
        _settingsView = settingsView;
        _consoleView = consoleView;
        _windowAttentionService = windowAttentionService;
        _logger = logger;

        // Setting the context before the XAML tree is built means the bindings created by
        // InitializeComponent see the main view model from the start.
        BindingContext = mainViewModel;
        InitializeComponent();

        // Wire portal account footer at the bottom of the nav sidebar
        if (_account is not null)
        {
            PortalAccountFooter.BindingContext = _account;
            PortalAccountFooter.IsVisible = true;
        }

        // Console nav entry shows only when the user has at least one tenant
        // phone system to operate. Fire-and-forget — the sidebar updates when
        // the probe returns.
        _ = RevealConsoleIfAvailableAsync();

        // Listen for sign-in/sign-out so the Console nav entry reveals once
        // the user is known to have phone systems.
        _auth = serviceProvider.GetService<IUserAuthService>();
        if (_auth is not null)
            _auth.AuthStateChanged += OnAuthStateChanged;

        // Selects Dial at startup. Because _activeIndex is still -1, the guard in NavigateTo does
        // not skip this call.
        NavigateTo(0);

        InitializeAudioDevicePickers();
    }

    private void OnAuthStateChanged(object? sender, EventArgs e)
    {
        // The auth event may be raised off the UI thread. All the work touches sidebar visibility
        // or content, so it is posted to the main thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (_auth?.IsSignedIn == true)
            {
                await RevealConsoleIfAvailableAsync();
            }
            else
            {
                NavConsole.IsVisible = false;
                // If the user was looking at the Console pane, fall back to the
                // Dial view rather than leaving an empty content area.
                if (_activeIndex == ConsoleNavIndex)
                    NavigateTo(0);
            }
        });
    }

    /// <summary>
    /// Shows the Console entry only when a console view exists, an IConsoleApiClient is registered
    /// and that client returns at least one phone system. Every other outcome, including an
    /// exception, leaves the current visibility unchanged.
    /// </summary>
    private async Task RevealConsoleIfAvailableAsync()
    {
        if (_consoleView is null) return;
        try
        {
            var clientApi = _serviceProvider.GetService<IConsoleApiClient>();
            if (clientApi is null) return;
            var systems = await clientApi.GetPhoneSystemsAsync();
            if (systems.Count == 0) return;

            // Posted to the main thread, so the visibility change happens on the UI thread
            // whichever thread the probe completes on.
            MainThread.BeginInvokeOnMainThread(() => NavConsole.IsVisible = true);
        }
        catch (Exception ex)
        {
            // Probe failed (network, auth). Leave the entry hidden — the user
            // will see it appear on the next sign-in pass.
            _logger?.LogDebug(ex, "Operator Console availability could not be determined.");
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The view model is initialized before the current pane is activated again. Each time the
        // page appears, the visible pane gets its OnActivated call, with no matching deactivation.
        await _mainViewModel.InitializeAsync();
        ActivateCurrentView();
    }

    /// <summary>
    /// Switches to the dial view and pre-populates the dial pad with the given number.
    /// Optionally initiates the call immediately (autodial).
    /// </summary>
    public void NavigateToDialWithNumber(string number, bool autodial)
    {
        NavigateTo(0);

        // An empty number, or a dial page whose context is not a DialViewModel, skips the prefill.
        // Navigation has already happened either way.
        if (!string.IsNullOrEmpty(number) && _dialView.BindingContext is DialViewModel vm)
        {
            vm.PhoneNumber = number;
            if (autodial)
            {
                // Runs only after PhoneNumber is set, so the command sees the new number. The call
                // is started and not awaited.
                _ = vm.MakeCallCommand.ExecuteAsync(null);
            }
        }
    }

    private List<AudioDevice> _inputDevices = new();
    private List<AudioDevice> _outputDevices = new();

    private void NavigateTo(int index)
    {
        // Tapping the current entry does nothing unless sub-pages are stacked. For example, on
        // Settings with Accounts and Edit Account pushed, tapping Settings clears both pushed
        // pages and shows the settings view again.
        if (index == _activeIndex && _contentStack.Count == 0)
            return;

        _contentStack.Clear();
        SubPageHeader.IsVisible = false;

        DeactivateCurrentView();
        // UpdateNavSelection reads _activeIndex to reset the previous label, so it must run before
        // _activeIndex is overwritten below.
        UpdateNavSelection(index);

        // Slot 3 falls back to the dial view when no console view was injected, and any other
        // unknown index also maps to Dial.
        ContentView view = index switch
        {
            0 => _dialView,
            1 => _historyView,
            2 => _voicemailView,
            3 => _consoleView ?? (ContentView)_dialView,
            4 => _settingsView,
            _ => _dialView,
        };

        ContentArea.Content = view;
        _activeView = view;
        _activeIndex = index;

        ActivateCurrentView();
    }

    private void ActivateCurrentView()
    {
        // Only these four page types have an activation hook; the settings view gets none.
        switch (_activeView)
        {
            case DialPage dialPage:
                dialPage.OnActivated();
                break;
            case CallHistoryPage historyPage:
                historyPage.OnActivated();
                break;
            case VoicemailPage voicemailPage:
                voicemailPage.OnActivated();
                break;
            case ConsolePage consolePage:
                consolePage.OnActivated();
                break;
        }
    }

    private void DeactivateCurrentView()
    {
        // Deactivation applies only to the dial and console pages; the history and voicemail views
        // are simply replaced.
        if (_activeView is DialPage oldDial)
            oldDial.OnDeactivated();
        if (_activeView is ConsolePage oldConsole)
            oldConsole.OnDeactivated();
    }

    private void UpdateNavSelection(int index)
    {
        // Both arrays follow the index order used by NavigateTo, 0 to 4, so one index selects the
        // matching border and label.
        var navBorders = new[] { NavDial, NavHistory, NavVoicemail, NavConsole, NavSettings };
        var navLabels = new[] { NavDialLabel, NavHistoryLabel, NavVoicemailLabel, NavConsoleLabel, NavSettingsLabel };

        if (_activeNavBorder is not null)
            _activeNavBorder.BackgroundColor = Colors.Transparent;

        // Skipped on the first selection, when _activeIndex is -1. The previous border is reset
        // through the stored reference instead.
        if (_activeIndex >= 0 && _activeIndex < navLabels.Length)
            navLabels[_activeIndex].TextColor = (Color)Application.Current!.Resources["TextPrimary"];

        _activeNavBorder = navBorders[index];
        _activeNavBorder.BackgroundColor = (Color)Application.Current!.Resources["AccentSecondary"];
        navLabels[index].TextColor = (Color)Application.Current!.Resources["AccentPrimary"];
    }

    public void PushContent(ContentView view, string title)
    {
        // Only the displayed content changes. _activeView, the sidebar highlight and the
        // activation state stay with the root view, and no hook runs for the pushed view.
        _contentStack.Push((view, title));
        ContentArea.Content = view;

        SubPageHeader.IsVisible = true;
        SubPageTitle.Text = title;
    }

    public void PopContent()
    {
        // Guarded, so calling this with nothing pushed just shows the root view again and hides
        // the header.
        if (_contentStack.Count > 0)
            _contentStack.Pop();

        if (_contentStack.Count > 0)
        {
            // For example, with Accounts and then Edit Account pushed, one pop shows Accounts
            // again under the title "Accounts".
            var (view, title) = _contentStack.Peek();
            ContentArea.Content = view;
            SubPageTitle.Text = title;
        }
        else
        {
            ContentArea.Content = _activeView;
            SubPageHeader.IsVisible = false;
        }
    }

    /// <summary>
    /// The audio picker pushed from the voicemail settings sub-page navigates back ("..") to this
    /// page with its choice, which is handed to the settings on top of the stack.
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Applied only when the top stacked view is bound to a VoicemailSettingsViewModel, as the
        // content built in ShowVoicemailSettingsPage is. Otherwise the choice is ignored.
        if (query.TryGetValue("SelectedAudio", out var audio) && audio is Softphone.Shared.Models.Api.AudioLibraryItemDto selected
            && _contentStack.Count > 0 && _contentStack.Peek().view.BindingContext is VoicemailSettingsViewModel settings)
            _ = settings.HandleAudioSelectedAsync(selected);
    }

    private void OnBackTapped(object? sender, EventArgs e)
    {
        PopContent();
    }

    public void ShowAccountsPage()
    {
        // Clearing the stack first makes Accounts the bottom sub-page, so nested pages push above
        // it and pop back to it.
        _contentStack.Clear();

        var accountsPage = _serviceProvider.GetRequiredService<AccountsPage>();
        var accountsVm = (AccountsViewModel)accountsPage.BindingContext;

        // These callbacks route the Accounts page's navigation into this shell's stack instead of
        // separate navigation.
        accountsVm.OnNavigateToAddAccount = ShowAddAccountPage;
        accountsVm.OnNavigateToEditAccount = ShowEditAccountPage;
        accountsVm.OnNavigateToVoicemailSettings = ShowVoicemailSettingsPage;
        accountsVm.OnNavigateToCrmIntegration = ShowCrmIntegrationPage;

        PushContent(accountsPage, "Accounts");
        // Activated after the push, once it is the displayed content.
        accountsPage.OnActivated();
    }

    private void ShowAddAccountPage()
    {
        var addAccountPage = _serviceProvider.GetRequiredService<AddAccountPage>();
        var vm = (AddAccountViewModel)addAccountPage.BindingContext;

        vm.OnDismiss = () =>
        {
            // After the pop, the Accounts page beneath is activated again so it runs its
            // activation logic when it is shown again.
            PopContent();
            if (_contentStack.Count > 0 && _contentStack.Peek().view is AccountsPage accountsPage)
                accountsPage.OnActivated();
        };

        PushContent(addAccountPage, "Add Account");
    }

    private void ShowEditAccountPage(Softphone.Shared.Models.SipAccount account)
    {
        var editAccountPage = _serviceProvider.GetRequiredService<EditAccountPage>();
        var vm = (EditAccountViewModel)editAccountPage.BindingContext;

        vm.LoadAccount(account);

        vm.OnDismiss = () =>
        {
            PopContent();
            if (_contentStack.Count > 0 && _contentStack.Peek().view is AccountsPage accountsPage)
                accountsPage.OnActivated();
        };

        // Advanced settings is pushed above Edit Account, and its own dismiss pops back to it.
        vm.OnNavigateToAdvancedSettings = ShowAdvancedSettingsPage;

        PushContent(editAccountPage, "Edit Account");
    }

    private void ShowAdvancedSettingsPage(Softphone.Shared.Models.SipAccount account)
    {
        var vm = _serviceProvider.GetRequiredService<AdvancedAccountSettingsViewModel>();
        vm.LoadAccount(account);
        vm.OnDismiss = () => PopContent();

        var page = _serviceProvider.GetRequiredService<AdvancedAccountSettingsPage>();
        // Take content ownership from the page and give it to a standalone ContentView
        var content = page.Content;
        // A view can have only one parent, so the content is detached from the page before a plain
        // ContentView adopts it. The page itself is never displayed.
        page.Content = null!;
        // The binding context is set explicitly on the new host to the view model that was loaded
        // above.
        var contentView = new ContentView { BindingContext = vm, Content = content };
        PushContent(contentView, "Advanced Settings");
    }

    private void ShowVoicemailSettingsPage(Softphone.Shared.Models.SipAccount account, Guid voicemailId)
    {
        var vm = _serviceProvider.GetRequiredService<VoicemailSettingsViewModel>();
        // Both ids are handed to the view model as strings.
        vm.VoicemailId = voicemailId.ToString();
        vm.ExtensionId = account.Id.ToString();

        var page = _serviceProvider.GetRequiredService<VoicemailSettingsPage>();
        // Take content ownership from the page and give it to a standalone ContentView
        var content = page.Content;
        page.Content = null!;
        var contentView = new ContentView { BindingContext = vm, Content = content };
        PushContent(contentView, "Voicemail Settings");

        // Manually invoke the load logic, since the page itself is never shown
        vm.LoadAsync();
    }

    private void ShowCrmIntegrationPage(Softphone.Shared.Models.SipAccount account)
    {
        // Builds the view model with its constructor dependencies taken from the provider, without
        // requiring the view model itself to be registered.
        var vm = ActivatorUtilities.CreateInstance<CrmIntegrationViewModel>(_serviceProvider);
        vm.Account = account;

        // As with the settings pages above, the page's content is hosted without the page.
        var page = new CrmIntegrationPage();
        var content = page.Content;
        page.Content = null!;
        PushContent(new ContentView { BindingContext = vm, Content = content }, "CRM Integration");

        // The page has no logic of its own, so the status is loaded here once the account is set.
        _ = vm.LoadCrmStatusAsync();
    }

    private void OnNavDialTapped(object? sender, EventArgs e) => NavigateTo(0);
    private void OnNavHistoryTapped(object? sender, EventArgs e) => NavigateTo(1);
    private void OnNavVoicemailTapped(object? sender, EventArgs e) => NavigateTo(2);
    private void OnNavConsoleTapped(object? sender, EventArgs e) => NavigateTo(ConsoleNavIndex);
    private void OnNavSettingsTapped(object? sender, EventArgs e) => NavigateTo(4);
    /// <summary>
    /// The portal account footer opens Settings, the same slot as the Settings entry.
    /// </summary>
    private void OnPortalAccountTapped(object? sender, EventArgs e) => NavigateTo(4);
    private void OnPortalSignInTapped(object? sender, EventArgs e)
    {
        // Runs only when the command reports that it can execute, and does nothing when no account
        // view model was supplied.
        if (_account?.SignInCommand.CanExecute(null) == true)
            _account.SignInCommand.Execute(null);
    }

    public void ShowIncomingCallBar(IncomingCallViewModel viewModel)
    {
        // Every step is posted to the main thread, because the call may arrive from the
        // call-handling side on any thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _incomingCallViewModel = viewModel;
            IncomingCallerLabel.Text = $"{viewModel.CallerName} ({viewModel.CallerNumber})";

            // Each handler is removed before it is added. Repeated incoming calls therefore leave
            // exactly one handler on each tap recognizer; two calls in a row do not answer twice.
            AnswerTap.Tapped -= OnAnswerTapped;
            AnswerTap.Tapped += OnAnswerTapped;
            DeclineTap.Tapped -= OnDeclineTapped;
            DeclineTap.Tapped += OnDeclineTapped;

            // Overlay buttons mirror the bar buttons
            OverlayAnswerTap.Tapped -= OnAnswerTapped;
            OverlayAnswerTap.Tapped += OnAnswerTapped;
            OverlayDeclineTap.Tapped -= OnDeclineTapped;
            OverlayDeclineTap.Tapped += OnDeclineTapped;
            OverlayCrmLinkTap.Tapped -= OnOverlayCrmLinkTapped;
            OverlayCrmLinkTap.Tapped += OnOverlayCrmLinkTapped;

            // Populate overlay identity
            OverlayCallerName.Text = !string.IsNullOrEmpty(viewModel.CallerName)
                ? viewModel.CallerName
                : "Unknown Caller";
            // A null number shows as empty, and a missing name falls back to "Unknown Caller".
            OverlayCallerNumber.Text = viewModel.CallerNumber ?? string.Empty;

            // Reset CRM fields then subscribe — FireCrm may fire synchronously.
            UpdateOverlayCrmContact(viewModel);

            // These events let the shell update the overlay and react when the call is answered or
            // declined.
            viewModel.PropertyChanged += OnIncomingCallPropertyChanged;
            viewModel.CallAnswerInitiated += OnCallAnswered;
            viewModel.CallDeclined += OnCallDeclined;

            IncomingCallBar.IsVisible = true;
            IncomingCallOverlay.IsVisible = true;
            StartRingPulseAnimation();
            // Both surfaces become visible together, the pulse starts, and the window asks for
            // attention when an attention service was injected.
            _windowAttentionService?.RequestAttention();
        });
    }
}
