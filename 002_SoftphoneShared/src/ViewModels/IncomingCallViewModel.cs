/*
 * Backs the incoming-call screen for one ringing call: it shows the caller's name and number from
 * the wrapped CallViewModel, starts a CRM lookup of the caller when built with a call, and turns
 * the answer and reject commands into calls on CallLifecycleService. Busy flags are held for the
 * length of each async operation so the view can show progress. The two events tell the host when
 * to close the incoming screens. Cleanup only logs, then hands off to the base class.
 */
using Softphone.Shared.Models.Crm;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Softphone.Shared.ViewModels;

public partial class IncomingCallViewModel : BaseViewModel
{
    private readonly CallLifecycleService _callLifecycleService;
    private readonly ILogger<IncomingCallViewModel>? _logger;
    /// <summary>
    /// These two services are set only by the second constructor; with the first they stay null, so
    /// the CRM lookup and the open-record command do nothing.
    /// </summary>
    private readonly ICrmService? _crmService;
    private readonly IBrowserService? _browserService;

    [ObservableProperty]
    private CallViewModel? _callViewModel;

    [ObservableProperty]
    private bool _isAnswering;

    [ObservableProperty]
    private bool _isRejecting;

    /// <summary>The caller as found in the connected CRM (screen-pop), once the lookup returns.</summary>
    [ObservableProperty]
    private CrmContact? _crmContact;

    [ObservableProperty]
    private bool _isLoadingContact;

    /// <summary>Raised when answering starts, so the incoming screens and the ringtone can close.</summary>
    public event EventHandler? CallAnswerInitiated;

    /// <summary>Raised when the call has been declined.</summary>
    public event EventHandler? CallDeclined;

    /// <summary>
    /// Both values fall back to empty strings while no call is set; OnCallViewModelChanged raises
    /// their change notifications because they are computed.
    /// </summary>
    public string CallerName => CallViewModel?.DisplayName ?? string.Empty;
    public string CallerNumber => CallViewModel?.Number ?? string.Empty;

    public IncomingCallViewModel(
        CallLifecycleService callLifecycleService,
        ILogger<IncomingCallViewModel>? logger = null)
    {
        _callLifecycleService = callLifecycleService;
        _logger = logger;
        Title = "Incoming Call";
        _logger?.LogDebug("[IncomingCallVM] ViewModel created");
    }

    /// <summary>
    /// For one given call, with the CRM lookup of its caller.
    /// </summary>
    public IncomingCallViewModel(
        CallViewModel callViewModel,
        CallLifecycleService callLifecycleService,
        ICrmService? crmService = null,
        IBrowserService? browserService = null,
        ILogger<IncomingCallViewModel>? logger = null)
        : this(callLifecycleService, logger)
    {
        _crmService = crmService;
        _browserService = browserService;
        CallViewModel = callViewModel;
        // The task is discarded, so the constructor returns before the lookup ends; the search
        // runs inside a try, so its failures are logged there rather than lost.
        _ = LoadCrmContactAsync();
    }

    private async Task LoadCrmContactAsync()
    {
        var call = CallViewModel;
        // The lookup is skipped when there is no CRM service, no call, a blank number, or no
        // account id for the call; the account id found is passed to the search.
        if (_crmService == null || call == null || string.IsNullOrWhiteSpace(call.Number)
            || _callLifecycleService.GetCallAccountId(call.CallId) is not { } extensionId)
            return;
        try
        {
            IsLoadingContact = true;
            var contacts = await _crmService.SearchContactsByPhoneAsync(extensionId, call.Number);
            // Only the first match is kept; an empty result sets CrmContact to null.
            CrmContact = contacts.FirstOrDefault();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[IncomingCallVM] CRM lookup failed for {Number}", call.Number);
        }
        finally
        {
            // The loading flag is cleared after success and failure alike; an early return from
            // the guard never sets it.
            IsLoadingContact = false;
        }
    }

    /// <summary>Opens the caller's CRM record in the browser.</summary>
    [RelayCommand]
    private async Task OpenCrmContact()
    {
        var url = CrmContact?.CrmUrl;
        // Does nothing when there is no contact URL or no browser service.
        if (string.IsNullOrWhiteSpace(url) || _browserService == null) return;
        await _browserService.OpenAsync(url, Softphone.Shared.Services.Interfaces.BrowserLaunchMode.SystemPreferred);
    }

    [RelayCommand]
    private async Task Answer()
    {
        try
        {
            if (CallViewModel == null)
            {
                _logger?.LogWarning("[IncomingCallVM] Answer called but CallViewModel is null");
                return;
            }

            IsAnswering = true;
            // The event fires before the answer is awaited, so the ringtone and incoming screens
            // close even if AnswerCallAsync then throws; that error is only logged.
            CallAnswerInitiated?.Invoke(this, EventArgs.Empty);
            _logger?.LogInformation("[IncomingCallVM] Answering call {CallId}", CallViewModel.CallId);

            await _callLifecycleService.AnswerCallAsync(CallViewModel.CallId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[IncomingCallVM] Error in Answer command");
        }
        finally
        {
            // This also runs after the null-call return, where IsAnswering was never set.
            IsAnswering = false;
        }
    }

    [RelayCommand]
    private async Task Reject()
    {
        try
        {
            if (CallViewModel == null)
            {
                _logger?.LogWarning("[IncomingCallVM] Reject called but CallViewModel is null");
                return;
            }

            IsRejecting = true;
            _logger?.LogInformation("[IncomingCallVM] Rejecting call {CallId}", CallViewModel.CallId);

            await _callLifecycleService.RejectCallAsync(CallViewModel.CallId);
            // Raised only after RejectCallAsync completes without throwing; if it fails, the error
            // is logged and no decline is signalled.
            CallDeclined?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[IncomingCallVM] Error in Reject command");
        }
        finally
        {
            IsRejecting = false;
        }
    }

    public override void Cleanup()
    {
        _logger?.LogDebug("[IncomingCallVM] Cleanup called");
        base.Cleanup();
    }

    partial void OnCallViewModelChanged(CallViewModel? value)
    {
        OnPropertyChanged(nameof(CallerName));
        OnPropertyChanged(nameof(CallerNumber));
        if (value != null)
        {
            _logger?.LogDebug("[IncomingCallVM] CallViewModel set - CallId: {CallId}, From: {From}",
                value.CallId, value.Number);
        }
    }
}
