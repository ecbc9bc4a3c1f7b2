using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;
using Softphone.Mobile.Core.Resources;
using Softphone.Shared.Converters;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Card showing the audio being played: a title and subtitle, whether the
/// <see cref="Player"/> is playing and at which speed, and a download button. The speed and
/// download parts show only when their Show* flag is set. The player is read through its
/// IsPlaying and PlaybackSpeed properties.
/// </summary>
public class AudioPlayerView : ContentView
{
    public static readonly BindableProperty PlayerProperty =
        BindableProperty.Create(nameof(Player), typeof(object), typeof(AudioPlayerView),
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._grid.BindingContext = v);

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(AudioPlayerView),
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._title.Text = (string?)v);

    public static readonly BindableProperty SubtitleProperty =
        BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(AudioPlayerView),
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._subtitle.Text = (string?)v);

    public static readonly BindableProperty ShowSpeedControlProperty =
        BindableProperty.Create(nameof(ShowSpeedControl), typeof(bool), typeof(AudioPlayerView), false,
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._speed.IsVisible = (bool)v);

    /// <summary>
    /// Kept for the pages that set it; the speaker route is switched by the host page's own
    /// command, so the view has nothing to show for it.
    /// </summary>
    public static readonly BindableProperty ShowSpeakerControlProperty =
        BindableProperty.Create(nameof(ShowSpeakerControl), typeof(bool), typeof(AudioPlayerView), false);

    public static readonly BindableProperty ShowDownloadControlProperty =
        BindableProperty.Create(nameof(ShowDownloadControl), typeof(bool), typeof(AudioPlayerView), false,
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._download.IsVisible = (bool)v);

    public static readonly BindableProperty DownloadCommandProperty =
        BindableProperty.Create(nameof(DownloadCommand), typeof(ICommand), typeof(AudioPlayerView),
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._download.Command = (ICommand?)v);

    public object? Player { get => GetValue(PlayerProperty); set => SetValue(PlayerProperty, value); }
    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? Subtitle { get => (string?)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }
    public bool ShowSpeedControl { get => (bool)GetValue(ShowSpeedControlProperty); set => SetValue(ShowSpeedControlProperty, value); }
    public bool ShowSpeakerControl { get => (bool)GetValue(ShowSpeakerControlProperty); set => SetValue(ShowSpeakerControlProperty, value); }
    public bool ShowDownloadControl { get => (bool)GetValue(ShowDownloadControlProperty); set => SetValue(ShowDownloadControlProperty, value); }
    public ICommand? DownloadCommand { get => (ICommand?)GetValue(DownloadCommandProperty); set => SetValue(DownloadCommandProperty, value); }

    private readonly Label _title = new() { FontFamily = "OpenSansSemibold", FontSize = 15 };
    private readonly Label _subtitle = new() { FontSize = 13, LineBreakMode = LineBreakMode.TailTruncation };
    private readonly Label _speed = new() { FontSize = 13, VerticalOptions = LayoutOptions.Center, IsVisible = false };
    private readonly Image _state = new() { WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center };
    private readonly ImageButton _download = new()
    {
        WidthRequest = 36,
        HeightRequest = 36,
        Padding = new Thickness(6),
        BackgroundColor = Colors.Transparent,
        VerticalOptions = LayoutOptions.Center,
        IsVisible = false
    };

    private readonly Grid _grid;

    public AudioPlayerView()
    {
        _title.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        _subtitle.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        _speed.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        _download.Source = Icons.ToImageSource(Icons.Download);

        // The grid carries the player as its context, so these paths read the player.
        _state.SetBinding(Image.SourceProperty, new Binding("IsPlaying", converter: new BoolToPlayPauseIconConverter()));
        _speed.SetBinding(Label.TextProperty, new Binding("PlaybackSpeed", stringFormat: "{0}x"));

        _grid = new Grid
        {
            ColumnSpacing = 12,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        _grid.Add(_state, 0, 0);
        _grid.Add(new VerticalStackLayout { Spacing = 2, Children = { _title, _subtitle } }, 1, 0);
        _grid.Add(_speed, 2, 0);
        _grid.Add(_download, 3, 0);

        var border = new Border
        {
            Padding = new Thickness(16, 12),
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 12 },
            Content = _grid
        };
        border.SetDynamicResource(BackgroundColorProperty, "SurfaceElevated");
        border.SetDynamicResource(Border.StrokeProperty, "BorderSubtle");
        Content = border;
    }
}
