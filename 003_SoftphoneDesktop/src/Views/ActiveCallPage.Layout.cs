/*
 * Builds the active-call screen in code and binds each control to the binding context the page's
 * elements inherit, using the active-call view model's member names as paths. CreateCallLayout
 * creates the labels, buttons and device pickers and stacks them in display order.
 * CreateMuteTrigger supplies the data triggers that restyle the mute button when the mute state
 * changes.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Softphone.Shared.ViewModels;

namespace Softphone.Desktop.Views;

public partial class ActiveCallPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// The page has no XAML: the constructor's InitializeComponent sets the layout built below.
    /// </summary>
    private void InitializeComponent() => Content = CreateCallLayout();

    /// <summary>
    /// Each control is created and bound in turn, and the order of the returned stack's children is
    /// the top-to-bottom order on screen.
    /// </summary>
    private View CreateCallLayout()
    {
        var callStateLabel = new Label();
        callStateLabel.SetBinding(Label.TextProperty, nameof(ActiveCallViewModel.CallState));

        var displayNameLabel = new Label();
        displayNameLabel.SetBinding(Label.TextProperty, nameof(ActiveCallViewModel.DisplayName));

        var accountNameLabel = new Label();
        accountNameLabel.SetBinding(Label.TextProperty, nameof(ActiveCallViewModel.AccountName));

        var crmContactButton = new Button();
        // A dotted path reaches the contact's own properties, which nameof cannot express. The
        // command parameter passes the whole contact object to OpenCrmContactCommand.
        crmContactButton.SetBinding(Button.TextProperty, "CrmContact.DisplayName");
        crmContactButton.SetBinding(Button.CommandParameterProperty, nameof(ActiveCallViewModel.CrmContact));
        crmContactButton.SetBinding(ToolTipProperties.TextProperty, "CrmContact.CrmUrl");
        crmContactButton.SetBinding(Button.CommandProperty, nameof(ActiveCallViewModel.OpenCrmContactCommand));

        var durationLabel = new Label();
        durationLabel.SetBinding(Label.TextProperty, nameof(ActiveCallViewModel.Duration));
        // The duration is hidden until IsConnected is true, as are the call controls below.
        durationLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ActiveCallViewModel.IsConnected));

        var muteButton = new Button();
        muteButton.SetBinding(Button.CommandProperty, nameof(ActiveCallViewModel.ToggleMuteCommand));
        // The mute button has no fixed text, so the triggers alone set its label and colour. For
        // example, IsMuted true gives "Unmute" on red, and false gives "Mute" on gray.
        muteButton.Triggers.Add(CreateMuteTrigger(typeof(Button), true, Button.TextProperty, "Unmute"));
        muteButton.Triggers.Add(CreateMuteTrigger(typeof(Button), false, Button.TextProperty, "Mute"));
        muteButton.Triggers.Add(CreateMuteTrigger(typeof(Button), true, VisualElement.BackgroundColorProperty, Colors.Red));
        muteButton.Triggers.Add(CreateMuteTrigger(typeof(Button), false, VisualElement.BackgroundColorProperty, Colors.Gray));

        var mutedLabel = new Label { Text = "Muted" };
        mutedLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ActiveCallViewModel.IsMuted));

        var callControls = new HorizontalStackLayout { muteButton, mutedLabel };
        callControls.SetBinding(VisualElement.IsVisibleProperty, nameof(ActiveCallViewModel.IsConnected));

        var inputDevicePicker = new Picker { Title = "Microphone" };
        inputDevicePicker.SetBinding(Picker.ItemsSourceProperty, nameof(ActiveCallViewModel.AvailableInputDevices));
        // TwoWay lets a device the user picks flow back into SelectedInputDevice, and the output
        // picker does the same.
        inputDevicePicker.SetBinding(Picker.SelectedItemProperty, nameof(ActiveCallViewModel.SelectedInputDevice), BindingMode.TwoWay);

        var outputDevicePicker = new Picker { Title = "Speaker" };
        outputDevicePicker.SetBinding(Picker.ItemsSourceProperty, nameof(ActiveCallViewModel.AvailableOutputDevices));
        outputDevicePicker.SetBinding(Picker.SelectedItemProperty, nameof(ActiveCallViewModel.SelectedOutputDevice), BindingMode.TwoWay);

        var devicePickers = new VerticalStackLayout { inputDevicePicker, outputDevicePicker };
        // Both pickers are shown or hidden together by ShowDevicePickers.
        devicePickers.SetBinding(VisualElement.IsVisibleProperty, nameof(ActiveCallViewModel.ShowDevicePickers));

        var hangupButton = new Button { Text = "Hang up" };
        hangupButton.SetBinding(Button.CommandProperty, nameof(ActiveCallViewModel.EndCallCommand));

        return new VerticalStackLayout
        {
            callStateLabel,
            displayNameLabel,
            accountNameLabel,
            crmContactButton,
            durationLabel,
            callControls,
            devicePickers,
            hangupButton
        };
    }

    /// <summary>
    /// The trigger compares the bound IsMuted value with isMuted and applies the setter only while
    /// they are equal. Once they differ, the property goes back to its earlier value.
    /// </summary>
    private static DataTrigger CreateMuteTrigger(Type targetType, bool isMuted, BindableProperty property, object value)
    {
        var trigger = new DataTrigger(targetType)
        {
            Binding = new Binding(nameof(ActiveCallViewModel.IsMuted)),
            Value = isMuted
        };
        // Each trigger carries one setter, so each property and state pair needs its own trigger.
        trigger.Setters.Add(new Setter { Property = property, Value = value });
        return trigger;
    }
}
