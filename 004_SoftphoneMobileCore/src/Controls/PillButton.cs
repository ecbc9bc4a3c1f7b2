namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Fully rounded button of the design system. <see cref="Kind"/> picks its colours from the
/// semantic colour resources; <see cref="IconSource"/> shows an icon before the text.
/// Text, Command and CommandParameter are the Button's own.
/// </summary>
public class PillButton : Button
{
    public static readonly BindableProperty KindProperty =
        BindableProperty.Create(nameof(Kind), typeof(PillButtonKind), typeof(PillButton), PillButtonKind.Primary,
            propertyChanged: static (b, _, _) => ((PillButton)b).ApplyKind());

    /// <summary>
    /// Passed to the Button's ImageSource, so a null source gives a text-only button.
    /// </summary>
    public static readonly BindableProperty IconSourceProperty =
        BindableProperty.Create(nameof(IconSource), typeof(ImageSource), typeof(PillButton),
            propertyChanged: static (b, _, v) => ((PillButton)b).ImageSource = (ImageSource?)v);

    public PillButtonKind Kind
    {
        get => (PillButtonKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public ImageSource? IconSource
    {
        get => (ImageSource?)GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }

    public PillButton()
    {
        CornerRadius = 22;
        MinimumHeightRequest = 44;
        Padding = new Thickness(20, 10);
        FontFamily = "OpenSansSemibold";
        ContentLayout = new ButtonContentLayout(ButtonContentLayout.ImagePosition.Left, 8);
        ApplyKind();
    }

    private void ApplyKind()
    {
        var (background, text) = Kind switch
        {
            PillButtonKind.Secondary => ("AccentSecondary", "AccentOnSecondary"),
            PillButtonKind.Success => ("Success", "TextOnAccent"),
            PillButtonKind.Danger => ("Danger", "TextOnAccent"),
            _ => ("AccentPrimary", "AccentOnPrimary"),
        };
        SetDynamicResource(BackgroundColorProperty, background);
        SetDynamicResource(TextColorProperty, text);
    }
}
