using Microsoft.Extensions.Logging;
using Softphone.Shared.ViewModels;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using System.Collections.ObjectModel;

namespace Softphone.Desktop.Views;

public partial class DialPage : ContentView
{
    private readonly DialViewModel _viewModel;
    private readonly SipService _sipService;
    private readonly IAudioService? _audioService;
    private readonly IStorageService? _storageService;
    private readonly ILogger<DialPage>? _logger;
    private Timer? _muteCheckTimer;

    // Audio device binding properties
    public bool ShowDevicePickers => _audioService?.SupportsDeviceSelection ?? false;

    public AudioDevice? SelectedInputDevice
    {
        get => (AudioDevice?)GetValue(SelectedInputDeviceProperty);
        set => SetValue(SelectedInputDeviceProperty, value);
    }

    public AudioDevice? SelectedOutputDevice
    {
        get => (AudioDevice?)GetValue(SelectedOutputDeviceProperty);
        set => SetValue(SelectedOutputDeviceProperty, value);
    }

    public ObservableCollection<AudioDevice> AvailableInputDevices { get; } = new();
    public ObservableCollection<AudioDevice> AvailableOutputDevices { get; } = new();

    public DialPage(
        DialViewModel viewModel, 
        SipService sipService, 
        IAudioService? audioService = null,
        IStorageService? storageService = null,
        ILogger<DialPage>? logger = null)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _sipService = sipService;
        _audioService = audioService;
        _storageService = storageService;
        _logger = logger;

        // Always send DTMF digits as RFC 2833 telephone-events (RTP)
        _viewModel.SendDigitsAsDtmf = true;

        BindingContext = _viewModel;

        // Load available audio devices
        LoadAudioDevices();

        // Subscribe to device changes
        if (_audioService != null)
        {
            // AudioDevicesChanged may be raised off the UI thread, and the device collections are
            // bound to pickers, so the reload is marshalled onto the main thread.
            _audioService.AudioDevicesChanged += (_, _) => 
                MainThread.BeginInvokeOnMainThread(LoadAudioDevices);
        }

        // Handle typed digits — guard against paste/autocorrect while on a call
        PhoneNumberEntry.TextChanged += OnPhoneNumberTextChanged;
    }

    private string _previousPhoneText = string.Empty;

    private void OnPhoneNumberTextChanged(object? sender, TextChangedEventArgs e)
    {
        var newText = e.NewTextValue ?? string.Empty;
        var oldText = _previousPhoneText;
        // The cache is updated before any early exit, so the next change always compares against
        // what the entry last showed, including edits this handler ignores.
        _previousPhoneText = newText;

        // Dial-pad digits arrive via both AddDigitCommand and this handler;
        // only handle typed text (exactly one char appended via the keyboard)
        if (newText.Length == oldText.Length + 1 && newText.StartsWith(oldText))
        {
            var digit = newText[^1].ToString();
            if ("0123456789*#".Contains(digit))
            {
                FlashDialPadButton(digit);
                if (_viewModel.HasActiveCall)
                {
                    // Restore the previous value silently so autocorrect/paste
                    // can't corrupt the entry while on a call
                    _viewModel.PhoneNumber = oldText;
                    // Resetting the cached text before AddDigitCommand runs means the reverted
                    // PhoneNumber raises no further single-character append, so the restored value
                    // is not treated as a new keystroke.
                    _previousPhoneText = oldText;
                    _viewModel.AddDigitCommand.Execute(digit);
                }
            }
        }
    }

    /// <summary>
    /// Bind the DialPage to an existing SIP call (incoming call or call initiated from header)
    /// </summary>
    public void BindToCall(string callId)
    {
        _viewModel.BindToCall(callId);
    }

    /// <summary>
    /// Called when the Dialpad tab is activated (selected).
    /// </summary>
    public void OnActivated()
    {
        try
        {
            // The returned task is not awaited, so faults inside it are not caught by this try
            // block.
            _viewModel.OnAppearingAsync();
            
            // Focus the dial entry on desktop after tab switch animation completes
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(150), () =>
            {
                try
                {
                    PhoneNumberEntry.Focus();
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error activating window");
                }
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error in DialPage.OnActivated");
        }
    }

    /// <summary>
    /// Called when the Dialpad tab is deactivated
    /// </summary>
    public void OnDeactivated()
    {
        // Keep subscriptions active so we don't miss SIP state changes while switching tabs
    }

    // Audio device methods
    private void LoadAudioDevices()
    {
        if (_audioService == null)
            return;

        try
        {
            var devices = _audioService.GetAvailableDevices();
            
            // Split into microphones and speakers based on ID prefix
            var microphones = devices.Where(d => d.Id.StartsWith("in_")).ToList();
            var speakers = devices.Where(d => d.Id.StartsWith("out_")).ToList();

            // Preserve current selections when refreshing
            var currentInput = SelectedInputDevice?.Id;
            var currentOutput = SelectedOutputDevice?.Id;

            // Refresh available device lists
            AvailableInputDevices.Clear();
            AvailableOutputDevices.Clear();

            foreach (var device in microphones)
                AvailableInputDevices.Add(device);
            foreach (var device in speakers)
                AvailableOutputDevices.Add(device);

            // Re-select preserving previous choice (or default to first available)
            SelectedInputDevice = AvailableInputDevices.FirstOrDefault(d => d.Id == currentInput) 
                                  ?? AvailableInputDevices.FirstOrDefault();
            SelectedOutputDevice = AvailableOutputDevices.FirstOrDefault(d => d.Id == currentOutput)
                                   ?? AvailableOutputDevices.FirstOrDefault();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error loading audio devices");
        }
    }

    /// <summary>
    /// Any non-null device assigned to SelectedInputDevice, including the reselection in
    /// LoadAudioDevices, is pushed to the audio service. Setting it to null does nothing. Being
    /// async void, exceptions are caught here because nothing awaits the handler.
    /// </summary>
    private static async void OnInputDeviceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DialPage page && newValue is AudioDevice device && page._audioService != null)
        {
            try
            {
                await page._audioService.SetInputDeviceAsync(device.Id);
            }
            catch (Exception ex)
            {
                page._logger?.LogError(ex, "Error setting input device {DeviceId}", device.Id);
            }
        }
    }

    /// <summary>
    /// Same rules as the input handler: only a non-null AudioDevice reaches the service, and
    /// failures are logged rather than thrown.
    /// </summary>
    private static async void OnOutputDeviceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DialPage page && newValue is AudioDevice device && page._audioService != null)
        {
            try
            {
                await page._audioService.SetOutputDeviceAsync(device.Id);
            }
            catch (Exception ex)
            {
                page._logger?.LogError(ex, "Error setting output device {DeviceId}", device.Id);
            }
        }
    }


    // Flash dial pad button on keypress with a 120ms AccentPrimary highlight.
    private void FlashDialPadButton(string digit)
    {
        foreach (var child in DialPadGrid.Children)
        {
            if (child is Border border &&
                border.Content is Label label &&
                label.Text == digit)
            {
                // Only the first cell whose label text equals the digit is flashed.
                FlashButton(border);
                return;
            }
        }
    }

    private readonly Dictionary<Border, Microsoft.Maui.Graphics.Color?> _flashTextColors = new();

    private async void FlashButton(Border button)
    {
        var label = button.Content as Label;
        var accentColor = (Microsoft.Maui.Graphics.Color)Application.Current!.Resources["AccentPrimary"]!;
        var normalBg = (Microsoft.Maui.Graphics.Color)Application.Current!.Resources["SurfacePrimary"]!;
        // The label's own color is saved so it can be restored after the flash; TextPrimary is
        // used only when none was read.
        if (!_flashTextColors.TryGetValue(button, out var normalText))
        {
            normalText = label?.TextColor;
            _flashTextColors[button] = normalText;
        }

        button.BackgroundColor = accentColor;
        if (label is not null)
            label.TextColor = Microsoft.Maui.Graphics.Colors.White;

        // The highlight lasts 120 ms. Overlapping presses can each restore colors independently,
        // since nothing cancels an earlier flash.
        await Task.Delay(120);
        _flashTextColors.Remove(button);
        button.BackgroundColor = normalBg;
        if (label is not null)
            label.TextColor = normalText ?? (Microsoft.Maui.Graphics.Color)Application.Current!.Resources["TextPrimary"]!;
    }

    private void OnDialPadTapped(object sender, TappedEventArgs e)
    {
        // Find the Border that contains this tap — either the gesture's parent or sender itself
        Border? border = null;
        if (sender is Microsoft.Maui.Controls.GestureRecognizer gr &&
            gr.Parent is Border grBorder)
        {
            border = grBorder;
        }
        else if (sender is Border directBorder)
        {
            border = directBorder;
        }

        if (border is not null)
            FlashButton(border);
    }
}
