/*
 * A playback card that controls a MediaPlaybackService assigned through Player. Clicks on the
 * buttons become async calls on that service: play or pause, a skip of SkipStep, the speed cycle,
 * and the speaker toggle. The service's state and progress events update the play icon, the
 * progress bar and the time label. Those updates are posted through the view's Dispatcher.
 * OnPlayerChanged moves the two event subscriptions from the old player to the new one whenever
 * Player changes. Every handler does nothing while Player is null.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;
using Softphone.Mobile.Core.Resources;
using Softphone.Shared.Services;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Card that drives the app's <see cref="MediaPlaybackService"/>: title and subtitle of what is
/// playing, progress with elapsed and total time, skip back/forward 15 seconds and play/pause.
/// The speed (1.0x → 1.5x → 2.0x → 1.0x), speaker and download buttons show only when their
/// Show* flag is set; download runs <see cref="DownloadCommand"/>.
/// </summary>
public class AudioPlayerView : ContentView
{
    /// <summary>
    /// The same 15-second step is used for both skip directions.
    /// </summary>
    private static readonly TimeSpan SkipStep = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Goes through OnPlayerChanged, so event handlers never stay attached to a player that has
    /// been replaced.
    /// </summary>
    public static readonly BindableProperty PlayerProperty =
        BindableProperty.Create(nameof(Player), typeof(MediaPlaybackService), typeof(AudioPlayerView),
            propertyChanged: static (b, o, n) => ((AudioPlayerView)b).OnPlayerChanged((MediaPlaybackService?)o, (MediaPlaybackService?)n));

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(AudioPlayerView),
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._title.Text = (string?)v);

    public static readonly BindableProperty SubtitleProperty =
        BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(AudioPlayerView),
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._subtitle.Text = (string?)v);

    /// <summary>
    /// The optional buttons start hidden: _speed in its initializer, and _speaker and _download in
    /// the constructor. These Show* callbacks run only when a value changes from the default false,
    /// so they cannot do the initial hiding.
    /// </summary>
    public static readonly BindableProperty ShowSpeedControlProperty =
        BindableProperty.Create(nameof(ShowSpeedControl), typeof(bool), typeof(AudioPlayerView), false,
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._speed.IsVisible = (bool)v);

    public static readonly BindableProperty ShowSpeakerControlProperty =
        BindableProperty.Create(nameof(ShowSpeakerControl), typeof(bool), typeof(AudioPlayerView), false,
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._speaker.IsVisible = (bool)v);

    public static readonly BindableProperty ShowDownloadControlProperty =
        BindableProperty.Create(nameof(ShowDownloadControl), typeof(bool), typeof(AudioPlayerView), false,
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._download.IsVisible = (bool)v);

    /// <summary>
    /// Forwards the command to the download button as it is. The card itself never runs it.
    /// </summary>
    public static readonly BindableProperty DownloadCommandProperty =
        BindableProperty.Create(nameof(DownloadCommand), typeof(ICommand), typeof(AudioPlayerView),
            propertyChanged: static (b, _, v) => ((AudioPlayerView)b)._download.Command = (ICommand?)v);

    public MediaPlaybackService? Player { get => (MediaPlaybackService?)GetValue(PlayerProperty); set => SetValue(PlayerProperty, value); }
    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? Subtitle { get => (string?)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }
    public bool ShowSpeedControl { get => (bool)GetValue(ShowSpeedControlProperty); set => SetValue(ShowSpeedControlProperty, value); }
    public bool ShowSpeakerControl { get => (bool)GetValue(ShowSpeakerControlProperty); set => SetValue(ShowSpeakerControlProperty, value); }
    public bool ShowDownloadControl { get => (bool)GetValue(ShowDownloadControlProperty); set => SetValue(ShowDownloadControlProperty, value); }
    public ICommand? DownloadCommand { get => (ICommand?)GetValue(DownloadCommandProperty); set => SetValue(DownloadCommandProperty, value); }

    private readonly Label _title = new() { FontFamily = "OpenSansSemibold", FontSize = 15 };
    private readonly Label _subtitle = new() { FontSize = 13, LineBreakMode = LineBreakMode.TailTruncation };
    private readonly Label _time = new() { FontSize = 12, HorizontalOptions = LayoutOptions.End };
    private readonly ProgressBar _progress = new();
    private readonly InlinePlayButton _playPause = new();
    private readonly ImageButton _back = SmallButton(Icons.SkipBackward);
    private readonly ImageButton _forward = SmallButton(Icons.SkipForward);
    private readonly ImageButton _speaker = SmallButton(Icons.Speaker);
    private readonly ImageButton _download = SmallButton(Icons.Download);
    private readonly Button _speed = new() { Text = "1.0x", FontSize = 13, Padding = new Thickness(8, 0), BackgroundColor = Colors.Transparent, IsVisible = false };
    /// <summary>
    /// The view's own record of the speaker route. It starts at true, is flipped on each click, and
    /// decides which icon is shown. It is never read back from the player.
    /// </summary>
    private bool _speakerOn = true;

    public AudioPlayerView()
    {
        _title.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        _subtitle.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        _time.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        _speed.SetDynamicResource(Button.TextColorProperty, "AccentPrimary");
        _progress.SetDynamicResource(ProgressBar.ProgressColorProperty, "AccentPrimary");
        _speaker.IsVisible = false;
        _download.IsVisible = false;

        // Chooses pause or play from the player's current IsPlaying. The button's icon is not
        // changed here; it follows OnPlaybackStateChanged when the player reports its new state.
        _playPause.Clicked += async (_, _) =>
        {
            if (Player is null) return;
            if (Player.IsPlaying) await Player.PauseAsync();
            else await Player.PlayAsync();
        };
        _back.Clicked += async (_, _) => { if (Player is not null) await Player.SkipBackwardAsync(SkipStep); };
        _forward.Clicked += async (_, _) => { if (Player is not null) await Player.SkipForwardAsync(SkipStep); };
        _speed.Clicked += async (_, _) =>
        {
            if (Player is null) return;
            // The speed cycles 1.0 → 1.5 → 2.0 → 1.0. Any value other than 1.0 or 1.5, including
            // 2.0, goes back to 1.0. After the await, the label is written from the player's
            // PlaybackSpeed in "0.0" format, so 1.5 shows as "1.5x".
            await Player.SetPlaybackSpeedAsync(Player.PlaybackSpeed switch { 1.0 => 1.5, 1.5 => 2.0, _ => 1.0 });
            _speed.Text = $"{Player.PlaybackSpeed:0.0}x";
        };
        _speaker.Clicked += (_, _) =>
        {
            if (Player is null) return;
            // The flag is flipped first, and the same new value is then passed to the player and
            // used to choose the icon.
            _speakerOn = !_speakerOn;
            Player.SetSpeakerOutput(_speakerOn);
            _speaker.Source = Icons.ToImageSource(_speakerOn ? Icons.Speaker : Icons.SpeakerOff);
        };

        // The star column holds the title and subtitle. The three auto columns hold speed, speaker
        // and download, and a hidden button takes no width.
        var header = new Grid
        {
            ColumnSpacing = 8,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        header.Add(new VerticalStackLayout { Spacing = 2, Children = { _title, _subtitle } }, 0, 0);
        header.Add(_speed, 1, 0);
        header.Add(_speaker, 2, 0);
        header.Add(_download, 3, 0);

        var controls = new HorizontalStackLayout
        {
            Spacing = 16,
            HorizontalOptions = LayoutOptions.Center,
            Children = { _back, _playPause, _forward }
        };

        var border = new Border
        {
            Padding = new Thickness(16, 12),
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 12 },
            Content = new VerticalStackLayout { Spacing = 8, Children = { header, _progress, _time, controls } }
        };
        border.SetDynamicResource(BackgroundColorProperty, "SurfaceElevated");
        border.SetDynamicResource(Border.StrokeProperty, "BorderSubtle");
        Content = border;
    }

    /// <summary>
    /// The old player is detached first so its events stop reaching this card. The new player's
    /// IsPlaying state and speed are then copied in straight away. Progress and time are not
    /// touched here; they update on the new player's first progress event.
    /// </summary>
    private void OnPlayerChanged(MediaPlaybackService? oldPlayer, MediaPlaybackService? newPlayer)
    {
        if (oldPlayer is not null)
        {
            oldPlayer.PlaybackStateChanged -= OnPlaybackStateChanged;
            oldPlayer.PlaybackProgressChanged -= OnPlaybackProgressChanged;
        }
        if (newPlayer is not null)
        {
            newPlayer.PlaybackStateChanged += OnPlaybackStateChanged;
            newPlayer.PlaybackProgressChanged += OnPlaybackProgressChanged;
            _playPause.IsPlaying = newPlayer.IsPlaying;
            _speed.Text = $"{newPlayer.PlaybackSpeed:0.0}x";
        }
    }

    /// <summary>
    /// The event can arrive on any thread. Dispatching runs the icon change on the view's
    /// dispatcher, and only the Playing state shows the pause icon.
    /// </summary>
    private void OnPlaybackStateChanged(object? sender, PlaybackStateChangedEventArgs e) =>
        Dispatcher.Dispatch(() => _playPause.IsPlaying = e.State == PlaybackState.Playing);

    /// <summary>
    /// Progress goes straight to the ProgressBar, which expects a fraction from 0 to 1. The m\:ss
    /// format shows the minutes component and two-digit seconds: a position of 75 s and a duration
    /// of 185 s read "1:15 / 3:05", and any hours part is not shown.
    /// </summary>
    private void OnPlaybackProgressChanged(object? sender, PlaybackProgressEventArgs e) =>
        Dispatcher.Dispatch(() =>
        {
            _progress.Progress = e.Progress;
            _time.Text = $"{e.Position:m\\:ss} / {e.Duration:m\\:ss}";
        });

    /// <summary>
    /// Builds a 36×36 transparent icon button. With 6 units of padding on each side, the icon gets
    /// a 24×24 area.
    /// </summary>
    private static ImageButton SmallButton(string icon) => new()
    {
        Source = Icons.ToImageSource(icon),
        WidthRequest = 36,
        HeightRequest = 36,
        Padding = new Thickness(6),
        BackgroundColor = Colors.Transparent,
        VerticalOptions = LayoutOptions.Center
    };
}
