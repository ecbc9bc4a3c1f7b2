using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using DataModels.Enums;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services;

namespace Softphone.Shared.ViewModels
{
    public partial class DialViewModel : BaseViewModel
    {
        private readonly CallLifecycleService _callLifecycleService;
        private readonly SipService _sipService;
        private readonly ISipAccountService _sipAccountService;
        private readonly Softphone.Shared.Services.Interfaces.ILocalizer? _localizer;
        private readonly ILogger<DialViewModel>? _logger;
        private bool _initialAccountLoadComplete = false;
        private bool _isFilteringPhoneNumber = false; // Prevent recursive property changes

        public ObservableCollection<SipAccount> Accounts { get; }
        public ObservableCollection<string> RecentNumbers { get; }

        public bool HasAccounts => Accounts.Count > 0;

        [ObservableProperty]
        private bool _canAttemptCall;
        [ObservableProperty]
        private bool _isConnecting = false;  // Network connection or registration in progress
        [ObservableProperty]
        private string _phoneNumber = string.Empty;
        [ObservableProperty]
        private bool _canMakeCall = true;
        [ObservableProperty]
        private string _dialButtonText = "Dial";

        [ObservableProperty]
        private string _callStatus = "Ready";
        [ObservableProperty]
        private bool _hasActiveCall = false;
        [ObservableProperty]
        private string? _activeCallId = null;
        [ObservableProperty]
        private SipAccount? _selectedAccount;
        [ObservableProperty]
        private bool _isAccountSelectorVisible = false;
        private bool _eventsSubscribed = false; // Track subscription state for app-level singleton

        public event EventHandler<string>? CallStarted;

        /// <summary>
        /// When set, a digit added during an active call is sent to that call as DTMF instead of
        /// being added to the number.
        /// </summary>
        public bool SendDigitsAsDtmf { get; set; }

        public DialViewModel(
            CallLifecycleService callLifecycleService,
            SipService sipService,
            ISipAccountService sipAccountService,
            Softphone.Shared.Services.Interfaces.ILocalizer? localizer = null,
            ILogger<DialViewModel>? logger = null)
        {
            _callLifecycleService = callLifecycleService ?? throw new ArgumentNullException(nameof(callLifecycleService));
            _sipService = sipService ?? throw new ArgumentNullException(nameof(sipService));
            _sipAccountService = sipAccountService ?? throw new ArgumentNullException(nameof(sipAccountService));
            _localizer = localizer;
            _logger = logger;

            Accounts = new ObservableCollection<SipAccount>();
            RecentNumbers = new ObservableCollection<string>();

            Title = "Dial";

            SubscribeEvents(); // Subscribe once at construction
            _ = LoadAccountsAsync();
            UpdateCallStatus();
            _logger?.LogDebug("[DialVM] ViewModel created");
        }

        // Virtual number keypad commands
        [RelayCommand]
        private void AddDigit(string digit)
        {
            if (SendDigitsAsDtmf && HasActiveCall && !string.IsNullOrEmpty(ActiveCallId))
            {
                _ = _callLifecycleService.SendDtmfAsync(ActiveCallId, digit);
                return;
            }
            PhoneNumber += digit;
        }

        /// <summary>
        /// Binds the pad to a call that is already up (answered, or placed from elsewhere), so its
        /// digits and hang-up go to that call.
        /// </summary>
        public void BindToCall(string callId)
        {
            ActiveCallId = callId;
            HasActiveCall = true;
        }

        [RelayCommand]
        private void AddPlusSign()
        {
            if (PhoneNumber.StartsWith("+"))
            {
                // Remove + if already at start
                PhoneNumber = PhoneNumber.Substring(1);
            }
            else
            {
                // Add + at start
                PhoneNumber = "+" + PhoneNumber;
            }
        }

        [RelayCommand]
        private void DeleteDigit()
        {
            if (PhoneNumber.Length > 0)
            {
                PhoneNumber = PhoneNumber.Substring(0, PhoneNumber.Length - 1);
            }
        }

        [RelayCommand]
        private void ClearNumber()
        {
            PhoneNumber = string.Empty;
        }

        [RelayCommand]
        private async Task PasteNumber()
        {
            try
            {
                if (Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.HasText)
                {
                    var text = await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.GetTextAsync();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        // Filter to only allow digits and valid phone characters
                        var filteredText = new string(text.Where(c => char.IsDigit(c) || c == '+' || c == '*' || c == '#').ToArray());
                        if (!string.IsNullOrEmpty(filteredText))
                        {
                            PhoneNumber = filteredText;
                            _logger?.LogInformation("[DialVM] Pasted number: {Number}", filteredText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "[DialVM] Failed to paste from clipboard");
            }
        }

        [RelayCommand]
        private async Task MakeCall()
        {
            if (string.IsNullOrWhiteSpace(PhoneNumber))
                return;

            // Check if we have an account or can auto-select one
            if (SelectedAccount == null)
            {
                CallStatus = "No account selected";
                _logger?.LogWarning("[DialVM] Cannot make call - no account selected");
                await ShowErrorAsync("No Account", "Please select a SIP account to make calls.");
                return;
            }

            // Guard against placing a call to our own extension.
            if (PhoneNumber.Trim() == SelectedAccount.Username)
            {
                _logger?.LogWarning("[DialVM] Self-call rejected — destination {PhoneNumber} matches account extension {Username}", PhoneNumber, SelectedAccount.Username);
                await ShowErrorAsync("Can't Call Yourself", "The number you dialled is your own extension.");
                return;
            }

            // Guard against double-tap: if a call attempt is already in flight, ignore the extra tap.
            if (IsBusy)
            {
                return;
            }

            // Snapshot the dialed number at invocation so the timeout handler can refer
            // to the number that was actually dialed.
            string dialedNumber = PhoneNumber;

            try
            {
                IsBusy = true;
                // The account is captured once, so a change of SelectedAccount during the awaits
                // below does not switch accounts partway through this attempt.
                var account = SelectedAccount;

                // Bail out early if the device has no network — without this the user
                // pays the full call timeout for what was an obvious "no connection" case.
                if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    _logger?.LogWarning("[DialVM] Cannot make call - no internet (NetworkAccess={Access})",
                        Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess);
                    CallStatus = "No network";
                    await ShowErrorAsync("No Network",
                        "You don't appear to be connected to the internet.\n\nPlease check your connection and try again.");
                    return;
                }

                // If the account isn't registered yet, kick off registration and wait briefly,
                // so the user doesn't have to tap twice.
                if (!account.CanMakeCalls)
                {
                    CallStatus = _localizer?.GetString("Dial_Status_Connecting") ?? "Connecting…";

                    if (!await EnsureRegisteredAsync(account, TimeSpan.FromSeconds(5)))
                    {
                        _logger?.LogWarning("[DialVM] Registration didn't land in time for {AccountName}", account.AccountName);
                        UpdateCallStatus();
                        await ShowErrorAsync("Couldn't Connect",
                            $"Account '{account.AccountName}' isn't registered yet.\n\nPlease check your network connection and try again.");
                        return;
                    }
                }

                CallStatus = "Calling...";
                _logger?.LogInformation("[DialVM] Making call to {PhoneNumber} using account {AccountName} (ID: {AccountId})",
                    dialedNumber, account.AccountName, account.Id);

                // Call setup can hang (DNS black-hole, expired registration), which would
                // leave "Calling..." on screen with no way to escape.
                //
                // Wrap in a 15s race: if setup doesn't finish in time, surface the
                // failure to the user and treat it as terminal.
                var makeCallTask = _callLifecycleService.MakeCallAsync(
                    dialedNumber,
                    account.Id);

                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(15));
                // Task.Delay has no token, so the 15 s timer keeps running after MakeCallAsync
                // wins; only its result is ignored. The race does not cancel MakeCallAsync,
                // because nothing here passes it a token.
                var winner = await Task.WhenAny(makeCallTask, timeoutTask);

                if (winner != makeCallTask)
                {
                    _logger?.LogWarning("[DialVM] Call setup timed out after 15s for {PhoneNumber}", dialedNumber);

                    // Don't block the toast on the abandoned task — surface feedback now.
                    CallStatus = "Call timed out";

                    // The abandoned MakeCallAsync may still resolve later with a working call.
                    // Always observe the late result: if the call eventually connects, hang it
                    // up so call state stays in sync with what the user sees; if it faults,
                    // log it.
                    makeCallTask.ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            _logger?.LogWarning(t.Exception?.GetBaseException(), "[DialVM] Abandoned call setup to {PhoneNumber} faulted after timeout", dialedNumber);
                            return;
                        }
                        // A canceled task is neither faulted nor completed successfully, so it
                        // ends here with nothing to log and nothing to hang up.
                        if (!t.IsCompletedSuccessfully)
                        {
                            return;
                        }

                        var lateCallId = t.Result;
                        if (!string.IsNullOrEmpty(lateCallId))
                        {
                            _logger?.LogWarning("[DialVM] Call setup to {PhoneNumber} succeeded after timeout was shown - hanging up {CallId}", dialedNumber, lateCallId);
                            // The hang-up is fire-and-forget, so a failure in EndCallAsync is not
                            // seen or logged by this code.
                            _ = _callLifecycleService.EndCallAsync(lateCallId, "DialVM-Timeout");
                        }
                    }, TaskScheduler.Default);

                    await ShowErrorAsync("Call Timed Out",
                        "The call couldn't be set up in time.\n\nPlease check your connection and try again.");
                    return;
                }

                // makeCallTask has already finished here, so this await only unwraps its result or
                // rethrows its exception into the catch below.
                var result = await makeCallTask;

                if (!string.IsNullOrEmpty(result))
                {
                    // Add to recent numbers - but check for duplicates first
                    if (!RecentNumbers.Contains(dialedNumber))
                    {
                        RecentNumbers.Insert(0, dialedNumber);
                        if (RecentNumbers.Count > 10) // Keep only last 10
                        {
                            RecentNumbers.RemoveAt(10);
                        }
                    }

                    // Update UI to show call in progress
                    ActiveCallId = result;
                    HasActiveCall = true;
                    CallStatus = "Calling...";
                    PhoneNumber = string.Empty;

                    // Notify that call has started
                    CallStarted?.Invoke(this, result);

                    _logger?.LogInformation("[DialVM] Call initiated via CallLifecycleService: {CallId}", result);
                }
                else
                {
                    CallStatus = "Call failed";
                    _logger?.LogWarning("[DialVM] Call to {PhoneNumber} failed", dialedNumber);
                    
                    // Provide more specific error message
                    var message = account?.RegistrationStatus != SipRegistrationStatus.Registered
                        ? $"The account '{account?.AccountName}' is not registered.\n\nPlease check the account status on the Accounts page and ensure it is registered before making calls."
                        : $"Failed to initiate call to {dialedNumber}.\n\nPlease check your internet connection and try again.";

                    await ShowErrorAsync("Call Failed", message);
                }
            }
            catch (Exception ex)
            {
                CallStatus = "Call failed";
                _logger?.LogError(ex, "[DialVM] Error making call to {PhoneNumber}", dialedNumber);
                await ShowErrorAsync("Call Error", $"Error making call: {ex.Message}");
            }
            finally
            {
                IsBusy = false;

                // If the attempt failed without an active call, schedule a delayed reset
                if (!HasActiveCall)
                {
                    await Task.Delay(3000); // 3 second delay
                    UpdateCallStatus();
                }
            }
        }

        /// <summary>
        /// Ensures the account is registered before the call proceeds, kicking off
        /// registration if it's not already in flight. Returns true once the account
        /// reports <see cref="SipRegistrationStatus.Registered"/>, false if the timeout
        /// elapses or registration ends in a non-recoverable state.
        /// </summary>
        private async Task<bool> EnsureRegisteredAsync(SipAccount account, TimeSpan timeout)
        {
            if (account.RegistrationStatus == SipRegistrationStatus.Registered)
            {
                return true;
            }

            // RunContinuationsAsynchronously keeps the awaiting code off the thread that raises
            // the registration event, so TrySetResult returns at once to the event source.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            void OnStateChanged(object? sender, SipRegistrationStateChangedEventArgs e)
            {
                // The event carries every account's changes, so a result for a different account
                // must not settle this wait.
                if (e.AccountId != account.Id)
                {
                    return;
                }
                // InProgress and any other status leave tcs pending, so only Registered,
                // NotRegistered or Failed end the wait early. TrySet is used because several
                // events can arrive and only the first result counts.
                switch (e.Status)
                {
                    case SipRegistrationStatus.Registered:
                        tcs.TrySetResult(true);
                        break;
                    case SipRegistrationStatus.Unregistered:
                    case SipRegistrationStatus.Failed:
                        tcs.TrySetResult(false);
                        break;
                }
            }

            // The handler is attached before registration starts, so an event raised straight away
            // by the register call is not missed. The finally block always detaches it, even on
            // timeout, so a wait never leaves a stale handler.
            _sipService.RegistrationStateChangedEvent += OnStateChanged;
            try
            {
                // A status of NotRegistered raised after this call begins resolves false at once.
                // A register attempt that drops back to NotRegistered therefore fails quickly
                // instead of waiting for the full timeout.
                switch (account.RegistrationStatus)
                {
                    case SipRegistrationStatus.Unregistered:
                        _logger?.LogInformation("[DialVM] Tap-to-retry: starting registration for {AccountName}", account.AccountName);
                        // Fire-and-forget; SipService will publish the result via
                        // RegistrationStateChangedEvent, which we marshal onto tcs above.
                        _ = _sipService.RegisterAccountAsync(account);
                        break;
                    case SipRegistrationStatus.Failed:
                        // Force re-register after a failed registration.
                        _logger?.LogInformation("[DialVM] Tap-to-retry: forcing re-registration for {AccountName}", account.AccountName);
                        _ = _sipService.ForceReRegisterAccountAsync(account.Id);
                        break;
                    case SipRegistrationStatus.Registering:
                        // Already coming up — just wait for the result.
                        break;
                }

                // With the 5 s timeout from MakeCall, a registration that lands at 6 s still
                // counts as a failure here. The registration keeps going in the service anyway.
                var completed = await Task.WhenAny(tcs.Task, Task.Delay(timeout));
                if (completed != tcs.Task)
                {
                    _logger?.LogWarning("[DialVM] EnsureRegistered timed out after {Timeout}s for {AccountName}", timeout.TotalSeconds, account.AccountName);
                    return false;
                }
                // tcs has already completed at this point, so this await never blocks and returns
                // the recorded result.
                return await tcs.Task;
            }
            finally
            {
                _sipService.RegistrationStateChangedEvent -= OnStateChanged;
            }
        }

        /// <summary>
        /// Shows an alert dialog on the main thread
        /// </summary>
        private async Task ShowErrorAsync(string title, string message)
        {
            try
            {
                await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var window = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
                    if (window?.Page != null)
                    {
                        await window.Page.DisplayAlert(title, message, "OK");
                    }
                });
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error showing alert dialog");
            }
        }

        [RelayCommand]
        private async Task HangupCall()
        {
            // ActiveCallId can still hold a value while the call ends elsewhere. OnCallEnded and
            // OnAppearingAsync clear it so this guard returns early.
            if (string.IsNullOrEmpty(ActiveCallId))
                return;

            try
            {
                IsBusy = true;
                CallStatus = "Ending call...";

                _logger?.LogInformation("[DialVM] Hanging up call via CallLifecycleService: {CallId}", ActiveCallId);

                // If EndCallAsync throws, HasActiveCall and ActiveCallId stay set, so the user can
                // tap hang up again.
                await _callLifecycleService.EndCallAsync(ActiveCallId, "DialVM");

                HasActiveCall = false;
                ActiveCallId = null;
                CallStatus = "Call ended";
                _logger?.LogInformation("[DialVM] Call end requested via CallLifecycleService");
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[DialVM] Error hanging up call");
                CallStatus = "Error ending call";
            }
            finally
            {
                IsBusy = false;
                // Schedule a delayed reset of the status
                await Task.Delay(2000); // 2 second delay
                UpdateCallStatus();
            }
        }

        [RelayCommand]
        private void CallRecentNumber(string number)
        {
            PhoneNumber = number;
            // Fire-and-forget: exceptions MakeCall catches go to its own alert, and the command
            // reports no completion.
            _ = MakeCall();
        }

        [RelayCommand]
        private void ShowAccountSelector()
        {
            // With zero or one account there is nothing to choose, so the selector never opens.
            if (Accounts.Count <= 1)
                return;
            
            IsAccountSelectorVisible = true;
        }

        [RelayCommand]
        private void HideAccountSelector()
        {
            IsAccountSelectorVisible = false;
        }

        [RelayCommand]
        private void SelectAccount(SipAccount account)
        {
            if (account != null)
            {
                SelectedAccount = account;
            }
            IsAccountSelectorVisible = false;
        }

        [RelayCommand]
        private async Task NavigateToAccounts()
        {
            try
            {
                await Microsoft.Maui.Controls.Shell.Current.GoToAsync("accounts");
                _logger?.LogDebug("[DialVM] Navigated to accounts page");
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[DialVM] Error navigating to accounts page");
                
                // Fallback: Show error message to user
                await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var window = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
                    if (window?.Page != null)
                    {
                        await window.Page.DisplayAlert("Navigation Error", $"Could not navigate to accounts: {ex.Message}", "OK");
                    }
                });
            }
        }

        public async Task LoadAccountsAsync()
        {
            try
            {
                // Any exception here, including from the service, is only logged. The lists and
                // selection stay as they were.
                var accounts = await _sipAccountService.GetAccountsAsync();
                
                // Preserve the currently selected account ID before clearing
                var previousSelectedAccountId = SelectedAccount?.Id;
                
                Accounts.Clear();

                foreach (var account in accounts.Where(a => a.IsEnabled))
                {
                    Accounts.Add(account);
                }

                // Only auto-select default account on initial load
                if (!_initialAccountLoadComplete)
                {
                    // Initial load - select default account or first account
                    SelectedAccount = Accounts.FirstOrDefault(a => a.IsDefault) ?? Accounts.FirstOrDefault();
                    _initialAccountLoadComplete = true;
                    _logger?.LogInformation("Initial account load - selected default account: {AccountName}", SelectedAccount?.AccountName ?? "none");
                }
                else
                {
                    // Preserve the user's selected account if it still exists and is enabled
                    if (previousSelectedAccountId.HasValue)
                    {
                        var previousAccount = Accounts.FirstOrDefault(a => a.Id == previousSelectedAccountId.Value);
                        if (previousAccount != null)
                        {
                            SelectedAccount = previousAccount;
                            _logger?.LogDebug("Preserved previously selected account: {AccountName}", SelectedAccount?.AccountName);
                        }
                        else
                        {
                            // Previously selected account is no longer available, fall back to default
                            SelectedAccount = Accounts.FirstOrDefault(a => a.IsDefault) ?? Accounts.FirstOrDefault();
                            _logger?.LogInformation("Previously selected account no longer available, using default: {AccountName}", SelectedAccount?.AccountName ?? "none");
                        }
                    }
                    else
                    {
                        // No previous selection exists, use default
                        SelectedAccount = Accounts.FirstOrDefault(a => a.IsDefault) ?? Accounts.FirstOrDefault();
                    }
                }

                OnPropertyChanged(nameof(HasAccounts));
                UpdateCallStatus();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading accounts");
            }
        }

        /// <summary>
        /// Loads a phone number from a tel: URL protocol activation (web-to-app).
        /// </summary>
        public async Task LoadWithPhoneNumber(string phoneNumber)
        {
            try
            {
                _logger?.LogInformation("Loading phone number from tel: protocol: {PhoneNumber}", phoneNumber);

                // Load accounts if not already loaded
                if (Accounts.Count == 0)
                {
                    await LoadAccountsAsync();
                }

                // Check if we have any enabled accounts
                if (Accounts.Count == 0 || SelectedAccount == null)
                {
                    _logger?.LogWarning("No enabled accounts available for tel: protocol call");
                    await ShowErrorAsync("No Accounts", "Please add and enable a SIP account before making calls.");
                    return;
                }

                // Set phone number
                PhoneNumber = phoneNumber;

                _logger?.LogInformation("Loaded phone number {PhoneNumber} with account {AccountName}", phoneNumber, SelectedAccount.AccountName);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading phone number from tel: protocol");
                await ShowErrorAsync("Error", $"Failed to load phone number: {ex.Message}");
            }
        }

        public async Task LoadWithPhoneNumberAndAccount(string phoneNumber, Guid accountId)
        {
            try
            {
                _logger?.LogInformation("Loading phone number {PhoneNumber} with account {AccountId}", phoneNumber, accountId);

                // Ensure accounts are loaded
                if (Accounts.Count == 0)
                {
                    await LoadAccountsAsync();
                }

                // Set phone number
                PhoneNumber = phoneNumber;

                // Find and select the account
                var account = Accounts.FirstOrDefault(a => a.Id == accountId);
                if (account != null)
                {
                    SelectedAccount = account;
                    _logger?.LogInformation("Selected account {AccountName} for callback", account.AccountName);
                }
                else
                {
                    // If the specific account is not found, try to select default account
                    SelectedAccount = Accounts.FirstOrDefault(a => a.IsDefault) ?? Accounts.FirstOrDefault();
                    _logger?.LogWarning("Could not find account {AccountId}, using default account", accountId);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading phone number with account");
                await ShowErrorAsync("Error", $"Failed to load phone number: {ex.Message}");
            }
        }

        private void OnCallStarted(object? sender, SipServiceCallEventArgs e)
        {
            // Dispatch to main thread for UI updates (app-level singleton receives events always)
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                ActiveCallId = e.CallId;
                HasActiveCall = true;
                CallStatus = "Calling...";
            });
        }

        private void OnCallEnded(object? sender, SipServiceCallEventArgs e)
        {
            System.Console.WriteLine($"[DIAL-VM] OnCallEnded: {e.CallId} (ActiveCallId: {ActiveCallId})");

            // ActiveCallId is read on the raising thread before dispatch, so an end event for any
            // other call, including a timed-out abandoned one, changes nothing.
            if (e.CallId == ActiveCallId)
            {
                // Dispatch to main thread for UI updates
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    HasActiveCall = false;
                    ActiveCallId = null;
                    CallStatus = "Call ended";

                    // After a short delay, show registration status instead of "Call ended"
                    _ = Task.Delay(2000).ContinueWith(_ =>
                    {
                        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            UpdateCallStatus();
                        });
                    });
                });
            }
        }

        private void OnCallFailed(object? sender, SipServiceCallEventArgs e)
        {
            System.Console.WriteLine($"[DIAL-VM] OnCallFailed: {e.CallId} reason={e.Reason}");

            // Dispatch to main thread for UI updates
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                HasActiveCall = false;
                ActiveCallId = null;
                CallStatus = "Call failed: " + (e.Reason ?? "Unknown error");

                // After a short delay, show registration status instead of error
                _ = Task.Delay(3000).ContinueWith(_ =>
                {
                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        UpdateCallStatus();
                    });
                });
            });
        }

        private void OnRegistrationStateChanged(object? sender, SipRegistrationStateChangedEventArgs e)
        {
            // Update status on main thread
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                UpdateCallStatus();
            });
        }

        /// <summary>
        /// Called when the property value changes to pre-warm the account registration
        /// </summary>
        partial void OnPhoneNumberChanged(string value)
        {
            // Guard against recursive property changes from sanitization
            if (_isFilteringPhoneNumber)
                return;

            // Sanitize phone number - only allow digits, +, *, #
            var sanitizedValue = new string(value.Where(c => char.IsDigit(c) || c == '+' || c == '*' || c == '#').ToArray());

            // If sanitized value is different, update without triggering recursion
            if (sanitizedValue != value)
            {
                _isFilteringPhoneNumber = true;
                PhoneNumber = sanitizedValue;
                _isFilteringPhoneNumber = false;
            }

            // Only warm up if there's actually a number being typed
            if (!string.IsNullOrEmpty(PhoneNumber) && SelectedAccount != null)
            {
                _sipService.WarmUpAccount(SelectedAccount);
            }
        }

        /// <summary>
        /// Called when the selected account changes to update call status and pre-warm registration
        /// </summary>
        partial void OnSelectedAccountChanged(SipAccount? value)
        {
            UpdateCallStatus();

            // Pre-warm the newly selected account only if there's a phone number being typed
            if (value != null && !string.IsNullOrEmpty(PhoneNumber))
            {
                _sipService.WarmUpAccount(value);
            }
        }

        private void UpdateCallStatus()
        {
            var dialCallLabel = _localizer?.GetString("Dial_Call") ?? "Dial";
            var connectingLabel = _localizer?.GetString("Dial_Connecting") ?? "Connecting…";

            // With no account, CallStatus is always overwritten. With an active call, it is left
            // alone so the call text stays.
            if (SelectedAccount == null)
            {
                CallStatus = "No account selected";
                CanMakeCall = false;
                CanAttemptCall = false;
                IsConnecting = false;
                DialButtonText = dialCallLabel;
            }
            else if (HasActiveCall)
            {
                CanMakeCall = false;
                CanAttemptCall = false;
                IsConnecting = false;
                DialButtonText = dialCallLabel;
            }
            else
            {
                var visualState = SelectedAccount.RegistrationVisualState;

                switch (visualState)
                {
                    case SipRegistrationVisualState.Ok:
                        var readyFormat = _localizer?.GetString("Dial_Status_ReadyFormat") ?? "Ready ({0})";
                        CallStatus = string.Format(readyFormat, SelectedAccount.AccountName);
                        CanMakeCall = true;
                        CanAttemptCall = true;
                        IsConnecting = false;
                        DialButtonText = dialCallLabel;
                        break;

                    case SipRegistrationVisualState.Connecting:
                        var connectingFormat = _localizer?.GetString("Dial_Status_ConnectingFormat") ?? "Connecting ({0})…";
                        CallStatus = string.Format(connectingFormat, SelectedAccount.AccountName);
                        CanMakeCall = false;
                        // CanAttemptCall stays true in the Connecting and default cases although
                        // CanMakeCall is false. A tap can still go ahead because MakeCall waits
                        // for registration itself.
                        CanAttemptCall = true;
                        IsConnecting = true;
                        DialButtonText = connectingLabel;
                        break;

                    case SipRegistrationVisualState.Problem:
                        // After registration has tried and failed, show Ready so the user can
                        // tap to retry — entering a number and dialing forces a re-registration.
                        var failedFormat = _localizer?.GetString("Dial_Status_ReadyFormat") ?? "Ready ({0})";
                        CallStatus = string.Format(failedFormat, SelectedAccount.AccountName);
                        CanMakeCall = true;
                        CanAttemptCall = true;
                        IsConnecting = false;
                        DialButtonText = dialCallLabel;
                        break;

                    default:
                        var notRegisteredFormat = _localizer?.GetString("Dial_Status_NotRegisteredFormat") ?? "{0}: Not registered";
                        CallStatus = string.Format(notRegisteredFormat, SelectedAccount.AccountName);
                        CanMakeCall = false;
                        CanAttemptCall = true;
                        IsConnecting = false;
                        DialButtonText = dialCallLabel;
                        break;
                }
            }
        }

        public override async Task OnAppearingAsync()
        {
            await base.OnAppearingAsync();

            // Re-subscribe in case events were removed during cleanup
            SubscribeEvents();

            // Safety net: clear stale active-call state in case a call event was missed
            // (e.g. the call ended while the page was inactive or during a resubscription window)
            if (HasActiveCall && !_sipService.ActiveCalls.Any())
            {
                HasActiveCall = false;
                ActiveCallId = null;
            }

            // Reload accounts and update status in case registration state changed
            await LoadAccountsAsync();
        }

        private void SubscribeEvents()
        {
            if (_eventsSubscribed) return;

            _sipService.CallStarted += OnCallStarted;
            _sipService.CallEnded += OnCallEnded;
            _sipService.CallFailed += OnCallFailed;
            _sipService.RegistrationStateChangedEvent += OnRegistrationStateChanged;
            _sipAccountService.AccountUpdated += OnAccountUpdated;
            _eventsSubscribed = true;
        }

        private void UnsubscribeEvents()
        {
            if (!_eventsSubscribed) return;

            _sipService.CallStarted -= OnCallStarted;
            _sipService.CallEnded -= OnCallEnded;
            _sipService.CallFailed -= OnCallFailed;
            _sipService.RegistrationStateChangedEvent -= OnRegistrationStateChanged;
            _sipAccountService.AccountUpdated -= OnAccountUpdated;
            _eventsSubscribed = false;
        }

        /// <summary>
        /// Called when the page disappears (user navigates away from Dial tab).
        /// </summary>
        public void OnDisappearing()
        {
            // Don't schedule unregister if there's an active call - keep connection alive
            if (HasActiveCall)
            {
                return;
            }

            // Schedule account unregistration after the grace period
            if (SelectedAccount != null)
            {
                _sipService.ScheduleUnregisterAfterGracePeriod(SelectedAccount.Id);
            }
        }

        private void OnAccountUpdated(object? sender, Services.Interfaces.SipAccountEventArgs e)
        {
            // Handle navigation from settings page - if account was set as default, select it on main thread
            if (e.Account.IsDefault)
            {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Find the account that was just set as default
                    var account = Accounts.FirstOrDefault(a => a.Id == e.Account.Id);
                    if (account != null)
                    {
                        SelectedAccount = account;
                        _logger?.LogInformation("Selected new default account: {AccountName}", account.AccountName);
                    }
                    else
                    {
                        // Account not in list yet, reload accounts
                        _ = LoadAccountsAsync();
                    }
                });
            }
        }

        public override void Cleanup()
        {
            UnsubscribeEvents();
            base.Cleanup();
        }
    }
}
