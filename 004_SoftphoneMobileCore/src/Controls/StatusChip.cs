/*
 * Draws a status as a rounded Border holding an optional dot and a label. Text and ShowDot go
 * straight to those children. Kind picks a pair of background and foreground resources, and
 * ApplyKind sets that pair on the border, label and dot together. The constructor creates the
 * border before calling ApplyKind, because ApplyKind writes to it.
 */
using Microsoft.Maui.Controls.Shapes;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Small rounded label showing a status, tinted by <see cref="Kind"/>, with an optional dot
/// before the text.
/// </summary>
public class StatusChip : ContentView
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(StatusChip),
            propertyChanged: static (b, _, v) => ((StatusChip)b)._label.Text = (string?)v);

    public static readonly BindableProperty KindProperty =
        BindableProperty.Create(nameof(Kind), typeof(StatusChipKind), typeof(StatusChip), StatusChipKind.Neutral,
            propertyChanged: static (b, _, _) => ((StatusChip)b).ApplyKind());

    /// <summary>
    /// The dot starts hidden to match this false default, because the changed callback runs only
    /// when the value changes.
    /// </summary>
    public static readonly BindableProperty ShowDotProperty =
        BindableProperty.Create(nameof(ShowDot), typeof(bool), typeof(StatusChip), false,
            propertyChanged: static (b, _, v) => ((StatusChip)b)._dot.IsVisible = (bool)v);

    public string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public StatusChipKind Kind
    {
        get => (StatusChipKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public bool ShowDot
    {
        get => (bool)GetValue(ShowDotProperty);
        set => SetValue(ShowDotProperty, value);
    }

    private readonly Label _label = new() { FontSize = 13, VerticalOptions = LayoutOptions.Center };
    private readonly Ellipse _dot = new() { WidthRequest = 8, HeightRequest = 8, VerticalOptions = LayoutOptions.Center, IsVisible = false };
    /// <summary>
    /// Assigned in the constructor because a field initializer cannot refer to _dot and _label.
    /// </summary>
    private readonly Border _border;

    public StatusChip()
    {
        // Start alignment keeps the chip as wide as its content instead of stretching across its
        // parent.
        HorizontalOptions = LayoutOptions.Start;
        _border = new Border
        {
            Padding = new Thickness(10, 4),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 12 },
            Content = new HorizontalStackLayout { Spacing = 6, Children = { _dot, _label } }
        };
        Content = _border;
        // Needed because Neutral is the default and its changed callback never fires for it.
        ApplyKind();
    }

    private void ApplyKind()
    {
        // Any kind other than Success or Danger, Neutral included, uses the muted surface with
        // secondary text.
        var (background, foreground) = Kind switch
        {
            StatusChipKind.Success => ("SuccessMuted", "Success"),
            StatusChipKind.Danger => ("DangerMuted", "Danger"),
            _ => ("SurfaceMuted", "TextSecondary"),
        };
        _border.SetDynamicResource(BackgroundColorProperty, background);
        _label.SetDynamicResource(Label.TextColorProperty, foreground);
        // The dot takes the text colour; for example, Danger gives a DangerMuted background with
        // Danger text and dot.
        _dot.SetDynamicResource(Shape.FillProperty, foreground);
    }
}
