/*
 * Builds the active-call screen in code as a centred, scrollable card whose labels,
 * mute/hold/keypad row, audio device pickers and hang-up button bind by property name to an
 * ActiveCallViewModel. The bindings show data only after ApplyQueryAttributes takes that view
 * model from the phone service's call list and sets it as BindingContext. Static helpers build the
 * repeated pieces, and colours come from theme resources so light and dark modes switch without
 * rebuilding.
 */
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Softphone.Desktop.Markup;
using Softphone.Desktop.ViewModels;
using Softphone.Desktop.Windows;
using Softphone.Mobile.Core.Controls;

namespace Softphone.Desktop.Views;

[XamlFilePath("Views/ActiveCallPage.xaml")]
public partial class ActiveCallPage : ContentPage, IQueryAttributable
{
    private ActiveCallViewModel? _viewModel;

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Only the first successful lookup binds the page, and later navigation queries are
        // ignored.
        if (_viewModel != null)
            return;

        var calls = SipPhoneService.Instance.Calls;
        // A missing "callId" key and a non-string value both fall back to the focused call.
        var callId = query.TryGetValue("callId", out var idObj) ? idObj as string : null;
        _viewModel = callId != null ? calls.GetById(callId) : calls.FocusedCall;

        // If the lookup gives null, _viewModel stays null, so the next query tries again.
        if (_viewModel != null)
            BindingContext = _viewModel;
    }

    private void InitializeComponent()
    {
        this.SetAppTheme<object>(BackgroundColorProperty, new DynamicResource("SurfacePrimary"), new DynamicResource("SurfacePrimaryDark"));
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetTabBarIsVisible(this, false);

        // Call state and caller
        var callStateLabel = new Label
        {
            Style = StaticResource<Style>("BodyLarge"),
            HorizontalTextAlignment = TextAlignment.Center
        };
        callStateLabel.SetBinding(Label.TextProperty, nameof(ActiveCallViewModel.CallState));
        callStateLabel.SetAppTheme<object>(Label.TextColorProperty, new DynamicResource("TextSecondary"), new DynamicResource("TextSecondaryDark"));

        var avatarBackground = new BoxView
        {
            CornerRadius = new CornerRadius(60),
            WidthRequest = 120,
            HeightRequest = 120
        };
        avatarBackground.SetDynamicResource(BoxView.ColorProperty, "AccentPrimary");

        var avatarIcon = new Image
        {
            Source = Icon("icon_user"),
            WidthRequest = 48,
            HeightRequest = 48,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        var avatar = new Grid
        {
            WidthRequest = 120,
            HeightRequest = 120,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 8),
            Children = { avatarBackground, avatarIcon }
        };

        var displayNameLabel = new Label
        {
            Style = StaticResource<Style>("TitleLarge"),
            HorizontalTextAlignment = TextAlignment.Center
        };
        displayNameLabel.SetBinding(Label.TextProperty, nameof(ActiveCallViewModel.DisplayName));

        var accountNameLabel = new Label
        {
            Style = StaticResource<Style>("TitleSmall"),
            HorizontalTextAlignment = TextAlignment.Center
        };
        accountNameLabel.SetBinding(Label.TextProperty, nameof(ActiveCallViewModel.AccountName));
        accountNameLabel.SetAppTheme<object>(Label.TextColorProperty, new DynamicResource("TextSecondary"), new DynamicResource("TextSecondaryDark"));

        // CRM contact
        var crmContactLabel = new Label
        {
            Style = StaticResource<Style>("BodyMedium"),
            HorizontalTextAlignment = TextAlignment.Center
        };
        crmContactLabel.SetBinding(Label.TextProperty, "CrmContact.DisplayName");
        crmContactLabel.SetAppTheme<object>(Label.TextColorProperty, new DynamicResource("TextSecondary"), new DynamicResource("TextSecondaryDark"));
        crmContactLabel.SetBinding(IsVisibleProperty, new Binding("CrmContact", converter: StaticResource<IValueConverter>("IsNotNullConverter")));

        var openCrmLabel = new Label
        {
            Text = "Open in CRM",
            Style = StaticResource<Style>("BodyMedium"),
            TextDecorations = TextDecorations.Underline,
            HorizontalTextAlignment = TextAlignment.Center
        };
        openCrmLabel.SetAppTheme<object>(Label.TextColorProperty, new DynamicResource("AccentPrimary"), new DynamicResource("AccentPrimaryDark"));
        openCrmLabel.SetBinding(IsVisibleProperty, new Binding("CrmContact.CrmUrl", converter: StaticResource<IValueConverter>("StringNotNullOrEmptyConverter")));
        var openCrmTap = new TapGestureRecognizer();
        openCrmTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ActiveCallViewModel.OpenCrmContactCommand));
        openCrmLabel.GestureRecognizers.Add(openCrmTap);

        var durationLabel = new Label
        {
            Style = StaticResource<Style>("TitleMedium"),
            HorizontalTextAlignment = TextAlignment.Center
        };
        durationLabel.SetBinding(Label.TextProperty, nameof(ActiveCallViewModel.Duration));
        durationLabel.SetBinding(IsVisibleProperty, nameof(ActiveCallViewModel.IsConnected));

        // Mute
        var muteBackground = new BoxView
        {
            CornerRadius = new CornerRadius(28),
            WidthRequest = 56,
            HeightRequest = 56
        };
        muteBackground.Triggers.Add(MutedTrigger<BoxView>("True", BoxView.ColorProperty, new DynamicResource("AccentPrimary")));
        muteBackground.Triggers.Add(MutedTrigger<BoxView>("False", BoxView.ColorProperty, new DynamicResource("BorderSubtle")));

        var muteIcon = new Image
        {
            WidthRequest = 24,
            HeightRequest = 24,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        muteIcon.Triggers.Add(MutedTrigger<Image>("True", Image.SourceProperty, Icon("icon_unmute")));
        muteIcon.Triggers.Add(MutedTrigger<Image>("False", Image.SourceProperty, Icon("icon_mute")));

        var muteButton = new Grid
        {
            WidthRequest = 56,
            HeightRequest = 56,
            HorizontalOptions = LayoutOptions.Center
        };
        var muteTap = new TapGestureRecognizer();
        muteTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ActiveCallViewModel.ToggleMuteCommand));
        muteButton.GestureRecognizers.Add(muteTap);
        muteButton.Children.Add(muteBackground);
        muteButton.Children.Add(muteIcon);

        var muteLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            Style = StaticResource<Style>("Caption")
        };
        muteLabel.Triggers.Add(MutedTrigger<Label>("True", Label.TextProperty, "Unmute"));
        muteLabel.Triggers.Add(MutedTrigger<Label>("False", Label.TextProperty, "Mute"));

        var muteColumn = new VerticalStackLayout
        {
            Spacing = StaticResource<double>("SpaceSM"),
            HorizontalOptions = LayoutOptions.Center,
            Children = { muteButton, muteLabel }
        };

        // Hold and keypad
        var holdColumn = CallActionColumn("icon_hold", "Hold");
        var keypadColumn = CallActionColumn("icon_keypad", "Keypad");

        var callActions = new HorizontalStackLayout
        {
            Spacing = StaticResource<double>("Space3XL"),
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 12),
            Children = { muteColumn, holdColumn, keypadColumn }
        };
        callActions.SetBinding(IsVisibleProperty, nameof(ActiveCallViewModel.IsConnected));

        // Audio devices
        var inputColumn = DevicePickerColumn("Microphone", nameof(ActiveCallViewModel.AvailableInputDevices), nameof(ActiveCallViewModel.SelectedInputDevice));
        Grid.SetColumn(inputColumn, 0);

        var outputColumn = DevicePickerColumn("Speaker", nameof(ActiveCallViewModel.AvailableOutputDevices), nameof(ActiveCallViewModel.SelectedOutputDevice));
        Grid.SetColumn(outputColumn, 1);

        var deviceGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = StaticResource<double>("SpaceSM"),
            Children = { inputColumn, outputColumn }
        };

        var devicesSection = new VerticalStackLayout
        {
            Spacing = StaticResource<double>("SpaceSM"),
            Margin = new Thickness(0, 8, 0, 0),
            Children =
            {
                new Label { Text = "AUDIO DEVICES", Style = StaticResource<Style>("Overline") },
                deviceGrid
            }
        };
        devicesSection.SetBinding(IsVisibleProperty, nameof(ActiveCallViewModel.ShowDevicePickers));

        // End call
        var hangupButton = new StyledButton
        {
            HeightRequest = 56,
            WidthRequest = 220,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 12, 0, 0)
        };
        hangupButton.SetBinding(StyledButton.CommandProperty, nameof(ActiveCallViewModel.HangupCommand));
        hangupButton.SetValue(StyledButton.TextProperty, "End Call");
        hangupButton.SetAppTheme<object>(BackgroundColorProperty, new DynamicResource("CallDecline"), new DynamicResource("CallDeclineDark"));
        hangupButton.SetValue(StyledButton.TextColorProperty, Colors.White);
        hangupButton.SetValue(StyledButton.FontSizeProperty, 18d);

        var cardContent = new VerticalStackLayout
        {
            Spacing = StaticResource<double>("SpaceLG"),
            HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                callStateLabel,
                avatar,
                displayNameLabel,
                accountNameLabel,
                crmContactLabel,
                openCrmLabel,
                durationLabel,
                callActions,
                devicesSection,
                hangupButton
            }
        };

        var card = new Border
        {
            Style = StaticResource<Style>("SurfaceContainer"),
            Padding = new Thickness(StaticResource<double>("Space3XL")),
            Content = cardContent
        };

        var root = new VerticalStackLayout
        {
            Spacing = 0,
            Padding = new Thickness(StaticResource<double>("Space3XL")),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 420,
            Children = { card }
        };

        Content = new ScrollView
        {
            VerticalOptions = LayoutOptions.Fill,
            Content = root
        };
    }

    private static VerticalStackLayout CallActionColumn(string iconName, string caption)
    {
        var background = new BoxView
        {
            CornerRadius = new CornerRadius(28),
            WidthRequest = 56,
            HeightRequest = 56
        };
        background.SetDynamicResource(BoxView.ColorProperty, "BorderSubtle");

        // Shares the mute button's 56-unit round shape so the three action columns line up.
        var button = new Grid
        {
            WidthRequest = 56,
            HeightRequest = 56,
            HorizontalOptions = LayoutOptions.Center,
            Opacity = 0.5,
            Children =
            {
                background,
                new Image
                {
                    Source = Icon(iconName),
                    WidthRequest = 24,
                    HeightRequest = 24,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            }
        };

        return new VerticalStackLayout
        {
            Spacing = StaticResource<double>("SpaceSM"),
            HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                button,
                new Label
                {
                    Text = caption,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = StaticResource<Style>("Caption")
                }
            }
        };
    }

    private static VerticalStackLayout DevicePickerColumn(string caption, string itemsPath, string selectedPath)
    {
        var picker = new Picker
        {
            ItemDisplayBinding = new Binding("Name"),
            Style = StaticResource<Style>("StyledPicker"),
            FontSize = 12,
            HeightRequest = 36
        };
        // Both paths are relative to the page's BindingContext, and each item is shown by its
        // Name.
        picker.SetBinding(Picker.ItemsSourceProperty, itemsPath);
        picker.SetBinding(Picker.SelectedItemProperty, selectedPath);

        return new VerticalStackLayout
        {
            Spacing = StaticResource<double>("SpaceXS"),
            Children =
            {
                new Label { Text = caption, Style = StaticResource<Style>("Caption") },
                new Border
                {
                    Style = StaticResource<Style>("EntryContainer"),
                    Content = picker
                }
            }
        };
    }

    private static DataTrigger MutedTrigger<T>(string value, BindableProperty property, object setterValue)
    {
        // Callers add one trigger for "True" and one for "False", so only the setter matching the
        // current mute state applies.
        var trigger = new DataTrigger(typeof(T))
        {
            Binding = new Binding(nameof(ActiveCallViewModel.IsMuted)),
            Value = value
        };
        trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
        return trigger;
    }

    private static ImageSource Icon(string name) =>
        ((IMarkupExtension<ImageSource>)new DesktopIconExtension { Name = name }).ProvideValue(null!);

    /// <summary>
    /// Reads the value once when the control is built, so later changes to that resource are not
    /// seen, unlike the DynamicResource colours.
    /// </summary>
    private static T StaticResource<T>(string key) => (T)Application.Current!.Resources[key];
}
