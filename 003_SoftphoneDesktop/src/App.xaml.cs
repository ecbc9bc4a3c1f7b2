/*
 * Boots the desktop softphone. The constructor resolves services from the MAUI host, optionally
 * starts a local control server, hooks global exception handlers and queues one-time
 * initialization on the main thread. InitializeAppAsync prepares the database, wires remote
 * logging and the monitor coordinator, and applies the theme and window settings. It then
 * registers the enabled SIP accounts once and hands ongoing registration to a background loop that
 * retries unregistered accounts every five seconds with per-account backoff. That loop's
 * CancellationTokenSource is shared state that window destruction, CleanUp, suspend and resume
 * stop or restart. Other members handle tel: and beacon: activations and prompts whose answers are
 * stored in AppSettings.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Net.Sockets;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services;
using Softphone.Shared.ViewModels;
using Softphone.Desktop.ViewModels;
using Softphone.Desktop.Views;
using Softphone.Desktop.Platforms.MacCatalyst.Services;
using Microsoft.Win32;

namespace Softphone.Desktop;

public partial class App : Application
{
    /// <summary>
    /// Root container taken from the running MAUI platform application; every service this class
    /// uses is resolved from it on demand instead of being injected.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<App> _logger;
    private readonly IStorageService _storageService;
    /// <summary>
    /// Owns the background registration loop. It is non-null only while a loop started by
    /// StartPeriodicRegistrationTask has not been stopped, and it is replaced on each start and
    /// nulled on each stop.
    /// </summary>
    private CancellationTokenSource? _periodicRegistrationCts;
    private Window? _mainWindow;
    /// <summary>
    /// Guards InitializeAppAsync. It is set before any awaited work, so a second call returns at
    /// once even while the first is still running.
    /// </summary>
    private bool _isInitialized = false;
    private Services.DesktopControlServer? _controlServer;
    /// <summary>
    /// Storage key for the whole AppSettings object. Loading and every prompt that persists a
    /// choice use this same key, so they all overwrite one shared record.
    /// </summary>
    private const string SettingsKey = "app_settings";
    /// <summary>
    /// Pause in seconds between passes of the registration loop. Failed accounts can wait longer,
    /// because their own backoff is checked on each pass.
    /// </summary>
    private const int PeriodicRegistrationCheckIntervalSeconds = 5;

    public App()
    {
        // Loads the XAML-defined resources before anything else touches the application.
        InitializeComponent();

        // The null-forgiving operator assumes the MAUI host is built before App is constructed; if
        // Current is null, this line throws a NullReferenceException.
        _serviceProvider = IPlatformApplication.Current!.Services;
        // GetService can return null here, and the later logging calls use the null-conditional
        // operator, so they do nothing in that case.
        _logger = _serviceProvider.GetService<ILogger<App>>()!;
        // Required at construction: if the registration is missing, this throws before any window
        // exists.
        _storageService = _serviceProvider.GetRequiredService<IStorageService>();

        // Local control server (feature-flagged).
        if (Services.DesktopControlServer.IsEnabled)
        {
            // Created only when the static flag is on. It receives the same provider and logger,
            // so it resolves services from the same container as the UI.
            _controlServer = new Services.DesktopControlServer(_serviceProvider, _logger);
            _controlServer.Start();
        }

        // Wire up localization for CallHistoryViewModel
        CallHistoryViewModel.LocalizationProvider = key =>
        {
            // Return English defaults
            return key switch
            {
                "Dial_AllAccounts" => "All Accounts",
                _ => key
            };
        };

        // Setup exception handlers
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        // Both handlers are attached once per App instance and are never detached in this class.
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

        // Schedule initialization after UI is ready
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Queuing this on the main thread lets the constructor return and the window be
            // created first. InitializeAppAsync catches its own exceptions, so the async lambda
            // does not surface them.
            await InitializeAppAsync();
        });
    }

    private void OnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject is typed as object and may hold a non-Exception value; then exception is
        // null and only the message is logged.
        var exception = e.ExceptionObject as Exception;
        _logger?.LogCritical(exception, "Unhandled exception");
    }

    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        // Marks the exception observed before any filtering, so every branch counts as handled,
        // including the early returns.
        e.SetObserved();
        
        // Handle socket-specific errors that are expected during gateway disconnection
        // These occur when background tasks try to access disconnected sockets
        if (e.Exception?.InnerException is SocketException socketEx)
        {
            // Only the first inner exception of the AggregateException is examined. A socket error
            // nested deeper, or in a later inner exception, falls through to the error log.
            var errorCode = socketEx.NativeErrorCode;
            // Expected errors during disconnection/reconnection:
            // 995 - IO operation aborted (socket closed during operation)
            // 997 - Overlapped I/O in progress (timeout set after disposal)
            // 10004 - Blocking call cancelled
            // 10038 - Not a socket (file descriptor reused)
            // 10054 - Connection forcibly closed
            // 10057 - Socket not connected
            if (errorCode == 995 || errorCode == 997 || errorCode == 10004 || errorCode == 10038 || errorCode == 10054 || errorCode == 10057)
            {
                _logger?.LogDebug("Expected socket error (code {Code}): {Message}", errorCode, socketEx.Message);
                return; // Suppress logging for expected socket errors during disconnection
            }
        }
        
        // Also suppress ObjectDisposedException for sockets that were already disposed
        if (e.Exception?.InnerException is ObjectDisposedException objEx)
        {
            // The name check ignores case. A null ObjectName makes the expression compare null to
            // true, so that exception is logged as an error.
            if (objEx.ObjectName?.Contains("Socket", StringComparison.OrdinalIgnoreCase) == true)
            {
                _logger?.LogDebug("Expected disposed socket exception: {Message}", objEx.Message);
                return; // Suppress logging for expected disposable errors during reconnection
            }
        }
        
        // Log other unobserved exceptions
        _logger?.LogError(e.Exception, "Unobserved task exception");
    }

    private async Task InitializeAppAsync()
    {
        if (_isInitialized) return;
        _isInitialized = true;

        // Everything below shares this outer catch. A failure in database setup, settings loading
        // or account listing ends initialization. Steps wrapped in their own try blocks only log a
        // warning and continue.
        try
        {
            _logger?.LogInformation("Initializing Desktop app");

            // Use the shared database initialization service
            var dbInitService = _serviceProvider.GetRequiredService<IDbInitializationService>();
            // These lookups are required and happen before the database is touched. A missing
            // registration aborts the whole initialization into the outer catch.
            var sipService = _serviceProvider.GetRequiredService<SipService>();
            var sipAccountService = _serviceProvider.GetRequiredService<ISipAccountService>();
            var themeService = _serviceProvider.GetRequiredService<ThemeService>();

            // Initialize database
            await dbInitService.InitializeAsync();

            // Attach remote logging after database is ready
            try
            {
                // Both lookups are optional. If either is unregistered, the logger provider gets
                // no remote sink and nothing is reported.
                var remoteLoggerProvider = _serviceProvider.GetService<Softphone.Shared.Services.Logging.RemoteLoggerProvider>();
                var remoteLogService = _serviceProvider.GetService<RemoteLogService>();
                if (remoteLoggerProvider != null && remoteLogService != null)
                {
                    remoteLoggerProvider.SetRemoteLogService(remoteLogService);
                }
            }
            catch (Exception logEx)
            {
                _logger?.LogWarning(logEx, "Failed to attach remote logging (non-fatal)");
            }

            // Attach the console-monitor coordinator so monitored calls can be
            // hung up by call-id.
            try
            {
                var callLifecycle = _serviceProvider.GetService<Softphone.Shared.Services.CallLifecycleService>();
                var monitorCoordinator = _serviceProvider.GetService<Softphone.Shared.Services.OperatorConsole.MonitorSessionCoordinator>();
                if (callLifecycle != null && monitorCoordinator != null)
                {
                    callLifecycle.MonitorCoordinator = monitorCoordinator;
                    // The coordinator's hang-up delegate routes back into the lifecycle service
                    // with the "Console" reason, so the two services reference each other. Both
                    // must resolve for either link to be set.
                    monitorCoordinator.HangUpLeg = callId => callLifecycle.EndCallAsync(callId, "Console");
                }
            }
            catch (Exception monitorEx)
            {
                _logger?.LogWarning(monitorEx, "Could not attach the console monitor coordinator (non-fatal)");
            }

            // Initialize theme
            try
            {
                // Reapplies the theme the service already reports as current. If this fails, the
                // resources loaded from XAML stay in effect.
                themeService.ApplyTheme(themeService.CurrentTheme);
            }
            catch (Exception themeEx)
            {
                _logger?.LogWarning(themeEx, "Failed to initialize theme, continuing with defaults");
            }
            
            // Load and apply window settings
            var settings = await LoadAppSettingsAsync();
            // The same two steps also run from the callback queued in CreateWindow, so these
            // preferences can be applied more than once, each time from settings read out of
            // storage.
            await ApplyWindowSettingsAsync(settings);
              await UpdateSystemTrayPreferenceAsync(settings.ShowInSystemTray);

            // Mac: start the menu-bar status item and the call UI coordinator.
            try
            {
                // Both services are required lookups inside one try. If the status-bar service
                // throws, the call coordinator is not initialized either.
                _serviceProvider.GetRequiredService<MacStatusBarService>().Initialize();
                _serviceProvider.GetRequiredService<MacCallCoordinatorService>().Initialize();
            }
            catch (Exception macEx)
            {
                _logger?.LogWarning(macEx, "Failed to initialize Mac services (non-fatal)");
            }

            // Register all enabled SIP accounts on startup
            var sipAccounts = await sipAccountService.GetAccountsAsync();
            // Only enabled accounts are attempted. Disabled ones are counted in the final log line
            // but are never registered here.
            var enabledAccounts = sipAccounts.Where(a => a.IsEnabled).ToList();
            foreach (var account in enabledAccounts)
            {
                try
                {
                    // Registrations run one after another, so a slow server delays later accounts
                    // and the rest of startup. A false result and a thrown exception are both
                    // logged as warnings, and the loop moves on.
                    var registered = await sipService.RegisterAccountAsync(account);
                    if (!registered)
                    {
                        _logger?.LogWarning("Failed to register SIP account on startup: {AccountName}", account.AccountName);
                    }
                }
                catch (Exception regEx)
                {
                    _logger?.LogWarning(regEx, "Failed to register SIP account on startup: {AccountName}", account.AccountName);
                    // Continue with next account even if this one fails
                }
            }

            // Start periodic registration task
            StartPeriodicRegistrationTask(sipService, sipAccountService);

            // Start update service periodic checks
            try
            {
                // A missing UpdateService is caught as a warning instead of aborting startup.
                var updateService = _serviceProvider.GetRequiredService<Softphone.Shared.Services.UpdateService>();
                updateService.StartPeriodicChecks();
            }
            catch (Exception updateEx)
            {
                _logger?.LogWarning(updateEx, "Failed to start update service (non-fatal)");
            }

            // Re-attach to the user's session. Fire and forget — it must not block app start.
            _ = RestoreUserSessionAsync();

            // Logged after the startup registrations have finished and the background services are
            // under way. The session restore started above may still be running.
            _logger?.LogInformation("Desktop app initialized ({EnabledCount} of {TotalCount} SIP accounts enabled)",
                enabledAccounts.Count, sipAccounts.Count);

            // Show first-launch prompts (best-effort, all in try-catch - non-fatal)
            _ = RunStartupPromptsAsync(settings);
        }
        catch (Exception ex)
        {
            // _isInitialized stays true after a failure, so later calls do not retry
            // initialization.
            _logger?.LogError(ex, "Failed to initialize Desktop app");
        }
    }


    /// <summary>
    /// Re-attach the user's session: refresh the portal host, then let the user-account
    /// view model restore itself. Non-fatal — a failed restore never blocks app start.
    /// </summary>
    private async Task RestoreUserSessionAsync()
    {
        try
        {
            // The steps run strictly in order: the view model initializes only after the portal
            // host refresh has completed. A missing service skips its step.
            var portalHostProvider = _serviceProvider
                .GetService<Softphone.Shared.Services.Auth.IPortalHostProvider>();
            if (portalHostProvider is not null)
            {
                await portalHostProvider.RefreshAsync();
            }

            var userAccountViewModel = _serviceProvider.GetService<UserAccountViewModel>();
            if (userAccountViewModel is not null)
            {
                await userAccountViewModel.InitialiseAsync();
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not restore the user session at startup (non-fatal)");
        }
    }

    /// <summary>
    /// MAUI calls this to build the window. It wraps the container's AppShell with fixed size
    /// limits and subscribes to Destroying, so closing the window stops the registration loop.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState)
    {
        try
        {
            // Use dependency injection for AppShell
            var window = new Window(_serviceProvider.GetRequiredService<AppShell>())
            {
                Title = "Beacon Softphone",
                Width = 750,
                Height = 650,
                MinimumWidth = 750,
                MinimumHeight = 500
            };

            // Subscribe to window closing event
            window.Destroying += OnWindowDestroying;

            _mainWindow = window;

            // Apply settings after window is shown
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The enclosing InvokeOnMainThreadAsync task is not awaited. CreateWindow returns
                // before the settings are read, and failures inside this callback are not observed
                // by this method.
                var settings = await LoadAppSettingsAsync();
                await ApplyWindowSettingsAsync(settings);
                await UpdateSystemTrayPreferenceAsync(settings.ShowInSystemTray);
            });

            return window;
        }
        catch (Exception ex)
        {
            _logger?.LogCritical(ex, "Error creating desktop window");
            // Rethrows after logging so the platform still sees the failure.
            throw;
        }
    }

    private void OnWindowDestroying(object? sender, EventArgs e)
    {
        // Only the background registration loop is stopped here.
        StopPeriodicRegistrationTask();
    }

    protected override void CleanUp()
    {
        // Can follow OnWindowDestroying. A second stop does nothing because the first one nulled
        // the source.
        StopPeriodicRegistrationTask();
        base.CleanUp();
    }

    private async Task<AppSettings> LoadAppSettingsAsync()
    {
        // A missing record, or one that reads back as null, yields a fresh AppSettings with
        // defaults, so the result is never null.
        return await _storageService.GetAsync<AppSettings>(SettingsKey) ?? new AppSettings();
    }

    private async Task ApplyWindowSettingsAsync(AppSettings settings)
    {
        // Only the keep-on-top preference is taken from the settings here.
        await UpdateKeepAppOnTopPreferenceAsync(settings.KeepAppOnTop);
    }

    public async Task UpdateSystemTrayPreferenceAsync(bool enabled)
    {
        await Task.CompletedTask;
    }

    public async Task UpdateKeepAppOnTopPreferenceAsync(bool enabled)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            return;
        });
    }

    private void StartPeriodicRegistrationTask(SipService sipService, ISipAccountService sipAccountService)
    {
        // Stopping first keeps at most one loop tied to _periodicRegistrationCts. Calling this
        // again, as resume does, cancels the previous loop.
        StopPeriodicRegistrationTask();

        _periodicRegistrationCts = new CancellationTokenSource();
        // The token is captured locally because the field is nulled on stop; the loop keeps
        // checking this captured token.
        var cancellationToken = _periodicRegistrationCts.Token;

        // The task is neither stored nor awaited, and the token is its only control. Passing the
        // token to Task.Run means an already-cancelled source keeps the loop from starting.
        Task.Run(async () =>
        {
            // Time of this loop's last attempt, per account. It lives only as long as this loop,
            // so after a restart every failed account is eligible again on the first pass.
            var lastRetryTimeByAccountId = new Dictionary<Guid, DateTime>();

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The wait comes before the first check. The first pass therefore runs about
                    // five seconds after start, after the startup registrations have finished.
                    await Task.Delay(TimeSpan.FromSeconds(PeriodicRegistrationCheckIntervalSeconds), cancellationToken);

                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // Get all enabled accounts
                    var allAccounts = await sipAccountService.GetAccountsAsync();
                    var enabledAccounts = allAccounts.Where(a => a.IsEnabled).ToList();

                    // With no enabled accounts, the cleanup below is skipped, so retry times for
                    // disabled accounts remain until some account is enabled again.
                    if (enabledAccounts.Count == 0)
                        continue;

                    // Clean up retry tracking for accounts that are no longer enabled
                    var enabledAccountIds = new HashSet<Guid>(enabledAccounts.Select(a => a.Id));
                    // Example: entries exist for A and B, but only A is still enabled. B lands in
                    // this list and is removed, so re-enabling B later starts without an old retry
                    // time.
                    var removedAccountIds = lastRetryTimeByAccountId.Keys.Where(id => !enabledAccountIds.Contains(id)).ToList();
                    foreach (var removedId in removedAccountIds)
                    {
                        lastRetryTimeByAccountId.Remove(removedId);
                    }

                    // Check which enabled accounts are not currently registered
                    var registeredAccounts = sipService.RegisteredAccounts;
                    // An account counts as registered when its Id appears in RegisteredAccounts at
                    // this moment.
                    var unregisteredAccounts = enabledAccounts.Where(a => !registeredAccounts.Any(r => r.Id == a.Id)).ToList();

                    if (unregisteredAccounts.Count == 0)
                        continue; // All enabled accounts are registered

                    // One timestamp covers the whole pass. Every account attempted in this pass
                    // records the same retry time, even though the registrations run one after
                    // another.
                    var currentRetryTime = DateTime.Now;

                    // Try to register accounts that are not registered
                    foreach (var account in unregisteredAccounts)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        // Check if account failed to register
                        if (sipService.HasRegistrationFailed(account.Id))
                        {
                            // Apply exponential backoff for failed accounts
                            var currentBackoff = sipService.GetRegistrationBackoff(account.Id);
                            // An account with no recorded attempt uses DateTime.MinValue. That
                            // makes the elapsed time huge, so its first retry is never held back.
                            var lastRetryTime = lastRetryTimeByAccountId.TryGetValue(account.Id, out var lastRetry)
                                ? lastRetry
                                : DateTime.MinValue;
                            var elapsedSinceRetry = currentRetryTime - lastRetryTime;

                            // Skip retry if backoff period hasn't elapsed yet
                            if (elapsedSinceRetry < TimeSpan.FromSeconds(currentBackoff))
                            {
                                // Example: with a backoff of 40 s and the last attempt at t=0, a
                                // pass at t=25 s sees 25 s elapsed and skips the account; the
                                // first pass at or after t=40 s retries it. Accounts whose
                                // registration has not failed skip this check and are retried on
                                // every pass.
                                _logger?.LogDebug(
                                    "Skipping retry for failed account {AccountName} (backoff: {Backoff}s, elapsed: {Elapsed}s)",
                                    account.AccountName,
                                    currentBackoff,
                                    elapsedSinceRetry.TotalSeconds);
                                continue; // Skip this account until backoff period elapses
                            }
                        }

                        try
                        {
                            // Update retry time before starting registration
                            lastRetryTimeByAccountId[account.Id] = currentRetryTime;

                            _logger?.LogInformation("Retrying SIP registration for account: {AccountName}", account.AccountName);

                            // The token is forwarded, so stopping the loop can abort a
                            // registration in progress. The returned value is ignored; the next
                            // pass shows through RegisteredAccounts whether the account
                            // registered.
                            await sipService.RegisterAccountAsync(account, cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            // Ends this pass over the accounts. The while condition then stops the
                            // loop if this loop's token was the one cancelled.
                            break;
                        }
                        catch (Exception regEx)
                        {
                            _logger?.LogWarning(regEx, "Failed to retry SIP account registration: {AccountName}", account.AccountName);
                            // Continue with next account even if this one fails
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Task.Delay with a cancelled token throws TaskCanceledException, a subclass
                    // of OperationCanceledException, so a stop during the wait ends up here.
                    break;
                }
                catch (Exception ex)
                {
                    // Expected/benign: cancellation during the periodic check interval.
                    if (cancellationToken.IsCancellationRequested || ex is TaskCanceledException || ex is ObjectDisposedException)
                    {
                        // ObjectDisposedException and a cancelled token are treated as a stop, the
                        // same as an explicit cancellation.
                        break;
                    }
                    _logger?.LogError(ex, "Error in periodic SIP registration task");
                    // Continue loop after error, but wait a bit to avoid tight error loops
                    try
                    {
                        // Any other failure adds a 30-second pause before the next normal
                        // five-second wait, so a persistent error is logged at most about once
                        // every 35 seconds.
                        await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            }
        }, cancellationToken);
    }

    private void StopPeriodicRegistrationTask()
    {
        // Cancel is requested before Dispose so the loop sees cancellation. Nulling the field
        // makes repeated calls do nothing.
        _periodicRegistrationCts?.Cancel();
        _periodicRegistrationCts?.Dispose();
        _periodicRegistrationCts = null;
    }

    public void HandleAppSuspending()
    {
        _logger?.LogInformation("App suspending — stopping background tasks");
        // Suspending stops the loop without unregistering any account. HandleAppResumedAsync
        // starts the loop again.
        StopPeriodicRegistrationTask();
        try
        {
            var viewModel = _serviceProvider.GetService<MainViewModel>();
            // If the view model is not registered, nothing is paused.
            viewModel?.PauseStatusUpdates();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Error pausing status updates");
        }
    }

    public async Task HandleAppResumedAsync()
    {
        try
        {
            _logger?.LogInformation("App resumed — forcing SIP re-registration");

            var sipService = _serviceProvider.GetRequiredService<SipService>();
            var sipAccountService = _serviceProvider.GetRequiredService<ISipAccountService>();

            // Force re-register all previously registered accounts
            foreach (var account in sipService.RegisteredAccounts.ToList())
            {
                try
                {
                    // RegisteredAccounts is copied with ToList before the loop, so the service can
                    // change that list while accounts re-register. Only accounts registered at
                    // resume time are forced; enabled accounts that were never registered are left
                    // to the restarted loop.
                    await sipService.ForceReRegisterAccountAsync(account.Id);
                    _logger?.LogInformation("Re-registered {AccountName} after resume", account.AccountName);
                }
                catch (Exception ex)
                {
                    // A failure is only logged. The loop restarted below retries the account if it
                    // is missing from RegisteredAccounts.
                    _logger?.LogWarning(ex, "Failed to re-register {AccountName} after resume — will retry in periodic task", account.AccountName);
                }
            }

            // Restart periodic registration task
            StartPeriodicRegistrationTask(sipService, sipAccountService);

            // Resume status updates
            try
            {
                // Status updates resume only after re-registration has been attempted for each
                // account.
                var viewModel = _serviceProvider.GetService<MainViewModel>();
                viewModel?.ResumeStatusUpdates();
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Error resuming status updates");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error handling app resume");
        }
    }

    private async Task RunStartupPromptsAsync(AppSettings settings)
    {
        try
        {
            // Waits 1.5 seconds, then returns early if the first window has no page yet. Errors
            // are logged as warnings only.
            await Task.Delay(1500); // Brief delay to let window render

            if (Windows.FirstOrDefault()?.Page is null) return;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Error running startup prompts (non-fatal)");
        }
    }

    private async Task PromptDefaultTelHandlerAsync(AppSettings settings, Page page)
    {
        // Skips the question when the user opted out earlier, when no protocol service is
        // registered, or when the app already handles tel: links.
        if (settings.DontAskDefaultTelHandler) return;

        var protocolService = _serviceProvider.GetService<Softphone.Desktop.Services.Interfaces.IProtocolRegistrationService>();
        if (protocolService == null || protocolService.IsTelProtocolHandler()) return;

        // DisplayAlert runs on the main thread whatever thread this method resumed on. True means
        // the user chose Yes.
        var result = await MainThread.InvokeOnMainThreadAsync(() =>
            page.DisplayAlert("Default Telephone App",
                "Set Beacon as the default telephone app on this computer?\n\nThis allows you to dial phone numbers from your browser and other applications.",
                "Yes", "Not Now"));

        if (result)
        {
            // Accepting registers both the tel: and beacon: schemes. Nothing is saved to settings,
            // so the IsTelProtocolHandler check above is what stops the question from repeating.
            protocolService.RegisterTelProtocol();
            protocolService.RegisterBeaconProtocol();
            _logger?.LogInformation("User accepted default tel: handler registration");
        }
        else
        {
            // Declining leads to a second question. Only Don't Ask Again sets the flag; otherwise
            // the prompt can return later.
            await PromptDontAskAgainAsync(settings, page, s => s.DontAskDefaultTelHandler = true, "default tel: handler prompt");
        }
    }

    private async Task PromptStartAtLoginAsync(AppSettings settings, Page page)
    {
        // Skips the question when the user opted out or when the settings already record
        // start-at-login.
        if (settings.DontAskStartAtLogin || settings.StartAtLogin) return;

        // Check if already registered in HKCU Run
        try
        {
            // Reads the current user's Run key. A non-empty value under the app's name counts as
            // already registered, and any registry error silently ends the prompt.
            using var runKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
            if (!string.IsNullOrEmpty(runKey?.GetValue("BeaconSoftphone") as string))
                return; // Already registered
        }
        catch { return; }

        var result = await MainThread.InvokeOnMainThreadAsync(() =>
            page.DisplayAlert("Start at Login",
                "Would you like Beacon to start automatically when you log in?",
                "Yes", "Not Now"));

        if (result)
        {
            try
            {
                // The executable path is wrapped in quotes, so a path containing spaces stays a
                // single command.
                var exePath = Environment.ProcessPath;
                if (!string.IsNullOrEmpty(exePath))
                {
                    // OpenSubKey is opened writable here. If the key is missing it returns null,
                    // and the null-conditional call skips the write.
                    using var runKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                    runKey?.SetValue("BeaconSoftphone", $"\"{exePath}\"");
                }
                settings.StartAtLogin = true;
                // Writes the whole in-memory settings object back under the shared key.
                await _storageService.SetAsync(SettingsKey, settings);
                _logger?.LogInformation("User accepted start-at-login registration");
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Failed to register start-at-login");
            }
        }
        else
        {
            await PromptDontAskAgainAsync(settings, page, s => s.DontAskStartAtLogin = true, "start-at-login prompt");
        }
    }

    /// <summary>
    /// Shared follow-up for declined prompts. The caller supplies the setter for its own opt-out
    /// flag and a name that is used only in the log.
    /// </summary>
    private async Task PromptDontAskAgainAsync(AppSettings settings, Page page, Action<AppSettings> setDontAsk, string promptName)
    {
        var result = await MainThread.InvokeOnMainThreadAsync(() =>
            page.DisplayAlert("Don't Ask Again?",
                "Would you like to stop being asked about this?",
                "Don't Ask Again", "Ask Next Time"));

        if (result)
        {
            // The flag is set on the caller's settings instance, so code holding the same object
            // sees it without reloading.
            setDontAsk(settings);
            await _storageService.SetAsync(SettingsKey, settings);
            _logger?.LogInformation("User opted out of {PromptName}", promptName);
        }
    }

    /// <summary>
    /// Returns at once and discards the task. HandleTelProtocolAsync catches its own errors, so
    /// none go unobserved.
    /// </summary>
    public void HandleTelProtocol(string phoneNumber)
    {
        // Fire and forget - but properly handle async
        _ = HandleTelProtocolAsync(phoneNumber);
    }

    public void HandleBeaconProtocol(string token)
    {
        // Same fire-and-forget pattern as HandleTelProtocol, for provisioning tokens.
        _ = HandleBeaconProtocolAsync(token);
    }

    private async Task HandleTelProtocolAsync(string phoneNumber)
    {
        try
        {
            // The raw phone number is written to the information log.
            _logger?.LogInformation("Handling tel: protocol activation for number: {PhoneNumber}", phoneNumber);

            // Step 1: Show the main window
            ShowMainWindow();

            // Wait a moment for window to be fully activated
            await Task.Delay(100);
            
            // Step 2: Navigate to dial page using desktop shell navigation
            var desktopShellPage = _serviceProvider.GetService<Softphone.Desktop.Views.DesktopShellPage>();
            // If the container cannot supply the shell page, the user gets an error alert instead
            // of navigation.
            if (desktopShellPage != null)
            {
                // Navigate to dial tab with the phone number - this will automatically update UI
                desktopShellPage.NavigateToDialWithNumber(phoneNumber, false);
            }
            else
            {
                _logger?.LogWarning("Could not resolve DesktopShellPage for tel: protocol");
                await ShowUserMessageAsync("Error", "Unable to initiate call. Please try again.");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error handling tel: protocol for number: {PhoneNumber}", phoneNumber);
            await ShowUserMessageAsync("Error", "Failed to initiate call.");
        }
    }

    private async Task HandleBeaconProtocolAsync(string token)
    {
        try
        {
            // Unlike the phone number for tel: links, the token is not written to the log.
            _logger?.LogInformation("Handling beacon: protocol activation");

            ShowMainWindow();
            await Task.Delay(100);

            var provisioningService = _serviceProvider.GetService<Softphone.Shared.Services.Interfaces.IProvisioningService>();
            if (provisioningService == null)
            {
                _logger?.LogError("Provisioning service not available");
                await ShowUserMessageAsync("Error", "Provisioning service is not available.");
                return;
            }

            // Provisioning is handed to the service with the raw token and a null second argument.
            // A false result and a thrown exception both end in an error alert, with different
            // wording.
            var success = await provisioningService.HandleProvisioningFromTokenAsync(token, null);
            if (!success)
            {
                await ShowUserMessageAsync("Error", "Failed to add account from provisioning link.");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error handling beacon: protocol");
            await ShowUserMessageAsync("Error", "Failed to add account.");
        }
    }

    private async Task ShowUserMessageAsync(string title, string message)
    {
        try
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Alerts appear only on the main page; with no main page the message is dropped.
                // Any failure is logged instead of thrown, so callers that use this inside their
                // catch blocks do not throw again.
                if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(title, message, "OK");
                }
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to show user message");
        }
    }

    // Public method to show the main window
    public void ShowMainWindow()
    {
    }
}
