using Softphone.Mobile.Core.Resources;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Round play/pause button of a list row: shows the pause icon while <see cref="IsPlaying"/>
/// and the play icon otherwise. Command and CommandParameter are the ImageButton's own.
/// </summary>
public class InlinePlayButton : ImageButton
{
    public static readonly BindableProperty IsPlayingProperty =
        BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(InlinePlayButton), false,
            propertyChanged: static (b, _, _) => ((InlinePlayButton)b).ApplyIcon());

    public bool IsPlaying
    {
        get => (bool)GetValue(IsPlayingProperty);
        set => SetValue(IsPlayingProperty, value);
    }

    public InlinePlayButton()
    {
        WidthRequest = 40;
        HeightRequest = 40;
        CornerRadius = 20;
        Padding = new Thickness(10);
        VerticalOptions = LayoutOptions.Center;
        SetDynamicResource(BackgroundColorProperty, "AccentSecondary");
        ApplyIcon();
    }

    private void ApplyIcon() => Source = Icons.ToImageSource(IsPlaying ? Icons.Pause : Icons.Play);
}
