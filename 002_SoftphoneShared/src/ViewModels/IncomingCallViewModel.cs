using Softphone.Shared.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Softphone.Shared.ViewModels;

public partial class IncomingCallViewModel : BaseViewModel
{
    private readonly CallLifecycleService _callLifecycleService;
    private readonly ILogger<IncomingCallViewModel>? _logger;

    [ObservableProperty]
    private CallViewModel? _callViewModel;

    [ObservableProperty]
    private bool _isAnswering;

    [ObservableProperty]
    private bool _isRejecting;

    public IncomingCallViewModel(
        CallLifecycleService callLifecycleService,
        ILogger<IncomingCallViewModel>? logger = null)
    {
        _callLifecycleService = callLifecycleService;
        _logger = logger;
        Title = "Incoming Call";
        _logger?.LogDebug("[IncomingCallVM] ViewModel created");
    }

    [RelayCommand]
    private async Task Answer()
    {
        try
        {
            // A missing call is logged as a warning and the command ends without calling the
            // service or showing the busy state.
            if (CallViewModel == null)
            {
                _logger?.LogWarning("[IncomingCallVM] Answer called but CallViewModel is null");
                return;
            }

            IsAnswering = true;
            _logger?.LogInformation("[IncomingCallVM] Answering call {CallId}", CallViewModel.CallId);

            // IsAnswering stays true for the whole await, so the busy state covers the service
            // call and clears in finally.
            await _callLifecycleService.AnswerCallAsync(CallViewModel.CallId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[IncomingCallVM] Error in Answer command");
        }
        finally
        {
            // Runs on every exit, including the null-call early return, so the flag is reset even
            // when it was never set; a thrown service call is logged above rather than rethrown,
            // so the flag always comes back to false.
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
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[IncomingCallVM] Error in Reject command");
        }
        finally
        {
            // As in Answer, this clears the flag on every exit, and a failed reject is logged but
            // never rethrown.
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
        // Clearing the call to null is not logged.
        if (value != null)
        {
            _logger?.LogDebug("[IncomingCallVM] CallViewModel set - CallId: {CallId}, From: {From}",
                value.CallId, value.Number);
        }
    }
}
