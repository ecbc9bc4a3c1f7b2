/*
 * Builds the voicemail settings screen in code and lets VoicemailSettingsViewModel drive it: the
 * constructor makes the view model the binding context, each appearance starts LoadAsync without
 * waiting for it, and each disappearance is passed on to the view model. Visibility comes from two
 * sources: plain bindings, and DataTriggers made by WhenTrue, which override a bound value while
 * their flag is true and give it back when the flag turns false. That lets one flag hide one
 * control and show another, as IsPlayingGreeting does for Play and Stop and IsNotEnabled does for
 * the message and the settings.
 */
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.ViewModels.Voicemail;

namespace Softphone.Mobile.Core.Views;

/// <summary>
/// Voicemail settings of one extension: the greeting (play, stop, change), transcription, the
/// notification e-mail and the answer timeout, saved together. Built in code; every binding
/// reads <see cref="VoicemailSettingsViewModel"/>, so a host may take the content and bind it to
/// the view model itself.
/// </summary>
public class VoicemailSettingsPage : ContentPage
{
    private readonly VoicemailSettingsViewModel _viewModel;

    public VoicemailSettingsPage(VoicemailSettingsViewModel viewModel)
    {
        _viewModel = viewModel;
        BindingContext = viewModel;
        this.SetBinding(TitleProperty, nameof(VoicemailSettingsViewModel.Title));
        Content = BuildContent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so coming back to the page reloads the settings; the page does
        // not await it, so the layout shows at once while the spinner at the top follows IsBusy.
        _ = _viewModel.LoadAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _viewModel.OnDisappearing();
    }

    private static View BuildContent()
    {
        var notEnabled = new Label
        {
            Text = "Voicemail is not enabled for this extension.",
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 24)
        };
        notEnabled.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        notEnabled.SetBinding(IsVisibleProperty, nameof(VoicemailSettingsViewModel.IsNotEnabled));

        // Greeting
        var greetingTitle = new Label { FontSize = 15 };
        greetingTitle.SetBinding(Label.TextProperty, nameof(VoicemailSettingsViewModel.GreetingTitle));
        greetingTitle.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

        var play = new PillButton { Text = "Play", Kind = PillButtonKind.Secondary };
        play.SetBinding(Button.CommandProperty, nameof(VoicemailSettingsViewModel.PlayGreetingCommand));
        play.SetBinding(IsVisibleProperty, nameof(VoicemailSettingsViewModel.HasGreeting));
        // While IsPlayingGreeting is true, this trigger hides Play even though HasGreeting is
        // true. For example, while a greeting plays, Play is hidden and Stop, bound to the same
        // flag, is shown; when playback ends, Play goes back to the HasGreeting value.
        play.Triggers.Add(WhenTrue(typeof(PillButton), nameof(VoicemailSettingsViewModel.IsPlayingGreeting), IsVisibleProperty, false));

        var stop = new PillButton { Text = "Stop", Kind = PillButtonKind.Secondary, IsVisible = false };
        stop.SetBinding(Button.CommandProperty, nameof(VoicemailSettingsViewModel.StopGreetingCommand));
        stop.SetBinding(IsVisibleProperty, nameof(VoicemailSettingsViewModel.IsPlayingGreeting));

        var change = new PillButton { Text = "Change greeting", Kind = PillButtonKind.Primary };
        change.SetBinding(Button.CommandProperty, nameof(VoicemailSettingsViewModel.ChangeGreetingCommand));

        var greetingCard = new Card
        {
            Title = "Greeting",
            Content = new VerticalStackLayout
            {
                Spacing = 12,
                Children = { greetingTitle, new HorizontalStackLayout { Spacing = 8, Children = { play, stop } }, change }
            }
        };

        // Options
        var transcribe = new SettingsToggleRow { Label = "Transcribe voicemails" };
        transcribe.SetBinding(SettingsToggleRow.IsToggledProperty, nameof(VoicemailSettingsViewModel.TranscribeVoicemails));

        var email = new FormField { Label = "Notification e-mail", Placeholder = "name@example.com", Keyboard = Keyboard.Email };
        email.SetBinding(FormField.TextProperty, nameof(VoicemailSettingsViewModel.NotificationEmail));

        var emailError = new Label { FontSize = 12 };
        emailError.SetDynamicResource(Label.TextColorProperty, "Danger");
        emailError.SetBinding(Label.TextProperty, nameof(VoicemailSettingsViewModel.EmailError));
        // Visibility is derived from EmailError itself through a converter, so the error label
        // needs no separate flag in the view model.
        emailError.SetBinding(IsVisibleProperty, new Binding(nameof(VoicemailSettingsViewModel.EmailError), converter: new Softphone.Shared.Converters.StringNotNullOrEmptyConverter()));

        var timeoutCaption = new Label { Text = "Answer timeout", FontFamily = "OpenSansSemibold", FontSize = 14 };
        timeoutCaption.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        var timeout = new Picker { Title = "Answer timeout" };
        timeout.SetBinding(Picker.ItemsSourceProperty, nameof(VoicemailSettingsViewModel.TimeoutOptions));
        // SelectedIndex is a position in TimeoutOptions, and TwoWay writes the user's pick back to
        // SelectedTimeoutIndex.
        timeout.SetBinding(Picker.SelectedIndexProperty, nameof(VoicemailSettingsViewModel.SelectedTimeoutIndex), BindingMode.TwoWay);

        var optionsCard = new Card
        {
            Title = "Options",
            Content = new VerticalStackLayout
            {
                Spacing = 12,
                Children = { transcribe, email, emailError, timeoutCaption, timeout }
            }
        };

        var save = new PillButton { Text = "Save Settings", Kind = PillButtonKind.Primary };
        save.SetBinding(Button.CommandProperty, nameof(VoicemailSettingsViewModel.SaveCommand));
        // Disables Save while IsSaving is true, so a second tap cannot start another save before
        // the first one ends.
        save.Triggers.Add(WhenTrue(typeof(PillButton), nameof(VoicemailSettingsViewModel.IsSaving), IsEnabledProperty, false));

        var busy = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
        busy.SetBinding(ActivityIndicator.IsRunningProperty, nameof(VoicemailSettingsViewModel.IsBusy));

        var settings = new VerticalStackLayout { Spacing = 16, Children = { greetingCard, optionsCard, save } };
        // Hides the greeting, options and Save block while IsNotEnabled is true, the same flag
        // that shows the notEnabled message, so only one of the two is on screen.
        settings.Triggers.Add(WhenTrue(typeof(VerticalStackLayout), nameof(VoicemailSettingsViewModel.IsNotEnabled), IsVisibleProperty, false));

        return new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(16),
                Spacing = 16,
                Children = { busy, notEnabled, settings }
            }
        };
    }

    /// <summary>
    /// Sets <paramref name="property"/> to <paramref name="value"/> while the bound flag is true.
    /// </summary>
    private static DataTrigger WhenTrue(Type targetType, string path, BindableProperty property, object value) => new(targetType)
    {
        Binding = new Binding(path),
        Value = true,
        Setters = { new Setter { Property = property, Value = value } }
    };
}
