/*
 * Builds each listed mobile page, and the branded shell, with no platform behind them, and checks
 * that every page ends up with content and with the view model it was given as binding context.
 * The constructor prepares what the XAML needs at build time: a dispatcher that runs work inline,
 * an Application whose resources merge the style dictionaries and register converters under the
 * keys the pages use, and an iOS device. View models are wired by hand from the SharedHost's
 * services plus small in-class implementations of the audio player and the permission prompts.
 * Dispose clears Application.Current and the device before the host.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Softphone.Mobile.Core.Converters;
using Softphone.Mobile.Core.Resources.Styles;
using Softphone.Mobile.Core.Services;
using Softphone.Mobile.Core.ViewModels;
using Softphone.Mobile.Core.ViewModels.Voicemail;
using Softphone.Mobile.Core.Views;
using Softphone.Shared.Converters;
using Softphone.Shared.Data;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Crm;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;
using Softphone.Tests.Shared;

namespace Softphone.Tests.MobileCore;

/// <summary>
/// Each 004 page that builds today, made with the services it asks for, over the app's resource
/// dictionaries and converters as App.xaml merges them.
/// </summary>
[Collection(DeviceCollection.Name)]
public sealed class PagesTests : IDisposable
{
    private readonly SharedHost _host = new();
    private readonly HandsetContacts _handset = new();
    private readonly DeviceStandIn _device = new(DevicePlatform.iOS);

    public PagesTests()
    {
        // Set first, so that anything dispatched while pages are built runs on this thread.
        DispatcherProvider.SetCurrent(new InlineDispatcher());
        var app = new Application();
        // Pages resolve styles and converters from Application.Current's resources, so a key
        // missing here would make a page's XAML fail to load.
        foreach (var dictionary in new ResourceDictionary[] { new SemanticColors(), new Typography(), new Spacing(), new Shapes(), new Elevation(), new ControlStyles() })
            app.Resources.MergedDictionaries.Add(dictionary);
        // This converter comes from the desktop converters namespace but is registered under the
        // key the mobile pages use.
        app.Resources.Add("InvertedBoolConverter", new Softphone.Desktop.Converters.InvertedBoolConverter());
        app.Resources.Add("CountToBoolConverter", new CountToBoolConverter());
        app.Resources.Add("IsNotNullConverter", new IsNotNullConverter());
        app.Resources.Add("StringNotNullOrEmptyConverter", new StringNotNullOrEmptyConverter());
        // Assigned only after the resources are filled, so pages built later find them all through
        // Application.Current.
        Application.Current = app;
    }

    public void Dispose()
    {
        // Cleared first so that no later test in the collection sees this test's application and
        // its resources.
        Application.Current = null;
        _device.Dispose();
        _host.Dispose();
    }

    /// <summary>
    /// Each call makes a new playback service over the silent NoAudio player.
    /// </summary>
    private MediaPlaybackService Player() => new(new NoAudio(), voicemailService: null!);

    /// <summary>
    /// Each name becomes one theory case and is matched by name in the switch below.
    /// </summary>
    public static TheoryData<string> Pages => new()
    {
        nameof(AddContactPage), nameof(AudioPickerPage), nameof(CallTranscriptPage), nameof(CrmIntegrationPage),
        nameof(PermissionsRequiredPage), nameof(TransferPickerPage), nameof(VoicemailSettingsPage)
    };

    [Theory]
    [MemberData(nameof(Pages))]
    public void PageBuildsWithTheServicesItAsksFor(string name)
    {
        // Each case builds its view model with the dependencies that model's constructor asks for.
        // The call transcript service gets an HttpClient whose handler is the host's Portal and
        // whose base address is the host URL. The transfer picker's preload service is built here
        // without a refresh. A name with no case throws, so a name added to Pages without a
        // matching case fails the test.
        ContentPage page = name switch
        {
            nameof(AddContactPage) => new AddContactPage(new AddContactViewModel(NullLogger<AddContactViewModel>.Instance,
                _host.Get<ISharedAddressBookService>(), _handset, _host.Get<ITokenManager>(), new LocalizationService())),
            nameof(AudioPickerPage) => new AudioPickerPage(new AudioPickerViewModel(NullLogger<AudioPickerViewModel>.Instance,
                _host.Get<IApiClient>(), Player())),
            nameof(CallTranscriptPage) => new CallTranscriptPage(new CallTranscriptViewModel(
                new CallHistoryApiService(new HttpClient(_host.Portal) { BaseAddress = new Uri(SharedHost.BaseUrl) }))),
            nameof(CrmIntegrationPage) => new CrmIntegrationPage(new CrmIntegrationViewModel(
                new CrmService(_host.Get<IApiClient>(), new BrowserService()))),
            nameof(PermissionsRequiredPage) => new PermissionsRequiredPage(new PermissionsRequiredViewModel(
                new PermissionPrompts(), new LocalizationService(), NullLogger<PermissionsRequiredViewModel>.Instance)),
            nameof(TransferPickerPage) => new TransferPickerPage(new TransferPickerViewModel(NullLogger<TransferPickerViewModel>.Instance,
                _host.Get<ISharedAddressBookService>(), new ContactsPreloadService(_handset, _host.Get<IDbContextFactory<LocalDbContext>>(),
                    _host.Get<IDbInitializationService>(), NullLogger<ContactsPreloadService>.Instance), _host.Get<ITokenManager>())),
            nameof(VoicemailSettingsPage) => new VoicemailSettingsPage(new VoicemailSettingsViewModel(
                NullLogger<VoicemailSettingsViewModel>.Instance, _host.Get<IApiClient>(), Player())),
            _ => throw new ArgumentOutOfRangeException(nameof(name))
        };

        // Non-null content shows the XAML loaded, and a non-null BindingContext shows the page
        // took its view model.
        Assert.NotNull(page.Content);
        Assert.NotNull(page.BindingContext);
    }

    [Fact]
    public void BrandedShellBuildsWithItsViewModel() =>
        Assert.NotNull(new Softphone.Mobile.Core.Views.Shells.BrandedShell { BindingContext = new MainViewModel(NullLogger<MainViewModel>.Instance,
            new SipService(_host.Get<ISipAccountService>(), new(), new(null!), new Softphone.Shared.Services.Codecs.CodecRegistry()), _host.Get<ISipAccountService>()) }.FlyoutHeader);

    /// <summary>Runs dispatched work at once on the calling thread (there is no UI thread here).</summary>
    private sealed class InlineDispatcher : IDispatcherProvider, IDispatcher
    {
        /// <summary>
        /// Returns itself for any thread, so every dispatch lands here.
        /// </summary>
        public IDispatcher? GetForCurrentThread() => this;
        /// <summary>
        /// False tells callers they may run work directly, without dispatching.
        /// </summary>
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        /// <summary>
        /// The delay is ignored, so delayed work also runs at once.
        /// </summary>
        public bool DispatchDelayed(TimeSpan delay, Action action) { action(); return true; }
        /// <summary>
        /// Timers are not supported; a page that creates a dispatcher timer would throw here.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }

    /// <summary>Stands in for the platform's permission prompts, which a mobile head hands in.</summary>
    private sealed class PermissionPrompts : IStartupPermissionService
    {
        /// <summary>
        /// Reports the microphone as granted and notifications as unknown; each later request
        /// answers Granted.
        /// </summary>
        public Task<AppPermissionState> GetStatusAsync() =>
            Task.FromResult(new AppPermissionState(AppPermissionStatus.Granted, AppPermissionStatus.Unknown));
        public Task<AppPermissionStatus> RequestMicrophoneAsync() => Task.FromResult(AppPermissionStatus.Granted);
        public Task<AppPermissionStatus> RequestNotificationsAsync() => Task.FromResult(AppPermissionStatus.Granted);
        public void OpenAppSettings() { }
        public void OpenNotificationSettings() { }
    }

    /// <summary>Stands in for the platform audio player; these pages only need one to exist.</summary>
    private sealed class NoAudio : IAudioPlayerService
    {
        /// <summary>
        /// Every property reports a stopped, empty track that plays on the speaker.
        /// </summary>
        public double CurrentPosition => 0;
        public double Duration => 0;
        public bool IsPlaying => false;
        public bool IsSpeakerOutput => true;
        /// <summary>
        /// Subscriptions are dropped, so these events never fire.
        /// </summary>
        public event EventHandler<double>? PositionChanged { add { } remove { } }
        public event EventHandler? PlaybackCompleted { add { } remove { } }
        public Task LoadAudioAsync(string url) => Task.CompletedTask;
        public void Play() { }
        public void Pause() { }
        public void Stop() { }
        public void Seek(double positionSeconds) { }
        public void SetSpeakerOutput(bool useSpeaker) { }
        public void Dispose() { }
    }
}
