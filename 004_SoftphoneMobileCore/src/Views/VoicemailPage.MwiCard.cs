/*
 * Builds the data template for one mailbox card and handles taps that dial voicemail for it.
 * Inside the template, each element binds to a property of the card's MwiCardViewModel. The tap
 * gesture gets DialVoicemailCommand from the nearest ancestor whose binding context is a
 * VoicemailViewModel, and it passes the card item as the command parameter. Colors and styles come
 * from the application resources through Resource.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.ViewModels.Voicemail;

namespace Softphone.Mobile.Core.Views;

/// <summary>
/// Voicemail page.
/// </summary>
public partial class VoicemailPage : ContentPage
{
    /// <summary>Whole-card tap → dial the MWI access number.</summary>
    private void OnCardTapped(object? sender, TappedEventArgs e)
    {
        // Dialing happens only when the parameter is a MwiCardViewModel; any other parameter is
        // ignored. The cast throws if the page's binding context is not a VoicemailViewModel.
        if (e.Parameter is MwiCardViewModel card)
            ((VoicemailViewModel)BindingContext).DialVoicemailCommand.Execute(card);
    }

    /// <summary>
    /// Card for one mailbox: account name, new-message badge, counts and help text.
    /// Tapping the card dials voicemail for that mailbox.
    /// </summary>
    private static DataTemplate CreateMwiCardTemplate() => new(() =>
    {
        var tap = new TapGestureRecognizer();
        // The template's binding context is the card item, so the command must be found by walking
        // up to an ancestor bound to VoicemailViewModel.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
            nameof(VoicemailViewModel.DialVoicemailCommand),
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(VoicemailViewModel))));
        // The self path passes the bound MwiCardViewModel itself as the command parameter.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, Binding.SelfPath);

        // The star column lets the title take the remaining width, while the auto column fits the
        // badge.
        var grid = new Grid
        {
            ColumnSpacing = 12,
            RowSpacing = 4,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
            },
        };

        var title = new Label { Style = (Style)Resource("TitleMedium") };
        title.SetBinding(Label.TextProperty, nameof(MwiCardViewModel.AccountName));
        grid.Add(title, 0, 0);

        var newCount = new Label
        {
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
        };
        newCount.SetBinding(Label.TextProperty, nameof(MwiCardViewModel.NewCount));
        // The light theme uses AccentPrimary and the dark theme uses TextPrimaryDark.
        newCount.SetAppTheme(Label.TextColorProperty, Resource("AccentPrimary"), Resource("TextPrimaryDark"));

        var badge = new Border
        {
            Padding = new Thickness(10, 4),
            StrokeShape = new RoundRectangle { CornerRadius = 12 },
            Content = newCount,
        };
        badge.SetAppTheme(VisualElement.BackgroundColorProperty, Resource("AccentSecondary"), Resource("AccentSecondaryDark"));
        // The badge is hidden whenever HasNewMessages is false.
        badge.SetBinding(VisualElement.IsVisibleProperty, nameof(MwiCardViewModel.HasNewMessages));
        grid.Add(badge, 1, 0);

        var counts = new Label { Style = (Style)Resource("Caption") };
        counts.SetBinding(Label.TextProperty, nameof(MwiCardViewModel.CountsText));
        grid.Add(counts, 0, 1);
        // Spanning both columns lets the counts use the width under the badge.
        Grid.SetColumnSpan(counts, 2);

        var help = new Label
        {
            Style = (Style)Resource("Caption"),
            TextColor = (Color)Resource("Gray600"),
        };
        help.SetBinding(Label.TextProperty, nameof(MwiCardViewModel.HelpText));
        grid.Add(help, 0, 2);
        Grid.SetColumnSpan(help, 2);

        var card = new Card { Content = grid };
        card.GestureRecognizers.Add(tap);
        return card;
    });

    /// <summary>
    /// Application.Current is assumed non-null, and the key must exist in the application
    /// resources.
    /// </summary>
    private static object Resource(string key) => Application.Current!.Resources[key];
}
