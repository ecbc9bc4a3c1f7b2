/*
 * A titled, rounded panel built from a ControlTemplate. The template binds its title label to the
 * Card's Title and HasTitle through TemplatedParent, and a ContentPresenter places the Card's own
 * Content below the title.
 */
namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Rounded surface holding one section of a page, with an optional <see cref="Title"/> above its
/// content. The title row is hidden while the title is empty.
/// </summary>
public class Card : ContentView
{
    /// <summary>
    /// HasTitle is a computed property, not a bindable one. Raising its change here is what makes
    /// the template's IsVisible binding read it again whenever Title changes.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(Card),
            propertyChanged: static (b, _, _) => ((Card)b).OnPropertyChanged(nameof(HasTitle)));

    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// Whitespace counts as empty, so a title of "  " keeps the title row hidden.
    /// </summary>
    public bool HasTitle => !string.IsNullOrWhiteSpace(Title);

    public Card()
    {
        // The ContentPresenter shows whatever the page sets as this card's Content, inside the
        // bordered stack and under the title.
        ControlTemplate = new ControlTemplate(() =>
        {
            var title = new Label { FontFamily = "OpenSansSemibold", FontSize = 15 };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: RelativeBindingSource.TemplatedParent));
            title.SetBinding(IsVisibleProperty, new Binding(nameof(HasTitle), source: RelativeBindingSource.TemplatedParent));
            title.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

            var border = new Border
            {
                Padding = new Thickness(16),
                StrokeThickness = 1,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 12 },
                Content = new VerticalStackLayout { Spacing = 12, Children = { title, new ContentPresenter() } }
            };
            border.SetDynamicResource(BackgroundColorProperty, "SurfaceElevated");
            border.SetDynamicResource(Border.StrokeProperty, "BorderSubtle");
            return border;
        });
    }
}
