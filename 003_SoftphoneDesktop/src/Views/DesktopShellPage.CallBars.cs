/*
 * Drives the call-related chrome of the desktop shell: the incoming-call popup, the active call
 * bar, the transfer picker overlay and the audio device pickers. View-model events are marshalled
 * to the main thread and applied to named controls there. ShowActiveCallBar tears down any
 * incoming state, adopts the given ActiveCallViewModel and wires tap handlers. The cleanup methods
 * unhook events and clear `_incomingCallViewModel` and `_activeCallViewModel`, so every deferred
 * UI callback re-checks those fields before use. The page owns the active view model from
 * ShowActiveCallBar on, and disposes it in CleanupActiveCallState.
 */
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Softphone.Desktop.Markup;
using Softphone.Desktop.ViewModels;
using Softphone.Shared.Models.Crm;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;

namespace Softphone.Desktop.Views;

/// <summary>
/// XAML partial — Incoming Call Notification + Call Bars + Transfer + Audio Device Selection.
/// This partial updates the incoming-call popup when the CRM contact resolves,
/// drives the active call bar and transfer picker, and dismisses both when the call ends.
/// </summary>
public partial class DesktopShellPage
{
    // ─── CRM Contact (overlay popup) ─────────────────────────────────────────

    private void OnIncomingCallPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A cleared field means the popup was already torn down, so late property notifications
        // from the detached view model are ignored.
        if (_incomingCallViewModel == null) return;

        // IsLoadingContact also triggers a refresh, so the labels are redrawn whenever loading
        // starts or finishes, not only when the contact changes.
        if (e.PropertyName is nameof(IncomingCallViewModel.CrmContact) or nameof(IncomingCallViewModel.IsLoadingContact))
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Checked again because the popup may be cleaned up between queuing this callback
                // and its running on the main thread.
                if (_incomingCallViewModel == null) return;
                UpdateOverlayCrmContact(_incomingCallViewModel);
            });
        }
    }

    /// <summary>
    /// Updates the in-app popup overlay's CRM contact labels.
    /// Hidden when no contact is resolved — caller number is already shown above.
    /// Link label shows only when CrmUrl is present (same pattern as ActiveCallCrmLabel).
    /// </summary>
    private void UpdateOverlayCrmContact(IncomingCallViewModel viewModel)
    {
        CrmContact? contact = viewModel.CrmContact;
        // A null contact gives a null CrmUrl, so hasUrl is false and the link hides together with
        // the name.
        bool hasUrl = !string.IsNullOrWhiteSpace(contact?.CrmUrl);

        OverlayCrmContactLabel.Text = contact?.DisplayName ?? string.Empty;
        OverlayCrmContactLabel.IsVisible = contact != null;
        OverlayCrmLinkLabel.IsVisible = hasUrl;
    }

    private async void OnOverlayCrmLinkTapped(object? sender, EventArgs e)
    {
        try
        {
            var contact = _incomingCallViewModel?.CrmContact;
            if (contact == null) return;
            // Passing null makes OpenCrmContactAsync fall back to the contact's own CrmUrl.
            await OpenCrmContactAsync(contact, null);
        }
        catch (Exception ex)
        {
            // This is an async void handler, so an uncaught exception here would escape to the UI
            // thread; logging keeps a failed browser launch from ending the app.
            _logger?.LogWarning(ex, "Failed to open CRM contact from incoming call popup");
        }
    }

    /// <summary>
    /// Opens the contact's record in the CRM in the system browser; the given URL, when there is
    /// one, is opened instead. Nothing opens when neither is set.
    /// </summary>
    private async Task OpenCrmContactAsync(CrmContact contact, string? url)
    {
        // An explicit url wins; null falls back to the contact's CrmUrl. A blank result opens
        // nothing.
        url ??= contact.CrmUrl;
        if (string.IsNullOrWhiteSpace(url)) return;
        // The browser service is optional; if it is not registered, the tap silently does nothing.
        var browser = _serviceProvider.GetService<IBrowserService>();
        if (browser != null)
            await browser.OpenAsync(url, Softphone.Shared.Services.Interfaces.BrowserLaunchMode.SystemPreferred);
    }

    // ─── Call bar (top of window) — Active Call bar ─────────────────────────

    public void ShowActiveCallBar(ActiveCallViewModel viewModel)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Mutual exclusivity — if an incoming bar or overlay is still up,
            // tear them down before showing the active bar.
            IncomingCallBar.IsVisible = false;
            // Clearing incoming state first unhooks its handlers, so a late answer or decline
            // event cannot hide UI that belongs to the new call.
            DismissIncomingOverlay();
            CleanupIncomingCallState();
            // Any previous active call view model is unhooked and disposed before the new one is
            // stored.
            CleanupActiveCallState();

            _activeCallViewModel = viewModel;
            _dialView.BindToCall(viewModel.CallId);

            ActiveCallerNameLabel.Text = viewModel.DisplayName;
            ActiveCallDurationLabel.Text = viewModel.Duration;
            UpdateActiveCallCrmContact(viewModel);

            viewModel.PropertyChanged += OnActiveCallPropertyChanged;

            // Each handler is removed before it is added, so showing the bar for several calls in
            // a row leaves exactly one subscription per tap gesture.
            MuteTap.Tapped -= OnMuteTapped;
            MuteTap.Tapped += OnMuteTapped;
            HoldTap.Tapped -= OnHoldTapped;
            HoldTap.Tapped += OnHoldTapped;
            TransferTap.Tapped -= OnTransferTapped;
            TransferTap.Tapped += OnTransferTapped;
            CompleteTransferTap.Tapped -= OnCompleteTransferTapped;
            CompleteTransferTap.Tapped += OnCompleteTransferTapped;
            CancelTransferTap.Tapped -= OnCancelTransferTapped;
            CancelTransferTap.Tapped += OnCancelTransferTapped;
            EndCallTap.Tapped -= OnEndCallTapped;
            EndCallTap.Tapped += OnEndCallTapped;
            ActiveCallCrmTap.Tapped -= OnActiveCallCrmTapped;
            ActiveCallCrmTap.Tapped += OnActiveCallCrmTapped;

            // The button visuals are pushed once here because the property-change handler only
            // reacts to later changes.
            UpdateMuteButtonVisual();
            UpdateHoldButtonVisual();
            UpdateAttendedTransferBanner();

            // CallEnded is subscribed last, after every control reflects the new call.
            viewModel.CallEnded += OnActiveCallEnded;

            ActiveCallBar.IsVisible = true;
        });
    }

    /// <summary>
    /// Full teardown of every call surface, including the transfer overlay. OnActiveCallEnded does
    /// less: it leaves any incoming-call state in place.
    /// </summary>
    public void DismissCallBars()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            IncomingCallBar.IsVisible = false;
            ActiveCallBar.IsVisible = false;
            DismissIncomingOverlay();
            HideTransferOverlay();
            CleanupIncomingCallState();
            CleanupActiveCallState();
        });
    }

    private void OnActiveCallPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The notification is raised on the view model's thread. Only the main-thread callback
        // touches controls, and it re-checks the field in case cleanup ran in between.
        if (_activeCallViewModel == null) return;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (_activeCallViewModel == null) return;
            switch (e.PropertyName)
            {
                case nameof(ActiveCallViewModel.Duration):
                    ActiveCallDurationLabel.Text = _activeCallViewModel.Duration;
                    break;
                case nameof(ActiveCallViewModel.DisplayName):
                    ActiveCallerNameLabel.Text = _activeCallViewModel.DisplayName;
                    break;
                case nameof(ActiveCallViewModel.IsMuted):
                    UpdateMuteButtonVisual();
                    break;
                case nameof(ActiveCallViewModel.IsOnHold):
                    UpdateHoldButtonVisual();
                    break;
                // Both properties feed the same banner, so a change to either redraws it.
                case nameof(ActiveCallViewModel.IsAttendedTransferActive):
                case nameof(ActiveCallViewModel.HeldPartyName):
                    UpdateAttendedTransferBanner();
                    break;
                case nameof(ActiveCallViewModel.CrmContact):
                case nameof(ActiveCallViewModel.IsLoadingContact):
                    UpdateActiveCallCrmContact(_activeCallViewModel);
                    break;
            }
        });
    }

    private void UpdateActiveCallCrmContact(ActiveCallViewModel viewModel)
    {
        var contact = viewModel.CrmContact;
        bool hasUrl = !string.IsNullOrWhiteSpace(contact?.CrmUrl);

        if (contact == null)
        {
            ActiveCallCrmLabel.IsVisible = false;
            return;
        }

        // With a URL the label doubles as a link, for example "Acme · Open in CRM" in
        // AccentPrimary; without one it shows just "Acme" in TextMuted.
        ActiveCallCrmLabel.Text = hasUrl
            ? $"{contact.DisplayName} · Open in CRM"
            : contact.DisplayName;

        ActiveCallCrmLabel.TextColor = hasUrl
            ? (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current!.Resources["AccentPrimary"]
            : (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current!.Resources["TextMuted"];

        ActiveCallCrmLabel.IsVisible = true;
    }

    private async void OnActiveCallCrmTapped(object? sender, EventArgs e)
    {
        try
        {
            var contact = _activeCallViewModel?.CrmContact;
            if (contact == null) return;
            await OpenCrmContactAsync(contact, null);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to open CRM contact from active call bar");
        }
    }

    private void UpdateMuteButtonVisual()
    {
        if (_activeCallViewModel == null) return;
        // The icon and label show the action the tap will perform: while muted the button reads
        // "Unmute" on an accent background.
        string iconKey = _activeCallViewModel.IsMuted ? "icon_unmute" : "icon_mute";
        CallBarMuteIcon.Source = DesktopIconResolver.ToImageSource(iconKey);
        if (_activeCallViewModel.IsMuted)
        {
            CallBarMuteBtn.BackgroundColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current!.Resources["AccentPrimary"];
            CallBarMuteLabel.Text = "Unmute";
            CallBarMuteLabel.TextColor = Microsoft.Maui.Graphics.Colors.White;
        }
        else
        {
            CallBarMuteBtn.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            CallBarMuteLabel.Text = "Mute";
            CallBarMuteLabel.TextColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current!.Resources["TextPrimary"];
        }
    }

    private async void OnAnswerTapped(object? sender, EventArgs e)
    {
        if (_incomingCallViewModel == null) return;
        // Answering runs through the view model's command. The popup is hidden by OnCallAnswered
        // when the view model raises CallAnswerInitiated.
        await _incomingCallViewModel.AnswerCommand.ExecuteAsync(null);
    }

    private async void OnDeclineTapped(object? sender, EventArgs e)
    {
        if (_incomingCallViewModel == null) return;
        await _incomingCallViewModel.RejectCommand.ExecuteAsync(null);
    }

    private void UpdateHoldButtonVisual()
    {
        if (_activeCallViewModel == null) return;
        // As with mute, the label names the next action, so an on-hold call shows "Resume".
        if (_activeCallViewModel.IsOnHold)
        {
            CallBarHoldBtn.BackgroundColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current!.Resources["AccentPrimary"];
            CallBarHoldLabel.Text = "Resume";
            CallBarHoldLabel.TextColor = Microsoft.Maui.Graphics.Colors.White;
        }
        else
        {
            CallBarHoldBtn.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            CallBarHoldLabel.Text = "Hold";
            CallBarHoldLabel.TextColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current!.Resources["TextPrimary"];
        }
    }

    private void UpdateAttendedTransferBanner()
    {
        // The null-safe comparison treats a missing view model as no transfer, which hides the
        // banner.
        bool active = _activeCallViewModel?.IsAttendedTransferActive == true;
        AttendedTransferBanner.IsVisible = active;
        if (!active) return;

        string? heldName = _activeCallViewModel!.HeldPartyName;
        // A blank held-party name falls back to a generic message instead of showing an empty
        // name.
        AttendedTransferLabel.Text = string.IsNullOrWhiteSpace(heldName)
            ? "Transfer in progress — the first caller is on hold."
            : $"{heldName} is on hold, waiting to be transferred.";
    }

    private async void OnMuteTapped(object? sender, EventArgs e)
    {
        if (_activeCallViewModel == null) return;
        await _activeCallViewModel.ToggleMuteCommand.ExecuteAsync(null);
    }

    private async void OnHoldTapped(object? sender, EventArgs e)
    {
        if (_activeCallViewModel == null) return;
        await _activeCallViewModel.ToggleHoldCommand.ExecuteAsync(null);
    }

    private async void OnCompleteTransferTapped(object? sender, EventArgs e)
    {
        if (_activeCallViewModel == null) return;
        await _activeCallViewModel.CompleteTransferCommand.ExecuteAsync(null);
    }

    private async void OnCancelTransferTapped(object? sender, EventArgs e)
    {
        if (_activeCallViewModel == null) return;
        await _activeCallViewModel.CancelTransferCommand.ExecuteAsync(null);
    }

    private async void OnEndCallTapped(object? sender, EventArgs e)
    {
        if (_activeCallViewModel == null) return;
        await _activeCallViewModel.EndCallCommand.ExecuteAsync(null);
    }

    private void OnCallAnswered(object? sender, EventArgs e)
    {
        // Marshal to the main thread: all the controls touched here are UI elements.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            IncomingCallBar.IsVisible = false;
            DismissIncomingOverlay();
            CleanupIncomingCallState();
        });
    }

    private void OnCallDeclined(object? sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            IncomingCallBar.IsVisible = false;
            DismissIncomingOverlay();
            CleanupIncomingCallState();
        });
    }

    private void OnTransferTapped(object? sender, EventArgs e)
    {
        if (_activeCallViewModel == null) return;
        // A transfer already in progress blocks opening the picker a second time.
        if (_activeCallViewModel.IsTransferring) return;

        // Resolve the VM lazily.
        _transferPicker ??= _serviceProvider.GetService<TransferPickerViewModel>();
        if (_transferPicker == null)
        {
            _logger?.LogWarning("Transfer picker unavailable — not registered in DI.");
            return;
        }

        // The overlay's own tap handlers are added only once, on first open; the flag stops repeat
        // opens from stacking subscriptions.
        if (!_transferTapsWired)
        {
            TransferCloseTap.Tapped += OnTransferCloseTapped;
            BlindTransferTap.Tapped += OnBlindTransferTapped;
            AttendedTransferTap.Tapped += OnAttendedTransferTapped;
            _transferTapsWired = true;
        }

        // Reset clears the previous search and selection before the card is rebound and shown.
        _transferPicker.Reset();
        TransferCard.BindingContext = _transferPicker;
        TransferOverlay.IsVisible = true;
        TransferSearchEntry.Focus();
        // Loading targets for the call's account is started without awaiting, so the overlay and
        // focused search box appear immediately while targets load.
        _ = _transferPicker.InitializeAsync(_activeCallViewModel!.CallAccountId);
    }

    private void OnTransferCloseTapped(object? sender, EventArgs e) => HideTransferOverlay();

    private void HideTransferOverlay()
    {
        TransferOverlay.IsVisible = false;
        // The picker may never have been resolved, since the overlay can be hidden by
        // DismissCallBars or call end before any transfer was opened.
        _transferPicker?.Reset();
    }

    private void OnTransferTargetTapped(object? sender, TappedEventArgs e)
    {
        // The tapped element carries its list item as BindingContext; taps on anything not bound
        // to a TransferTarget are ignored.
        if ((sender as BindableObject)?.BindingContext is TransferTarget target)
            _transferPicker?.SelectTarget(target);
    }

    private async void OnBlindTransferTapped(object? sender, EventArgs e)
    {
        // EffectiveTarget is the number to transfer to; a blank value means nothing is chosen or
        // typed yet, so the tap does nothing.
        string? target = _transferPicker?.EffectiveTarget;
        if (_activeCallViewModel == null || string.IsNullOrWhiteSpace(target)) return;

        // On failure the overlay stays open with its target intact, so the user can retry or pick
        // another destination.
        if (await _activeCallViewModel.BlindTransferAsync(target))
        {
            HideTransferOverlay();
        }
        else
        {
            await DisplayAlert("Transfer failed", $"The call could not be transferred to {target}.", "OK");
        }
    }

    private async void OnAttendedTransferTapped(object? sender, EventArgs e)
    {
        string? target = _transferPicker?.EffectiveTarget;
        if (_activeCallViewModel == null || string.IsNullOrWhiteSpace(target)) return;

        // An attended transfer first calls the target to announce it. Success only closes the
        // picker; the banner then follows IsAttendedTransferActive.
        if (await _activeCallViewModel.StartAttendedTransferAsync(target))
        {
            HideTransferOverlay();
        }
        else
        {
            await DisplayAlert("Transfer failed",
                $"Could not call {target} to announce the transfer. The original call is still connected.", "OK");
        }
    }

    private void OnActiveCallEnded(object? sender, EventArgs e)
    {
        // Only active-call surfaces are torn down here; an incoming call that arrived meanwhile
        // keeps its bar and popup.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ActiveCallBar.IsVisible = false;
            HideTransferOverlay();
            CleanupActiveCallState();
        });
    }

    private void CleanupIncomingCallState()
    {
        // The incoming view model is only unhooked and forgotten here; unlike the active one it is
        // not disposed by this page.
        if (_incomingCallViewModel != null)
        {
            _incomingCallViewModel.CallAnswerInitiated -= OnCallAnswered;
            _incomingCallViewModel.CallDeclined -= OnCallDeclined;
            _incomingCallViewModel.PropertyChanged -= OnIncomingCallPropertyChanged;
            _incomingCallViewModel = null;
        }
    }

    private void DismissIncomingOverlay()
    {
        // The pulse loop reads this flag between phases, so it stops after finishing the current
        // 400 ms phase, not instantly.
        _pulseAnimationRunning = false; // Signal pulse loop to stop
        IncomingCallOverlay.IsVisible = false;

        // Stop flashing/badge as soon as the user dismisses the popup.
        _windowAttentionService?.CancelAttention();
    }

    private async void StartRingPulseAnimation()
    {
        // Set before the loop so the first check passes; DismissIncomingOverlay clearing it is the
        // only stop signal shown here.
        _pulseAnimationRunning = true;
        try
        {
            // Loop the pulse for reinforcement while popup stays visible
            while (_pulseAnimationRunning)
            {
                // Pulse out
                await Task.WhenAll(
                    OverlayRingIcon.ScaleTo(1.15, 400, Easing.SinInOut),
                    OverlayRingIcon.FadeTo(0.7, 400, Easing.SinInOut)
                );

                if (!_pulseAnimationRunning) break;

                // Pulse in
                await Task.WhenAll(
                    OverlayRingIcon.ScaleTo(1.0, 400, Easing.SinInOut),
                    OverlayRingIcon.FadeTo(1.0, 400, Easing.SinInOut)
                );

                if (!_pulseAnimationRunning) break;

                await Task.Delay(200); // Brief pause before next pulse
            }
        }
        catch (Exception ex)
        {
            // As an async void method, any animation failure must be caught here; it is logged at
            // debug level and the pulse simply stops.
            _logger?.LogDebug(ex, "Ring pulse animation interrupted");
        }
    }

    private void CleanupActiveCallState()
    {
        if (_activeCallViewModel != null)
        {
            _activeCallViewModel.PropertyChanged -= OnActiveCallPropertyChanged;
            _activeCallViewModel.CallEnded -= OnActiveCallEnded;
            // Dispose runs only after the handlers are removed, so the disposed view model cannot
            // call back into this page.
            _activeCallViewModel.Dispose();
            _activeCallViewModel = null;
        }
    }

    // ─── Audio Device Selection ─────────────────────────────────────────────

    private void InitializeAudioDevicePickers()
    {
        // The service is cached in a field for LoadAudioDevices and the picker handlers, which all
        // return early when it is null.
        _audioService = _serviceProvider.GetService<IAudioService>();

        // Only show device pickers if the platform supports it
        if (_audioService == null || !_audioService.SupportsDeviceSelection)
        {
            // Without device selection the section keeps its visibility from the markup and no
            // handlers are wired.
            return;
        }

        AudioDeviceSection.IsVisible = true;
        LoadAudioDevices();

        // Wire up picker change events
        InputDevicePicker.SelectedIndexChanged += OnInputDeviceSelected;
        // These handlers fire when LoadAudioDevices sets SelectedIndex, so a reload can reapply
        // the chosen device to the audio service.
        OutputDevicePicker.SelectedIndexChanged += OnOutputDeviceSelected;

        // Listen for device changes (hot-plug)
        _audioService.AudioDevicesChanged += (_, _) =>
            MainThread.BeginInvokeOnMainThread(LoadAudioDevices);
    }

    private void LoadAudioDevices()
    {
        if (_audioService == null) return;

        // One flat list carries both directions; the Id prefix is the only thing that tells inputs
        // from outputs.
        var allDevices = _audioService.GetAvailableDevices();

        // Remember the chosen devices by id so a reload keeps the same devices selected
        int oldInputIndex = InputDevicePicker.SelectedIndex;
        // The old index is mapped to an id against the previous list before the lists are
        // replaced, because positions shift when devices are added or removed.
        string? selectedInputId = oldInputIndex >= 0 && oldInputIndex < _inputDevices.Count
            ? _inputDevices[oldInputIndex].Id
            : null;
        int oldOutputIndex = OutputDevicePicker.SelectedIndex;
        string? selectedOutputId = oldOutputIndex >= 0 && oldOutputIndex < _outputDevices.Count
            ? _outputDevices[oldOutputIndex].Id
            : null;

        // Split into input and output devices by id prefix
        _inputDevices = allDevices.Where(d => d.Id.StartsWith("in_")).ToList();
        _outputDevices = allDevices.Where(d => d.Id.StartsWith("out_")).ToList();

        // Populate pickers
        InputDevicePicker.ItemsSource = _inputDevices.Select(d => d.Name).ToList();
        OutputDevicePicker.ItemsSource = _outputDevices.Select(d => d.Name).ToList();

        // Reselect the previously chosen device by id; otherwise select the first device
        int inputIndex = _inputDevices.Select(d => d.Id).ToList().IndexOf(selectedInputId ?? string.Empty);
        // With an empty list the index is not set, so the picker is left with no selection.
        if (_inputDevices.Count > 0)
            InputDevicePicker.SelectedIndex = Math.Max(inputIndex, 0);

        int outputIndex = _outputDevices.Select(d => d.Id).ToList().IndexOf(selectedOutputId ?? string.Empty);
        if (_outputDevices.Count > 0)
            OutputDevicePicker.SelectedIndex = Math.Max(outputIndex, 0);
    }

    private async void OnInputDeviceSelected(object? sender, EventArgs e)
    {
        // SelectedIndex is -1 when nothing is selected, so that case is skipped before any list
        // access.
        if (_audioService == null || InputDevicePicker.SelectedIndex < 0) return;

        // The upper bound guards against the picker index getting ahead of `_inputDevices`, for
        // example while a reload swaps the lists.
        if (InputDevicePicker.SelectedIndex < _inputDevices.Count)
        {
            var selectedDevice = _inputDevices[InputDevicePicker.SelectedIndex];
            await _audioService.SetInputDeviceAsync(selectedDevice.Id);
        }
    }

    private async void OnOutputDeviceSelected(object? sender, EventArgs e)
    {
        if (_audioService == null || OutputDevicePicker.SelectedIndex < 0) return;

        // Same bounds rule as the input picker; the device is applied by its Id, not by its
        // display name.
        if (OutputDevicePicker.SelectedIndex < _outputDevices.Count)
        {
            var selectedDevice = _outputDevices[OutputDevicePicker.SelectedIndex];
            await _audioService.SetOutputDeviceAsync(selectedDevice.Id);
        }
    }
}
