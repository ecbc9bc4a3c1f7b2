/*
 * Turns button clicks on the call screen into view model command runs. Each handler reads either
 * the active-call or the incoming-call view model field, checks that the command can run, and then
 * awaits it. If the field is null or the command refuses, the click does nothing.
 */
using System;
using Softphone.Desktop.ViewModels;
using Microsoft.Maui.Controls;

namespace Softphone.Desktop.Views;

public partial class DesktopShellPage : ContentPage
{
    private async void OnCompleteTransferClicked(object? sender, EventArgs e)
    {
        // Reading the field once into a local means the instance whose CanExecute is checked is
        // the same one that executes, even if the field is reassigned during the await.
        var activeCallVm = _activeCallViewModel;
        // The null-conditional plus "?? false" turns a missing view model into "cannot execute",
        // so no exception is thrown.
        if (activeCallVm?.CompleteTransferCommand.CanExecute(null) ?? false)
        {
            await activeCallVm.CompleteTransferCommand.ExecuteAsync(null);
        }
    }

    private async void OnCancelTransferClicked(object? sender, EventArgs e)
    {
        var activeCallVm = _activeCallViewModel;
        if (activeCallVm?.CancelTransferCommand.CanExecute(null) ?? false)
        {
            await activeCallVm.CancelTransferCommand.ExecuteAsync(null);
        }
    }

    private async void OnToggleMuteClicked(object? sender, EventArgs e)
    {
        var activeCallVm = _activeCallViewModel;
        if (activeCallVm?.ToggleMuteCommand.CanExecute(null) ?? false)
        {
            await activeCallVm.ToggleMuteCommand.ExecuteAsync(null);
        }
    }

    private async void OnToggleHoldClicked(object? sender, EventArgs e)
    {
        var activeCallVm = _activeCallViewModel;
        if (activeCallVm?.ToggleHoldCommand.CanExecute(null) ?? false)
        {
            await activeCallVm.ToggleHoldCommand.ExecuteAsync(null);
        }
    }

    /// <summary>
    /// Answer, Reject and the incoming CRM handler work on the incoming-call view model, while the
    /// rest use the active-call one.
    /// </summary>
    private async void OnAnswerClicked(object? sender, EventArgs e)
    {
        var incomingCallVm = _incomingCallViewModel;
        if (incomingCallVm?.AnswerCommand.CanExecute(null) ?? false)
        {
            await incomingCallVm.AnswerCommand.ExecuteAsync(null);
        }
    }

    private async void OnRejectClicked(object? sender, EventArgs e)
    {
        var incomingCallVm = _incomingCallViewModel;
        if (incomingCallVm?.RejectCommand.CanExecute(null) ?? false)
        {
            await incomingCallVm.RejectCommand.ExecuteAsync(null);
        }
    }

    private async void OnOpenCrmContactClickedIncoming(object? sender, EventArgs e)
    {
        var incomingCallVm = _incomingCallViewModel;
        if (incomingCallVm?.OpenCrmContactCommand.CanExecute(null) ?? false)
        {
            await incomingCallVm.OpenCrmContactCommand.ExecuteAsync(null);
        }
    }

    private async void OnHangupClicked(object? sender, EventArgs e)
    {
        var activeCallVm = _activeCallViewModel;
        if (activeCallVm?.HangupCommand.CanExecute(null) ?? false)
        {
            await activeCallVm.HangupCommand.ExecuteAsync(null);
        }
    }

    /// <summary>
    /// This handler matches OnOpenCrmContactClickedIncoming except for its source: it opens the
    /// contact through the active call's view model.
    /// </summary>
    private async void OnOpenCrmContactClickedActive(object? sender, EventArgs e)
    {
        var activeCallVm = _activeCallViewModel;
        if (activeCallVm?.OpenCrmContactCommand.CanExecute(null) ?? false)
        {
            await activeCallVm.OpenCrmContactCommand.ExecuteAsync(null);
        }
    }
}
