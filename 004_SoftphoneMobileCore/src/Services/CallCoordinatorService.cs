using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Softphone.Mobile.Core.Services.Platform;
using Softphone.Mobile.Core.Views;
using Softphone.Shared.Helpers;
using Softphone.Shared.Models;
using Softphone.Shared.Services;
using Softphone.Shared.ViewModels;

namespace Softphone.Mobile.Core.Services
{
    /// <summary>
    /// Shows, replaces and dismisses the call modals raised by CallLifecycleService, and places
    /// calls started from the system call UI. Every modal push and pop is serialized through one
    /// semaphore, and each call's push time is recorded so its dismissal can wait out the minimum
    /// display time.
    /// </summary>
    public class CallCoordinatorService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly CallLifecycleService _callLifecycleService;
        private readonly SipService _sipService;
        private readonly ILogger<CallCoordinatorService>? _logger;
        private bool _isInitialized;

        // Guards concurrent modal navigation pushes/dismisses so that modals are not stacked.
        private readonly SemaphoreSlim _modalNavigationSemaphore = new(1, 1);

        // Short timeout for modal operations - if page transitions fail silently,
        // we must not block the call state event chain.
        private const int ModalOperationTimeoutMs = 5000;

        /// <summary>
        /// Declared but not read by any code in this class. The settle wait after a dismiss uses
        /// CallKitExternalWaitDelayMs instead.
        /// </summary>
        private const int ModalDismissVerificationDelayMs = 150;

        // Delay to let CallKit finish any pending operations before acting on a call.
        private const int CallKitExternalWaitDelayMs = 500;

        // Minimum time to keep a call modal visible before dismissing.
        // Prevents rapid flickering when SIP responses arrive quickly for outbound calls.
        private const int MinModalDisplayMs = 1500;
        /// <summary>
        /// Keyed by CallId, holding the UTC time the modal was pushed. An entry is added only after
        /// a successful push and removed on the first dismiss for that call. A dismiss with no
        /// entry therefore proceeds without waiting.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _modalShowTimes = new();

        // Waits for a real navigation surface (Windows with a Page) before showing a modal,
        // so modal pushes don't fail during early startup navigation.
        private const int NavigationReadyTimeoutMs = 3000;
        /// <summary>
        /// With a 3000 ms timeout this gives at most 30 polls before giving up.
        /// </summary>
        private const int NavigationReadyPollMs = 100;
        
        public CallCoordinatorService(IServiceProvider serviceProvider, CallLifecycleService callLifecycleService, SipService sipService, ILogger<CallCoordinatorService>? logger = null)
        {
            _serviceProvider = serviceProvider;
            _callLifecycleService = callLifecycleService;
            _sipService = sipService;
            _logger = logger;
        }
        
        /// <summary>
        /// Idempotent: a second call returns before subscribing again, so the handlers are never
        /// attached twice.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                _logger?.LogDebug("[CallCoordinator] Already initialized");
                return;
            }
            
            _callLifecycleService.ShowIncomingCallUI += OnShowIncomingCallModal;
            _callLifecycleService.ShowActiveCallUI += OnShowActiveCallModal;
            _callLifecycleService.DismissCallUI += OnDismissCallModal;
            
            // Always subscribe to CallKitService.OutgoingCallRequested
            // This handles cases where outgoing calls are initiated externally through the system call UI
            var callKitService = _serviceProvider.GetService<ICallKitService>();
            if (callKitService != null)
            {
                // Subscribe before draining the pending request. An event raised between the two
                // steps is then delivered to the handler instead of being lost.
                callKitService.OutgoingCallRequested += OnCallKitOutgoingCallRequested;
                
                // Check for pending outgoing call (timing race: the event may have fired before this subscription)
                var pendingArgs = callKitService.GetAndClearPendingOutgoingCall();
                if (pendingArgs != null)
                {
                    _logger?.LogInformation("[CallCoordinator] Found pending CallKit outgoing call: {PhoneNumber}, UUID: {UUID}",
                        pendingArgs.PhoneNumber, pendingArgs.CallKitUuid);
                    // Replays the request that arrived before the subscription. GetAndClear
                    // ensures it is handled once, not again by a later Initialize.
                    OnCallKitOutgoingCallRequested(callKitService, pendingArgs);
                }
            }
            
            // Set before the restore runs, so a call coming back in from a restored modal cannot
            // register the handlers again.
            _isInitialized = true;
            _logger?.LogInformation("[CallCoordinator] Initialized");
            
            // If calls were restored to CallLifecycleService (e.g. the app was reopened during a call),
            // show the matching call modal
            RestoreActiveCallModalIfAny();
        }
        
        /// <summary>
        /// Checks if there are any active calls on startup and restores the call modal
        /// This handles the case where the app was killed while on a call and is being reopened
        /// </summary>
        private void RestoreActiveCallModalIfAny()
        {
            try
            {
                // A null or empty snapshot list means nothing to restore, and the method returns
                // without touching navigation.
                var activeCallSnapshots = _callLifecycleService.GetActiveCallSnapshots();
                if (activeCallSnapshots == null || activeCallSnapshots.Count == 0)
                {
                    return;
                }
                
                // Find the first held call (most priority), otherwise the first connected call
                var heldCall = activeCallSnapshots.FirstOrDefault(vm => vm.CallState == DataModels.ApiModels.SoftPhone.CallState.OnHold || vm.CallState == DataModels.ApiModels.SoftPhone.CallState.HoldingRemotely);
                var connectedCall = activeCallSnapshots.FirstOrDefault(vm => vm.CallState == DataModels.ApiModels.SoftPhone.CallState.Connected);
                // A held call wins over a connected one. Calls in any other state, such as
                // ringing, are never picked, so only held or connected calls bring back a modal.
                var call = heldCall ?? connectedCall;

                if (call == null)
                {
                    return;
                }

                if (heldCall != null)
                {
                    _logger?.LogInformation("[CallCoordinator] Restoring active call modal on startup for CallId: {CallId}, State: {State}", call.CallId, call.CallState);
                    // A held call always gets the active call page, whatever its direction.
                    OnShowActiveCallModal(this, call);
                }
                else if (call.IsIncoming)
                {
                    /* WHAT: A restored incoming call here is already connected, so it gets the active call page. */
                    /* WHY: OS comms UI normally handles ringing calls, but app restore still needs UI continuity. */
                    _logger?.LogInformation("[CallCoordinator] Restoring active call modal on startup for incoming CallId: {CallId}", call.CallId);
                    OnShowActiveCallModal(this, call);
                }
                else
                {
                    _logger?.LogInformation("[CallCoordinator] Restoring outbound ringing modal on startup for CallId: {CallId}", call.CallId);
                    // The call here is connected and not incoming, so it gets the active call
                    // page.
                    OnShowActiveCallModal(this, call);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so startup Initialize never throws because
                // of the restore.
                _logger?.LogError(ex, "[CallCoordinator] Failed to restore active call modal on startup");
            }
        }

        private void OnCallKitOutgoingCallRequested(object? sender, CallKitOutgoingCallEventArgs eventArgs)
        {
            var phoneNumber = eventArgs.PhoneNumber;
            var callKitUuid = eventArgs.CallKitUuid;
            
            _logger?.LogInformation("[CallCoordinator] External CallKit outgoing call requested for {PhoneNumber}, UUID: {UUID}", phoneNumber, callKitUuid);
            
            // Runs off the caller's thread because the handler may wait several seconds for
            // registration. SafeFireAndForget observes exceptions that escape the body.
            Task.Run(async () =>
            {
                try
                {
                    // Small delay to allow CallKit to finish any pending operations
                    await Task.Delay(CallKitExternalWaitDelayMs);

                    // Looked up here rather than taken from the sender. This covers both the event
                    // path and the replay path from Initialize. It may be null, and
                    // ReportCallFailedAndNotifyUserAsync tolerates that.
                    var callKitService = _serviceProvider.GetService<ICallKitService>();

                    // Wait for a registered account rather than using the default immediately,
                    // since the default SIP account may not be registered yet.
                    var registeredAccount = await WaitForRegisteredAccountAsync();
                    // On null the CallKit call is marked failed, so the system call UI does not
                    // stay waiting for a connection that never comes.
                    if (registeredAccount == null)
                    {
                        await ReportCallFailedAndNotifyUserAsync(callKitService, callKitUuid,
                            "No registered SIP account is available. Please check your account and network connection.");
                        return;
                    }

                    var callId = await _callLifecycleService.MakeCallAsync(phoneNumber, registeredAccount.Id, callKitUuid);

                    // A null or empty CallId is treated as a failed start, with the same report
                    // and alert as an exception.
                    if (string.IsNullOrEmpty(callId))
                    {
                        await ReportCallFailedAndNotifyUserAsync(callKitService, callKitUuid,
                            "Failed to initiate the call. Please try again.");
                        return;
                    }

                    _logger?.LogInformation("[CallCoordinator] External CallKit call initiated - CallId: {CallId}", callId);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "[CallCoordinator] Error initiating external CallKit call");
                    var callKitService = _serviceProvider.GetService<ICallKitService>();
                    // Every failure path ends here or in the branches above, so each external
                    // request either starts a call or is reported failed.
                    await ReportCallFailedAndNotifyUserAsync(callKitService, callKitUuid,
                        "An error occurred: " + ex.Message);
                }
            }).SafeFireAndForget(_logger, "CallCoordinator external CallKit call", true);
        }

        /// <summary>
        /// Waits for a truly registered SIP account, polling every 200ms up to 5 seconds.
        /// Returns null if no registered account becomes available within the timeout.
        /// </summary>
        private async Task<SipAccount?> WaitForRegisteredAccountAsync()
        {
            // The loop reuses ModalOperationTimeoutMs as its limit: 5000 ms at 200 ms steps, so at
            // most 25 polls.
            var waitedMs = 0;
            const int pollIntervalMs = 200;

            while (waitedMs < ModalOperationTimeoutMs)
            {
                var registeredAccounts = _sipService.RegisteredAccounts
                    .Where(a => a.RegistrationStatus == DataModels.Enums.SipRegistrationStatus.Registered)
                    .ToList();
                if (registeredAccounts.Any())
                {
                    // Prefer default, fall back to first registered
                    return registeredAccounts.FirstOrDefault(a => a.IsDefault) ?? registeredAccounts.First();
                }

                // Stop waiting if no accounts exist or none is still registering
                if (!_sipService.RegisteredAccounts.Any() ||
                    !_sipService.RegisteredAccounts.Any(a => a.RegistrationStatus == DataModels.Enums.SipRegistrationStatus.Registering))
                {
                    break;
                }

                // Logs once, on the first poll that has to wait, not on every iteration.
                if (waitedMs == 0)
                {
                    _logger?.LogInformation("[CallCoordinator] Waiting for SIP registration to complete...");
                }

                await Task.Delay(pollIntervalMs);
                waitedMs += pollIntervalMs;
            }

            return null;
        }

        /// <summary>
        /// Reports a call failure to CallKit and shows an alert dialog to the user.
        /// </summary>
        private async Task ReportCallFailedAndNotifyUserAsync(ICallKitService? callKitService, string callKitUuid, string errorMessage)
        {
            _logger?.LogWarning("[CallCoordinator] Reporting call failed: {ErrorMessage}", errorMessage);

            // CallKit is told only when a service and a UUID both exist. The user alert below is
            // still shown in every case.
            if (callKitService != null && !string.IsNullOrEmpty(callKitUuid))
            {
                try
                {
                    // Its own try/catch keeps a CallKit failure from skipping the alert.
                    await callKitService.ReportCallFailedAsync(callKitUuid);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "[CallCoordinator] Failed to report failed call to CallKit");
                }
            }

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // Falls back to Shell.Current when no window has a page. If both are null, no
                    // alert is shown.
                    var currentPage = Application.Current?.Windows.FirstOrDefault()?.Page
                                      ?? Shell.Current;
                    if (currentPage != null)
                    {
                        await currentPage.DisplayAlertAsync("Call Failed", errorMessage, "OK");
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "[CallCoordinator] Failed to display call failure alert");
                }
            });
        }

        /// <summary>
        /// async void is required by the event signature. Exceptions inside the main-thread lambda
        /// are caught there and end in the tcs.
        /// </summary>
        private async void OnShowIncomingCallModal(object? sender, CallViewModel callViewModel)
        {
            /* WHAT: Prevent duplicate modal pushes when multiple incoming-call states arrive close together. */
            if (!await _modalNavigationSemaphore.WaitAsync(ModalOperationTimeoutMs))
            {
                _logger?.LogWarning("[CallCoordinator] Timeout acquiring modal semaphore for incoming call");
                // On timeout the incoming page is not shown for this call, and no show time is
                // recorded.
                return;
            }
            try
            {
                // Not awaited, so the push is not held up by the contact lookup. The resolver
                // catches its own errors.
                _ = ResolveIncomingCallerNameAsync(callViewModel);

                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var navigation = await WaitForNavigationAsync();
                        if (navigation == null)
                        {
                            _logger?.LogWarning("[CallCoordinator] No navigation surface ready to present IncomingCallPage for {CallId}", callViewModel.CallId);
                            tcs.TrySetResult(false);
                            return;
                        }
                        var page = _serviceProvider.GetRequiredService<IncomingCallPage>();
                        page.ApplyQueryAttributes(new Dictionary<string, object> { { "CallViewModel", callViewModel } });
                        // Pushed without animation.
                        await navigation.PushModalAsync(page, false);
                        // Recorded only after the push succeeds, so the minimum-display delay
                        // applies only to modals that were actually shown.
                        _modalShowTimes[callViewModel.CallId] = DateTime.UtcNow;
                        tcs.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "[CallCoordinator] Failed to present IncomingCallPage");
                        tcs.TrySetResult(false);
                    }
                });
                // Holds the semaphore until the push finishes, capped at 5 s. After the cap the
                // semaphore is released even if the main-thread work is still running.
                await Task.WhenAny(tcs.Task, Task.Delay(ModalOperationTimeoutMs));
            }
            finally
            {
                _modalNavigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Resolves the incoming caller number to a contact name using the contact name resolver.
        /// </summary>
        private async Task ResolveIncomingCallerNameAsync(CallViewModel callViewModel)
        {
            try
            {
                var contactResolver = _serviceProvider.GetService<Shared.Services.Interfaces.IContactNameResolver>();
                if (contactResolver == null || string.IsNullOrEmpty(callViewModel.Number))
                {
                    return;
                }

                // Resolve the phone system so cross-tenant numeric extensions can't
                // leak across accounts.
                Guid? phoneSystemId = null;
                // Without an account id, phoneSystemId stays null and the lookup is not narrowed
                // to one phone system.
                var accountId = _callLifecycleService.GetCallAccountId(callViewModel.CallId);
                if (accountId.HasValue)
                {
                    try
                    {
                        var tokenManager = _serviceProvider.GetService<Shared.Services.Interfaces.ITokenManager>();
                        var tokenContext = tokenManager != null
                            ? await tokenManager.GetExtensionContextAsync(accountId.Value)
                            : null;
                        phoneSystemId = tokenContext?.PhoneSystemId;
                    }
                    catch (Exception ex)
                    {
                        // Only logged at debug level. The name lookup below still runs with a null
                        // phoneSystemId.
                        _logger?.LogDebug(ex, "[CallCoordinator] Could not resolve phone system for account {AccountId} — using cross-system lookup", accountId);
                    }
                }

                var iName = await contactResolver.ResolveNameAsync(callViewModel.Number, phoneSystemId);
                if (!string.IsNullOrEmpty(iName))
                {
                    // SetDisplayName is marshalled to the main thread. An empty or null result
                    // leaves the shown number unchanged.
                    MainThread.BeginInvokeOnMainThread(() => callViewModel.SetDisplayName(iName));
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "[CallCoordinator] Incoming caller-name resolution failed (non-critical)");
            }
        }

        /// <summary>
        /// Replaces an IncomingCallPage on top with the active page. If an ActiveCallPage is
        /// already on top, nothing is pushed, so repeated events don't stack pages.
        /// </summary>
        private async void OnShowActiveCallModal(object? sender, CallViewModel callViewModel)
        {
            if (!await _modalNavigationSemaphore.WaitAsync(ModalOperationTimeoutMs))
            {
                _logger?.LogWarning("[CallCoordinator] Timeout acquiring modal semaphore for active call");
                return;
            }
            try
            {
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var navigation = await WaitForNavigationAsync();
                        if (navigation == null)
                        {
                            _logger?.LogWarning("[CallCoordinator] No navigation surface ready to present ActiveCallPage for {CallId}", callViewModel.CallId);
                            tcs.TrySetResult(false);
                            return;
                        }
                        var modalStack = navigation.ModalStack;
                        if (modalStack != null && modalStack.Count > 0)
                        {
                            // Only the topmost modal is inspected. A call page lower in the stack
                            // is neither popped nor detected.
                            var top = modalStack[^1];
                            if (top is IncomingCallPage)
                            {
                                await navigation.PopModalAsync(false);
                            }
                            else if (top is ActiveCallPage)
                            {
                                tcs.TrySetResult(true);
                                return;
                            }
                        }
                        var page = _serviceProvider.GetRequiredService<ActiveCallPage>();
                        page.ApplyQueryAttributes(new Dictionary<string, object> { { "CallViewModel", callViewModel } });
                        await navigation.PushModalAsync(page, false);
                        _modalShowTimes[callViewModel.CallId] = DateTime.UtcNow;
                        tcs.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "[CallCoordinator] Failed to present ActiveCallPage");
                        tcs.TrySetResult(false);
                    }
                });
                await Task.WhenAny(tcs.Task, Task.Delay(ModalOperationTimeoutMs));
            }
            finally
            {
                _modalNavigationSemaphore.Release();
            }
        }

        /// <summary>
        /// The minimum display wait happens before the semaphore is taken, so other modal
        /// operations are not blocked during the delay.
        /// </summary>
        private async void OnDismissCallModal(object? sender, string callId)
        {
            /* WHAT: Enforce a minimum display time for call modals before dismissing. */
            /* WHY: Rapid SIP events for outbound calls can fire in quick succession, */
            /*       making the modal flash on screen for only a split second. */
            if (_modalShowTimes.TryRemove(callId, out var shownAt))
            {
                var elapsed = DateTime.UtcNow - shownAt;
                var elapsedMs = elapsed.TotalMilliseconds;
                if (elapsedMs < MinModalDisplayMs)
                {
                    // Example: shown 400 ms ago gives 1500 - 400 = 1100 ms of delay.
                    var remaining = (int)(MinModalDisplayMs - elapsedMs);
                    _logger?.LogInformation("[CallCoordinator] Delaying dismiss by {Remaining}ms for {CallId} (minimum display time)", remaining, callId);
                    await Task.Delay(remaining);
                }
            }

            if (!await _modalNavigationSemaphore.WaitAsync(ModalOperationTimeoutMs))
            {
                _logger?.LogWarning("[CallCoordinator] Timeout acquiring modal semaphore for dismiss");
                return;
            }
            try
            {
            // Read off the main thread, before the pop. It is used only for the before/after log
            // line.
            var beforeCount = GetActiveNavigation()?.ModalStack?.Count ?? 0;

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    var navigation = GetActiveNavigation();
                    var modalStack = navigation?.ModalStack;
                    if (navigation != null && modalStack != null && modalStack.Count > 0)
                    {
                        var navPage = modalStack[^1];
                        // Only one picker layer is handled. An ActiveCallPage is popped only if it
                        // is directly under the picker.
                        if (navPage is TransferPickerPage)
                        {
                            // TransferPickerPage sits on top of ActiveCallPage in the modal stack.
                            // Pop only the picker first, then verify what's underneath before also popping ActiveCallPage.
                            await navigation.PopModalAsync(false);
                            var postPopStack = navigation.ModalStack;
                            if (postPopStack != null && postPopStack.Count > 0 && postPopStack[^1] is ActiveCallPage)
                            {
                                await navigation.PopModalAsync(false);
                            }
                        }
                        else if (navPage is IncomingCallPage || navPage is ActiveCallPage)
                        {
                            // Standard call modals: pop the top modal directly.
                            await navigation.PopModalAsync(false);
                        }
                        // Other pages are intentionally left to their own lifecycle dismissal.
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "[CallCoordinator] Exception during PopModalAsync dismiss");
                }
            });

            // Keeps the semaphore held for 500 ms after the pop, so the next push sees the settled
            // modal stack and does not race the dismissal.
            await Task.Delay(CallKitExternalWaitDelayMs);

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                var afterCount = GetActiveNavigation()?.ModalStack?.Count ?? 0;
                _logger?.LogInformation("[CallCoordinator] Modal stack after dismiss: {Before} -> {After}", beforeCount, afterCount);
            });
            }
            finally
            {
                _modalNavigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns the INavigation instance for the current active window, or null if not ready.
        /// </summary>
        private static INavigation? GetActiveNavigation()
        {
            // Both operands evaluate the same path, so the fallback returns the same value as the
            // first.
            return Application.Current?.Windows.FirstOrDefault()?.Page?.Navigation
                   ?? Application.Current?.Windows?.FirstOrDefault()?.Page?.Navigation;
        }

        /// <summary>
        /// Waits for a navigation surface that can present modals. Returns null if none is ready after
        /// a short bounded wait (avoids blocking forever on boot or pathological states).
        /// </summary>
        private async Task<INavigation?> WaitForNavigationAsync()
        {
            var navigation = GetActiveNavigation();
            var waitedMs = 0;
            // Returns at once without delay when navigation already exists.
            while (navigation == null && waitedMs < NavigationReadyTimeoutMs)
            {
                await Task.Delay(NavigationReadyPollMs);
                waitedMs += NavigationReadyPollMs;
                navigation = GetActiveNavigation();
            }

            if (navigation == null)
            {
                _logger?.LogWarning("[CallCoordinator] Navigation surface not ready after {TimeoutMs}ms", NavigationReadyTimeoutMs);
            }

            return navigation;
        }

    }
}
