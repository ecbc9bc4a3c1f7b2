/*
 * Factory methods for the pieces the form controls share. Caption and Hint return labels that
 * start hidden, for their owners to show once they have text. Frame wraps an input view in a
 * rounded border coloured by the SurfaceInput and BorderSubtle resources.
 */
using Microsoft.Maui.Controls.Shapes;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// The caption, hint and input frame shared by <see cref="FormField"/>, <see cref="FormEditor"/>
/// and <see cref="FormPicker"/>.
/// </summary>
internal static class FormParts
{
    /// <summary>
    /// Each call returns a new label, so every form control owns its own caption.
    /// </summary>
    public static Label Caption()
    {
        var label = new Label { FontFamily = "OpenSansSemibold", FontSize = 14, IsVisible = false };
        label.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        return label;
    }

    public static Label Hint()
    {
        var label = new Label { FontSize = 12, IsVisible = false };
        label.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        return label;
    }

    /// <summary>
    /// The padding is 12 units left and right and 2 units top and bottom. The input view becomes
    /// the border's only content.
    /// </summary>
    public static Border Frame(View input)
    {
        var border = new Border
        {
            Padding = new Thickness(12, 2),
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 10 },
            Content = input
        };
        border.SetDynamicResource(VisualElement.BackgroundColorProperty, "SurfaceInput");
        border.SetDynamicResource(Border.StrokeProperty, "BorderSubtle");
        return border;
    }
}
