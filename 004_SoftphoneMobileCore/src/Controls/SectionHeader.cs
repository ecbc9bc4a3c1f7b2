/*
 * Shows a heading as one label whose text follows Title and whose colour comes from the TextMuted
 * resource.
 */
namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Heading over a group of list rows (e.g. "Today").
/// </summary>
public class SectionHeader : ContentView
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(SectionHeader),
            propertyChanged: static (b, _, v) => ((SectionHeader)b)._label.Text = (string?)v);

    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    private readonly Label _label = new() { FontFamily = "OpenSansSemibold", FontSize = 13 };

    public SectionHeader()
    {
        Padding = new Thickness(16, 12, 16, 4);
        // A dynamic resource keeps the colour tied to the current resources, so it follows theme
        // changes.
        _label.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        Content = _label;
    }
}
