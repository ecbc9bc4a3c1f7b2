/*
 * Builds the visual part of a swipe action: a fixed-width column with an icon above a white label,
 * on a background whose resource depends on Kind. Text and IconSource go directly to the label and
 * the image. ApplyKind sets the background resource at construction and again whenever Kind
 * changes. The control runs no command of its own.
 */
namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Content of a swipe item: an icon over a short text on a background coloured by
/// <see cref="Kind"/>. The SwipeItemView around it runs the command.
/// </summary>
public class SwipeActionButton : ContentView
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(SwipeActionButton),
            propertyChanged: static (b, _, v) => ((SwipeActionButton)b)._label.Text = (string?)v);

    public static readonly BindableProperty IconSourceProperty =
        BindableProperty.Create(nameof(IconSource), typeof(ImageSource), typeof(SwipeActionButton),
            propertyChanged: static (b, _, v) => ((SwipeActionButton)b)._icon.Source = (ImageSource?)v);

    public static readonly BindableProperty KindProperty =
        BindableProperty.Create(nameof(Kind), typeof(SwipeActionKind), typeof(SwipeActionButton), SwipeActionKind.Primary,
            propertyChanged: static (b, _, _) => ((SwipeActionButton)b).ApplyKind());

    public string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public ImageSource? IconSource
    {
        get => (ImageSource?)GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }

    public SwipeActionKind Kind
    {
        get => (SwipeActionKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    private readonly Image _icon = new() { WidthRequest = 22, HeightRequest = 22, HorizontalOptions = LayoutOptions.Center };
    /// <summary>
    /// The text colour is fixed white, not a resource, so it stays the same across every Kind
    /// background and theme.
    /// </summary>
    private readonly Label _label = new() { FontSize = 12, TextColor = Colors.White, HorizontalOptions = LayoutOptions.Center };

    public SwipeActionButton()
    {
        // The fixed width of 80 gives each swipe action the same size, whatever the length of its
        // text.
        WidthRequest = 80;
        Content = new VerticalStackLayout
        {
            Spacing = 4,
            VerticalOptions = LayoutOptions.Center,
            Children = { _icon, _label }
        };
        // Primary is the default, so its changed callback never fires; without this call the
        // background would stay unset.
        ApplyKind();
    }

    private void ApplyKind()
    {
        // Success maps to the CallAccept resource rather than Success, and any other kind falls
        // back to AccentPrimary.
        SetDynamicResource(BackgroundColorProperty, Kind switch
        {
            SwipeActionKind.Success => "CallAccept",
            SwipeActionKind.Danger => "Danger",
            _ => "AccentPrimary",
        });
    }
}
