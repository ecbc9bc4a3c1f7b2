/*
 * Builds, in code, the card template for each queue in the operator console: queue name, depth and
 * longest-wait stats, a hint, and a caller list that expands when the card is tapped. Every
 * binding path names a ConsoleQueueViewModel member and resolves against each item's binding
 * context. Styles and colours are looked up first in this view's resources, then in the
 * application's.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Softphone.Desktop.ViewModels;
using Softphone.Shared;
using Softphone.Shared.Configuration;
using Softphone.Shared.Services;
using Softphone.Shared.ViewModels;
using Softphone.Shared.ViewModels.OperatorConsole;

namespace Softphone.Desktop.Views;

public partial class ConsolePage : ContentView
{
    public ConsolePage()
    {
        InitializeComponent();
    }

    private DataTemplate CreateQueueTemplate()
    {
        // The factory runs once per item, so each card gets its own controls and its own tap
        // recognizer.
        return new DataTemplate(() =>
        {
            var card = new VerticalStackLayout
            {
                Spacing = 2,
                MinimumWidthRequest = 140
            };

            var tap = new TapGestureRecognizer();
            // Tapping anywhere on the card runs the item's toggle command, which flips the
            // visibility of the caller list below.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ConsoleQueueViewModel.ToggleExpandedCommand));
            card.GestureRecognizers.Add(tap);

            var nameLabel = new Label { Style = FindResource("BodyMedium") as Style };
            nameLabel.SetBinding(Label.TextProperty, nameof(ConsoleQueueViewModel.Name));
            card.Children.Add(nameLabel);

            var statsRow = new HorizontalStackLayout { Spacing = 8 };

            var depthLabel = new Label { Style = FindResource("BodySmall") as Style };
            depthLabel.SetBinding(Label.TextProperty, nameof(ConsoleQueueViewModel.DepthLabel));
            ApplySecondaryTextColor(depthLabel);
            statsRow.Children.Add(depthLabel);

            var longestWaitLabel = new Label { Style = FindResource("BodySmall") as Style };
            // The format wraps the bound text, so a LongestWaitLabel of "2:30" shows as "longest
            // 2:30".
            longestWaitLabel.SetBinding(Label.TextProperty, new Binding(nameof(ConsoleQueueViewModel.LongestWaitLabel), stringFormat: "longest {0}"));
            longestWaitLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ConsoleQueueViewModel.HasWaitingCallers));
            ApplySecondaryTextColor(longestWaitLabel);
            statsRow.Children.Add(longestWaitLabel);

            card.Children.Add(statsRow);

            var hintLabel = new Label
            {
                Text = "Tap to see callers",
                Style = FindResource("BodySmall") as Style
            };
            // Shares its visibility source with the longest-wait label, so both show only while
            // callers are waiting.
            hintLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ConsoleQueueViewModel.HasWaitingCallers));
            ApplySecondaryTextColor(hintLabel);
            card.Children.Add(hintLabel);

            var callersList = new VerticalStackLayout
            {
                Spacing = 4,
                Margin = new Thickness(0, 6, 0, 0)
            };
            callersList.SetBinding(VisualElement.IsVisibleProperty, nameof(ConsoleQueueViewModel.IsExpanded));
            callersList.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ConsoleQueueViewModel.WaitingCallers));
            // Each entry in WaitingCallers is rendered with the waiting-caller template, inside a
            // list shown only while IsExpanded is true.
            BindableLayout.SetItemTemplate(callersList, CreateWaitingCallerTemplate());
            card.Children.Add(callersList);

            return card;
        });
    }

    private void ApplySecondaryTextColor(Label label)
    {
        // Chooses between the light and dark secondary colour according to the current app theme.
        label.SetAppThemeColor(Label.TextColorProperty, FindResource("TextSecondary") as Color, FindResource("TextSecondaryDark") as Color);
    }

    /// <summary>
    /// Keys in this view's resources take precedence over application-wide ones; a key found in
    /// neither yields null, so the "as Style" casts above leave the label's default style.
    /// </summary>
    private object? FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value;

        return null;
    }
}
