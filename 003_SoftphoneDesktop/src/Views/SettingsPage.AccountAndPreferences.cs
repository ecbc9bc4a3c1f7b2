/*
 * Builds the settings view tree in code: an account panel, an audio device section, a column of
 * preference switches and a protocol section, stacked top to bottom in one vertical layout. Each
 * control is tied to a view model property by name through a binding, so what shows or is enabled
 * follows the view models. BuildSettingsLayout assembles the tree and calls CreateBusyTrigger and
 * CreateToggle for the controls it repeats. Bindings that give only a path resolve against the
 * inherited BindingContext, which the account panel replaces with the account view model.
 */
using Softphone.Desktop.ViewModels;

namespace Softphone.Desktop.Views;

public partial class SettingsPage : ContentView
{
    /// <summary>
    /// Returns a new tree on each call and keeps no fields. Paths without an explicit source
    /// resolve against whatever context the root inherits once placed, so the settings view model
    /// must be that context.
    /// </summary>
    private View BuildSettingsLayout()
    {
        var accountPanel = new VerticalStackLayout();
        accountPanel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("BindingContext." + nameof(SettingsViewModel.HasAccountPanel), source: this));
        // Rebinds the context so every binding inside the panel resolves against the account view
        // model, not the settings view model. The panel's own IsVisible binding reads
        // HasAccountPanel through the page's context.
        accountPanel.SetBinding(BindableObject.BindingContextProperty, nameof(SettingsViewModel.Account));

        // Which of the two account panels shows depends on two separate properties, IsSignedOut
        // and IsSignedIn, so the account view model alone decides.
        var signedOutPanel = new VerticalStackLayout();
        signedOutPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(UserAccountViewModel.IsSignedOut));
        var signedOutPortalLabel = new Label();
        signedOutPortalLabel.SetBinding(Label.TextProperty, nameof(UserAccountViewModel.PortalLabel));
        // Text and tooltip read the same property, so they always show the same portal label.
        signedOutPortalLabel.SetBinding(ToolTipProperties.TextProperty, nameof(UserAccountViewModel.PortalLabel));
        var signInButton = new Button { Text = "Sign in" };
        signInButton.SetBinding(Button.CommandProperty, nameof(UserAccountViewModel.SignInCommand));
        // Disables the button while the account view model reports IsBusy, which blocks repeated
        // sign-in requests during an operation.
        signInButton.Triggers.Add(CreateBusyTrigger());
        signedOutPanel.Children.Add(signedOutPortalLabel);
        signedOutPanel.Children.Add(signInButton);

        var signedInPanel = new VerticalStackLayout();
        signedInPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(UserAccountViewModel.IsSignedIn));
        var userLabel = new Label();
        userLabel.SetBinding(Label.TextProperty, nameof(UserAccountViewModel.UserLabel));
        var userEmailLabel = new Label();
        userEmailLabel.SetBinding(Label.TextProperty, nameof(UserAccountViewModel.UserEmail));
        userEmailLabel.SetBinding(ToolTipProperties.TextProperty, nameof(UserAccountViewModel.UserEmail));
        var signedInPortalLabel = new Label();
        signedInPortalLabel.SetBinding(Label.TextProperty, nameof(UserAccountViewModel.PortalLabel));
        signedInPortalLabel.SetBinding(ToolTipProperties.TextProperty, nameof(UserAccountViewModel.PortalLabel));
        var memoryOnlyLabel = new Label { Text = "This session is kept in memory only." };
        // Lives inside the signed-in panel, so it can appear only while signed in and
        // IsSessionMemoryOnly is true.
        memoryOnlyLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(UserAccountViewModel.IsSessionMemoryOnly));
        var signOutButton = new Button { Text = "Sign out" };
        signOutButton.SetBinding(Button.CommandProperty, nameof(UserAccountViewModel.SignOutCommand));
        signOutButton.Triggers.Add(CreateBusyTrigger());
        // Running state and visibility both follow IsBusy, so the spinner is hidden whenever it is
        // stopped.
        var busyIndicator = new ActivityIndicator();
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(UserAccountViewModel.IsBusy));
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(UserAccountViewModel.IsBusy));
        signedInPanel.Children.Add(userLabel);
        signedInPanel.Children.Add(userEmailLabel);
        signedInPanel.Children.Add(signedInPortalLabel);
        signedInPanel.Children.Add(memoryOnlyLabel);
        signedInPanel.Children.Add(signOutButton);
        signedInPanel.Children.Add(busyIndicator);

        // Sits outside both panels, so a status message shows in either sign-in state whenever
        // HasStatusMessage is true.
        var statusLabel = new Label();
        statusLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(UserAccountViewModel.HasStatusMessage));
        statusLabel.SetBinding(Label.TextProperty, nameof(UserAccountViewModel.StatusMessage));

        accountPanel.Children.Add(signedOutPanel);
        accountPanel.Children.Add(signedInPanel);
        accountPanel.Children.Add(statusLabel);

        // From here on bindings resolve against the settings view model again, because only the
        // account panel's context was replaced.
        var devicesSection = new VerticalStackLayout();
        devicesSection.SetBinding(VisualElement.IsVisibleProperty, nameof(SettingsViewModel.ShowDevicePickers));
        devicesSection.Children.Add(CreateToggle("Use default audio device", nameof(SettingsViewModel.UseDefaultAudioDevice)));

        var pickersPanel = new VerticalStackLayout();
        // While UseDefaultAudioDevice is true, the whole pickers panel is disabled but stays
        // visible. When the value turns false, the trigger undoes its setter and the panel's
        // IsEnabled returns to its previous value.
        var defaultDeviceTrigger = new DataTrigger(typeof(VerticalStackLayout))
        {
            Binding = new Binding(nameof(SettingsViewModel.UseDefaultAudioDevice)),
            Value = true
        };
        defaultDeviceTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
        pickersPanel.Triggers.Add(defaultDeviceTrigger);

        var inputPicker = new Picker { Title = "Microphone" };
        inputPicker.SetBinding(Picker.ItemsSourceProperty, nameof(SettingsViewModel.AvailableInputDevices));
        // SelectedItem must match an item in AvailableInputDevices for the picker to show it as
        // chosen.
        inputPicker.SetBinding(Picker.SelectedItemProperty, nameof(SettingsViewModel.SelectedInputDevice));
        var outputPicker = new Picker { Title = "Speaker" };
        outputPicker.SetBinding(Picker.ItemsSourceProperty, nameof(SettingsViewModel.AvailableOutputDevices));
        outputPicker.SetBinding(Picker.SelectedItemProperty, nameof(SettingsViewModel.SelectedOutputDevice));
        pickersPanel.Children.Add(inputPicker);
        pickersPanel.Children.Add(outputPicker);
        devicesSection.Children.Add(pickersPanel);

        var devicesDivider = new BoxView { HeightRequest = 1 };
        // Bound to the same property as the device section, so the divider disappears together
        // with it.
        devicesDivider.SetBinding(VisualElement.IsVisibleProperty, nameof(SettingsViewModel.ShowDevicePickers));

        var preferencesSection = new VerticalStackLayout();
        // Each row's text is a fixed string, while its switch follows the named property on the
        // settings view model.
        preferencesSection.Children.Add(CreateToggle("Desktop notifications", nameof(SettingsViewModel.DesktopNotifications)));
        preferencesSection.Children.Add(CreateToggle("Notification sound", nameof(SettingsViewModel.NotificationSound)));
        preferencesSection.Children.Add(CreateToggle("Show in system tray", nameof(SettingsViewModel.ShowInSystemTray)));
        preferencesSection.Children.Add(CreateToggle("Start at login", nameof(SettingsViewModel.StartAtLogin)));
        preferencesSection.Children.Add(CreateToggle("Keep app on top", nameof(SettingsViewModel.KeepAppOnTop)));
        preferencesSection.Children.Add(CreateToggle("Play ringtone", nameof(SettingsViewModel.PlayRingtone)));

        var protocolSection = new VerticalStackLayout();
        protocolSection.SetBinding(VisualElement.IsVisibleProperty, nameof(SettingsViewModel.ShowProtocolSettings));

        // The order in which children are added is the order shown on screen.
        var root = new VerticalStackLayout();
        root.Children.Add(accountPanel);
        root.Children.Add(devicesSection);
        root.Children.Add(devicesDivider);
        root.Children.Add(preferencesSection);
        root.Children.Add(protocolSection);
        return root;
    }

    /// <summary>
    /// The binding path is relative, so it resolves against the button's own context, which is the
    /// account view model for both buttons that use it.
    /// </summary>
    private static DataTrigger CreateBusyTrigger()
    {
        var trigger = new DataTrigger(typeof(Button))
        {
            Binding = new Binding(nameof(UserAccountViewModel.IsBusy)),
            Value = true
        };
        trigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
        return trigger;
    }

    /// <summary>
    /// The path names a property on whatever context the row inherits. Every caller here passes a
    /// settings view model property and places the row outside the account panel.
    /// </summary>
    private static View CreateToggle(string text, string path)
    {
        var toggle = new Switch();
        toggle.SetBinding(Switch.IsToggledProperty, path);
        var row = new HorizontalStackLayout();
        row.Children.Add(new Label { Text = text });
        row.Children.Add(toggle);
        return row;
    }
}
