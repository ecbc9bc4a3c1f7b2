/*
 * Builds in code the visual tile for one console entry: a border whose stroke follows the lamp
 * state, holding a grid with the name, the extension and a third row. That row shows either a
 * status line or a call row with the peer and the duration. Every binding names a
 * ConsoleTileViewModel property, so the tile's BindingContext is expected to be that view model.
 * Tap, drag and drop gestures go to page handlers, and drag and drop are switched on only while
 * IsEditing is true. Resources are looked up first in the page's own dictionary, then in the
 * application's.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Softphone.Shared.ViewModels.OperatorConsole;

namespace Softphone.Desktop.Views;

public partial class ConsolePage : ContentView
{
    private View BuildTileView()
    {
        var tile = new Border
        {
            Style = (Style)FindTileResource("TileBorderStyle"),
        };
        // The border colour is derived from Lamp through the LampToStroke converter, so lamp
        // changes recolour the outline without rebuilding the tile.
        tile.SetBinding(Border.StrokeProperty, new Binding(
            nameof(ConsoleTileViewModel.Lamp),
            converter: (IValueConverter)FindTileResource("LampToStroke")));

        var tap = new TapGestureRecognizer();
        tap.Tapped += OnTileTapped;
        tile.GestureRecognizers.Add(tap);

        var drag = new DragGestureRecognizer();
        // Binding CanDrag and AllowDrop to the same flag means tiles can be dragged and can
        // receive drops only in edit mode.
        drag.SetBinding(DragGestureRecognizer.CanDragProperty, nameof(ConsoleTileViewModel.IsEditing));
        drag.DragStarting += OnTileDragStarting;
        tile.GestureRecognizers.Add(drag);

        var drop = new DropGestureRecognizer();
        drop.SetBinding(DropGestureRecognizer.AllowDropProperty, nameof(ConsoleTileViewModel.IsEditing));
        drop.Drop += OnTileDrop;
        tile.GestureRecognizers.Add(drop);

        var grid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 2,
        };

        var nameLabel = new Label
        {
            Style = (Style)FindTileResource("TitleSmall"),
            LineBreakMode = LineBreakMode.TailTruncation,
        };
        nameLabel.SetBinding(Label.TextProperty, nameof(ConsoleTileViewModel.DisplayName));
        grid.Add(nameLabel, 0, 0);

        var extensionLabel = new Label
        {
            Style = (Style)FindTileResource("BodySmall"),
            LineBreakMode = LineBreakMode.TailTruncation,
        };
        extensionLabel.SetBinding(Label.TextProperty, nameof(ConsoleTileViewModel.ExtensionNumber));
        ApplySecondaryTextColor(extensionLabel);
        grid.Add(extensionLabel, 0, 1);

        var statusLabel = new Label
        {
            Style = (Style)FindTileResource("BodySmall"),
        };
        statusLabel.SetBinding(Label.TextProperty, nameof(ConsoleTileViewModel.StatusLabel));
        // The status line uses the inverted HasCall, the opposite of the call row's visibility.
        statusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(
            nameof(ConsoleTileViewModel.HasCall),
            converter: (IValueConverter)FindTileResource("InvertedBoolConverter")));
        ApplySecondaryTextColor(statusLabel);
        grid.Add(statusLabel, 0, 2);

        var callRow = new HorizontalStackLayout
        {
            Spacing = 6,
        };
        callRow.SetBinding(VisualElement.IsVisibleProperty, nameof(ConsoleTileViewModel.HasCall));

        var peerLabel = new Label
        {
            Style = (Style)FindTileResource("BodySmall"),
            LineBreakMode = LineBreakMode.TailTruncation,
            MaximumWidthRequest = 80,
        };
        peerLabel.SetBinding(Label.TextProperty, nameof(ConsoleTileViewModel.PeerLabel));
        callRow.Children.Add(peerLabel);

        var durationLabel = new Label
        {
            Style = (Style)FindTileResource("BodySmall"),
        };
        durationLabel.SetBinding(Label.TextProperty, nameof(ConsoleTileViewModel.Duration));
        callRow.Children.Add(durationLabel);

        // This shares row 2 with statusLabel, and the opposing HasCall bindings keep just one of
        // the two visible at a time.
        grid.Add(callRow, 0, 2);

        tile.Content = grid;
        return tile;
    }

    private void ApplySecondaryTextColor(Label label)
    {
        // Registers both colours so the label switches between them when the app theme changes
        // between light and dark.
        label.SetAppThemeColor(
            Label.TextColorProperty,
            (Color)FindTileResource("TextSecondary"),
            (Color)FindTileResource("TextSecondaryDark"));
    }

    /// <summary>
    /// A key missing from the page's resources falls back to the application dictionary, and a key
    /// absent from both makes the indexer fail.
    /// </summary>
    private object FindTileResource(string key) =>
        Resources.TryGetValue(key, out var value) ? value : Application.Current!.Resources[key];
}
