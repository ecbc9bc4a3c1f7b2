/*
 * Builds the row shown for each caller waiting in the operator console queue, binding position,
 * name, optional detail and wait time to ConsoleWaitingCallerViewModel properties. Styles and
 * colours come from FindResource, which checks this view's resources before the application's.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Softphone.Shared.ViewModels.OperatorConsole;

namespace Softphone.Desktop.Views;

/// <summary>
/// Operator Console view.
/// </summary>
public partial class ConsolePage : ContentView
{
    /// <summary>
    /// Row template for a caller waiting in the queue: position, name with optional detail, wait time.
    /// </summary>
    DataTemplate CreateWaitingCallerTemplate() => new DataTemplate(() =>
    {
        // The position column is fixed at 24 units, the name stack takes the remaining width, and
        // the wait column sizes to its text.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(24)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        // The factory lambda runs for every row the list creates, so each row gets its own labels
        // and repeats the resource lookups.
        var positionLabel = new Label();
        positionLabel.SetBinding(Label.TextProperty, nameof(ConsoleWaitingCallerViewModel.PositionLabel));
        positionLabel.Style = FindResource<Style>("BodySmall");
        SetSecondaryTextColor(positionLabel);
        grid.Add(positionLabel, 0);

        var nameStack = new VerticalStackLayout { Spacing = 0 };

        var nameLabel = new Label();
        nameLabel.SetBinding(Label.TextProperty, nameof(ConsoleWaitingCallerViewModel.DisplayName));
        nameLabel.Style = FindResource<Style>("BodySmall");
        nameStack.Add(nameLabel);

        var detailLabel = new Label();
        detailLabel.SetBinding(Label.TextProperty, nameof(ConsoleWaitingCallerViewModel.Detail));
        detailLabel.Style = FindResource<Style>("BodySmall");
        // Visibility binds to the same Detail property through the converter resource, so the
        // detail line follows Detail as it changes.
        detailLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(ConsoleWaitingCallerViewModel.Detail),
                converter: FindResource<IValueConverter>("StringNotNullOrEmptyConverter")));
        SetSecondaryTextColor(detailLabel);
        nameStack.Add(detailLabel);

        grid.Add(nameStack, 1);

        var waitLabel = new Label();
        waitLabel.SetBinding(Label.TextProperty, nameof(ConsoleWaitingCallerViewModel.WaitLabel));
        waitLabel.Style = FindResource<Style>("BodySmall");
        grid.Add(waitLabel, 2);

        return grid;
    });

    T? FindResource<T>(string key) where T : class
    {
        // A local entry of the wrong type returns null rather than falling through to the
        // application lookup.
        if (Resources.TryGetValue(key, out var local))
            return local as T;
        // Application.Current may be null; comparing with true turns that into false.
        if (Application.Current?.Resources.TryGetValue(key, out var shared) == true)
            return shared as T;
        return null;
    }

    /// <summary>
    /// If either colour key is missing, null is passed for that theme.
    /// </summary>
    void SetSecondaryTextColor(Label label) =>
        label.SetAppThemeColor(Label.TextColorProperty,
            FindResource<Color>("TextSecondary"),
            FindResource<Color>("TextSecondaryDark"));
}
