/*
 * Builds the desktop part of the settings screen in code, as a single vertical stack of four
 * sections: phone-link handler registration, the click-to-dial server, log streaming, and updates.
 * Every control takes its text, visibility, toggle state or command from a typed binding to
 * SettingsViewModel. Button presses reach the view model's commands, and the two switches and the
 * port entry write back through two-way bindings. No BindingContext is set here, so the returned
 * tree shows data only once it inherits a SettingsViewModel context from its parent.
 */
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Softphone.Desktop.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace Softphone.Desktop.Views;

public partial class SettingsPage : ContentView
{
    /// <summary>
    /// Each call builds a fresh control tree, and none of the controls is kept in a field.
    /// </summary>
    private View CreateDesktopSettingsLayout()
    {
        // Phone link handler
        var protocolStatusLabel = new Label();
        protocolStatusLabel.SetBinding(Label.TextProperty, static (SettingsViewModel vm) => vm.ProtocolStatusText);

        var protocolActivity = new ActivityIndicator();
        // The indicator both spins and takes up space only while IsCheckingStatus is true, so it
        // vanishes when no check is running.
        protocolActivity.SetBinding(ActivityIndicator.IsRunningProperty, static (SettingsViewModel vm) => vm.IsCheckingStatus);
        protocolActivity.SetBinding(VisualElement.IsVisibleProperty, static (SettingsViewModel vm) => vm.IsCheckingStatus);

        var registerButton = new Button { Text = "Register" };
        registerButton.SetBinding(Button.CommandProperty, static (SettingsViewModel vm) => vm.RegisterTelProtocolCommand);
        // The Register button is hidden by this trigger, while the Unregister button binds its
        // visibility to the same IsTelProtocolHandler flag. One property therefore decides which
        // of the pair is shown: true shows Unregister, and false shows Register. When the flag
        // turns false again, the trigger's setter is undone and Register becomes visible.
        var registeredTrigger = new DataTrigger(typeof(Button))
        {
            Binding = BindingBase.Create(static (SettingsViewModel vm) => vm.IsTelProtocolHandler),
            Value = true
        };
        registeredTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
        registerButton.Triggers.Add(registeredTrigger);

        var unregisterButton = new Button { Text = "Unregister" };
        unregisterButton.SetBinding(Button.CommandProperty, static (SettingsViewModel vm) => vm.UnregisterTelProtocolCommand);
        unregisterButton.SetBinding(VisualElement.IsVisibleProperty, static (SettingsViewModel vm) => vm.IsTelProtocolHandler);

        var checkStatusButton = new Button { Text = "Check status" };
        checkStatusButton.SetBinding(Button.CommandProperty, static (SettingsViewModel vm) => vm.CheckProtocolStatusCommand);

        var protocolSection = new VerticalStackLayout
        {
            Spacing = 8,
            Children =
            {
                protocolStatusLabel,
                protocolActivity,
                new HorizontalStackLayout { Spacing = 8, Children = { registerButton, unregisterButton, checkStatusButton } }
            }
        };

        // Click-to-dial server
        var serverSwitch = new Switch();
        // Two-way, so flipping the switch writes EnableClickToDialServer back to the view model,
        // and the port entry's IsEnabled binding then follows it.
        serverSwitch.SetBinding(Switch.IsToggledProperty, static (SettingsViewModel vm) => vm.EnableClickToDialServer, BindingMode.TwoWay);

        // Keyboard.Numeric only selects the on-screen keyboard layout. Any text still flows
        // through the two-way Text binding, so parsing and range handling rest with
        // ClickToDialPort.
        var portEntry = new Entry { Keyboard = Keyboard.Numeric };
        portEntry.SetBinding(VisualElement.IsEnabledProperty, static (SettingsViewModel vm) => vm.EnableClickToDialServer);
        portEntry.SetBinding(Entry.TextProperty, static (SettingsViewModel vm) => vm.ClickToDialPort, BindingMode.TwoWay);

        var serverStatusLabel = new Label();
        serverStatusLabel.SetBinding(Label.TextProperty, static (SettingsViewModel vm) => vm.ServerStatusText);

        var clickToDialSection = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { serverSwitch, portEntry, serverStatusLabel }
        };
        // The section's visibility follows ShowClickToDialSettings, a separate flag from
        // EnableClickToDialServer, so it can be hidden while the server is on.
        clickToDialSection.SetBinding(VisualElement.IsVisibleProperty, static (SettingsViewModel vm) => vm.ShowClickToDialSettings);

        // Log streaming
        var logStreamingSwitch = new Switch();
        logStreamingSwitch.SetBinding(Switch.IsToggledProperty, static (SettingsViewModel vm) => vm.IsLogStreamingEnabled, BindingMode.TwoWay);

        var referenceCodeLabel = new Label();
        referenceCodeLabel.SetBinding(Label.TextProperty, static (SettingsViewModel vm) => vm.LogStreamingReferenceCode);

        var logStreamingInfo = new VerticalStackLayout { Children = { referenceCodeLabel } };
        // The reference code is shown according to ShowLogStreamingInfo, not the streaming switch,
        // so the view model decides when a code is worth showing.
        logStreamingInfo.SetBinding(VisualElement.IsVisibleProperty, static (SettingsViewModel vm) => vm.ShowLogStreamingInfo);

        var logSection = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { logStreamingSwitch, logStreamingInfo }
        };

        // Updates
        var updateVersionLabel = new Label();
        updateVersionLabel.SetBinding(Label.TextProperty, static (SettingsViewModel vm) => vm.UpdateVersionText);

        var applyUpdateButton = new Button { Text = "Install update" };
        applyUpdateButton.SetBinding(Button.CommandProperty, static (SettingsViewModel vm) => vm.ApplyUpdateCommand);

        var updateAvailablePanel = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { updateVersionLabel, applyUpdateButton }
        };
        // The version text and the Install button appear together, and only while
        // IsUpdateAvailable is true.
        updateAvailablePanel.SetBinding(VisualElement.IsVisibleProperty, static (SettingsViewModel vm) => vm.IsUpdateAvailable);

        var checkForUpdatesButton = new Button { Text = "Check for updates" };
        checkForUpdatesButton.SetBinding(Button.CommandProperty, static (SettingsViewModel vm) => vm.CheckForUpdatesCommand);

        var updateActivity = new ActivityIndicator();
        updateActivity.SetBinding(ActivityIndicator.IsRunningProperty, static (SettingsViewModel vm) => vm.IsCheckingForUpdates);

        var updateCheckStatusLabel = new Label();
        updateCheckStatusLabel.SetBinding(Label.TextProperty, static (SettingsViewModel vm) => vm.UpdateCheckStatusText);
        // The label hides only when the status text is exactly an empty string. A null value does
        // not equal string.Empty, so in that case the label stays visible with no text.
        var emptyStatusTrigger = new DataTrigger(typeof(Label))
        {
            Binding = BindingBase.Create(static (SettingsViewModel vm) => vm.UpdateCheckStatusText),
            Value = string.Empty
        };
        emptyStatusTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
        updateCheckStatusLabel.Triggers.Add(emptyStatusTrigger);

        // As with the protocol indicator, the spinner takes space only while IsCheckingForUpdates
        // is true.
        updateActivity.SetBinding(VisualElement.IsVisibleProperty, static (SettingsViewModel vm) => vm.IsCheckingForUpdates);

        var appVersionLabel = new Label();
        appVersionLabel.SetBinding(Label.TextProperty, static (SettingsViewModel vm) => vm.AppVersion);

        // The order of children is the on-screen order: the available-update panel sits above the
        // check button, and the current version comes last.
        var updateSection = new VerticalStackLayout
        {
            Spacing = 8,
            Children =
            {
                updateAvailablePanel,
                checkForUpdatesButton,
                updateActivity,
                updateCheckStatusLabel,
                appVersionLabel
            }
        };

        // Sections are spaced 16 apart, while controls inside each section are spaced 8, which
        // keeps the groups visually separate.
        return new VerticalStackLayout
        {
            Spacing = 16,
            Children = { protocolSection, clickToDialSection, logSection, updateSection }
        };
    }
}
