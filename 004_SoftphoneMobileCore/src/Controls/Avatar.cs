/*
 * A round avatar: an image centred on a circular Border, with a small Ellipse badge placed over
 * the bottom-right corner in the same grid cell. ApplySize is where all the sizes come from. It
 * turns the AvatarSize value into the control's diameter, the circle's corner radius and the image
 * size, and it runs in the constructor and on every Size change. The other properties write
 * straight into the image, the circle and the badge.
 */
using Microsoft.Maui.Controls.Shapes;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Round image (usually an icon) on a tinted circle, with an optional status badge at the
/// bottom right.
/// </summary>
public class Avatar : ContentView
{
    /// <summary>
    /// Every change to Size goes through ApplySize, so the diameter, the corner radius and the
    /// image size stay consistent with each other.
    /// </summary>
    public static readonly BindableProperty SizeProperty =
        BindableProperty.Create(nameof(Size), typeof(AvatarSize), typeof(Avatar), AvatarSize.Medium,
            propertyChanged: static (b, _, _) => ((Avatar)b).ApplySize());

    public static readonly BindableProperty ImageSourceProperty =
        BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(Avatar),
            propertyChanged: static (b, _, v) => ((Avatar)b)._image.Source = (ImageSource?)v);

    /// <summary>
    /// A tint replaces the AccentSecondary colour the constructor gives the circle.
    /// </summary>
    public static readonly BindableProperty BackgroundTintProperty =
        BindableProperty.Create(nameof(BackgroundTint), typeof(Color), typeof(Avatar),
            propertyChanged: static (b, _, v) => ((Avatar)b)._circle.BackgroundColor = (Color?)v);

    public static readonly BindableProperty ShowBadgeProperty =
        BindableProperty.Create(nameof(ShowBadge), typeof(bool), typeof(Avatar), false,
            propertyChanged: static (b, _, v) => ((Avatar)b)._badge.IsVisible = (bool)v);

    public static readonly BindableProperty BadgeColorProperty =
        BindableProperty.Create(nameof(BadgeColor), typeof(Color), typeof(Avatar),
            propertyChanged: static (b, _, v) => ((Avatar)b)._badge.Fill = (Color?)v);

    public AvatarSize Size
    {
        get => (AvatarSize)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public ImageSource? ImageSource
    {
        get => (ImageSource?)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public Color? BackgroundTint
    {
        get => (Color?)GetValue(BackgroundTintProperty);
        set => SetValue(BackgroundTintProperty, value);
    }

    public bool ShowBadge
    {
        get => (bool)GetValue(ShowBadgeProperty);
        set => SetValue(ShowBadgeProperty, value);
    }

    public Color? BadgeColor
    {
        get => (Color?)GetValue(BadgeColorProperty);
        set => SetValue(BadgeColorProperty, value);
    }

    private readonly Image _image = new() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
    private readonly Border _circle;
    /// <summary>
    /// The badge is 12 units across with a white 2-unit ring. End alignment on both axes places it
    /// in the bottom-right corner of the avatar's square.
    /// </summary>
    private readonly Ellipse _badge = new()
    {
        WidthRequest = 12,
        HeightRequest = 12,
        StrokeThickness = 2,
        Stroke = Colors.White,
        HorizontalOptions = LayoutOptions.End,
        VerticalOptions = LayoutOptions.End,
        IsVisible = false
    };

    public Avatar()
    {
        _circle = new Border { StrokeThickness = 0, Content = _image };
        _circle.SetDynamicResource(BackgroundColorProperty, "AccentSecondary");
        Content = new Grid { Children = { _circle, _badge } };
        // Run once here because the default Medium size never triggers the Size callback.
        ApplySize();
    }

    private void ApplySize()
    {
        // Small gives 32, Large gives 64, and Medium or any other value gives 44. Half the
        // diameter is then used both as the corner radius, which makes the square a circle, and as
        // the image size. For Large, that is a radius of 32 and a 32×32 image.
        var diameter = Size switch
        {
            AvatarSize.Small => 32d,
            AvatarSize.Large => 64d,
            _ => 44d,
        };
        WidthRequest = HeightRequest = diameter;
        _circle.StrokeShape = new RoundRectangle { CornerRadius = diameter / 2 };
        _image.WidthRequest = _image.HeightRequest = diameter / 2;
    }
}
