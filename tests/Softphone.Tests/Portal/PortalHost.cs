/*
 * Starts the portal server as a child dotnet process on a port the OS picks and reads the bound
 * URL from its console output. It then builds a service container wired to that URL, with its own
 * SQLite database in a temporary folder. Tests resolve services through Get, send call events with
 * the agent key and sign the reception extension in. Restart builds a new container over the same
 * process and storage, and only the instance that launched the process kills it on dispose. The
 * nested classes record browser opens, read OAuth redirects without following them and load audio
 * from files.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Data;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Auth;
using Softphone.Shared.Services.Crm;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services.Logging;
using Softphone.Shared.Services.OperatorConsole;
using Softphone.Shared.ViewModels.OperatorConsole;
using Softphone.Tests.Shared;

namespace Softphone.Tests.Portal;

/// <summary>
/// The portal stand-in (stubs/PortalServer) started on a free port for one test, and the app's
/// services joined against it as the desktop MauiProgram joins them. Where MauiProgram registers a
/// platform piece that needs a MAUI host (storage, browser, web authenticator, audio player) a small
/// in-test one takes its place; so does the SIP domain lookup, so that the portal used is this stand-in.
/// </summary>
public sealed class PortalHost : IAsyncDisposable
{
    public static readonly Guid Reception = Guid.Parse("22222222-0000-0000-0000-000000000100");
    public static readonly Guid HeadOffice = Guid.Parse("11111111-1111-1111-1111-111111111111");
    /// <summary>
    /// Sent as X-Agent-Key on call events; the server must accept this value for PostCallEventAsync
    /// to succeed.
    /// </summary>
    public const string AgentKey = "local-agent-key";

    /// <summary>
    /// The child server process. Instances made by Restart share it, so ending it is left to the
    /// instance that started it.
    /// </summary>
    private readonly Process _server;
    /// <summary>
    /// A new temp folder per instance holds the SQLite file, so a restarted instance starts with an
    /// empty local database and carries over only Storage.
    /// </summary>
    private readonly string _dir;

    public string BaseUrl { get; }
    /// <summary>
    /// Handed on to Restart instances, so whatever the services saved there survives a restart.
    /// </summary>
    public InMemoryStorage Storage { get; }
    /// <summary>
    /// Browser and Player are created per instance, so a restarted host starts with an empty Opened
    /// list and nothing loaded.
    /// </summary>
    public RecordingBrowser Browser { get; } = new();
    public FakePlayer Player { get; } = new();
    public ServiceProvider Services { get; }

    private PortalHost(Process server, string baseUrl, InMemoryStorage storage)
    {
        _server = server;
        BaseUrl = baseUrl;
        Storage = storage;
        // A fresh GUID in the name keeps hosts running in parallel from sharing a database file.
        _dir = Path.Combine(Path.GetTempPath(), "softphone-portal-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_dir);
        // Join runs last because it reads BaseUrl, Storage, Browser, Player and _dir, all set
        // above.
        Services = Join();
    }

    /// <summary>Starts a fresh portal stand-in and joins the services to it.</summary>
    public static async Task<PortalHost> StartAsync(InMemoryStorage? storage = null)
    {
        var (server, url) = await StartServerAsync();
        // A null argument gets a new empty storage, so each test starts with nothing saved unless
        // it passes storage in.
        return new PortalHost(server, url, storage ?? new InMemoryStorage());
    }

    /// <summary>
    /// The app restarted against the same portal: new services over the same storage.
    /// </summary>
    public PortalHost Restart() => new(_server, BaseUrl, Storage) { _sharesServer = true };

    private bool _sharesServer;

    /// <summary>
    /// GetRequiredService throws if the type is not registered, so a missing registration fails the
    /// test at resolution.
    /// </summary>
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Signs extension 100 (Reception) in, as an account's credentials do.</summary>
    public async Task<Guid> SignInExtensionAsync()
    {
        // Fails the test if the server rejects the credentials. Returns Reception so callers can
        // pass it as the extension id to services.
        Assert.True(await Get<ITokenManager>().AuthenticateExtensionAsync(Reception, "100", "pbx.example.test", "secret100"));
        return Reception;
    }

    /// <summary>Sends a call event as the phone system's call agent does.</summary>
    public async Task PostCallEventAsync(object body)
    {
        using var http = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/api/v1/call-events")
        {
            Content = System.Net.Http.Json.JsonContent.Create(body)
        };
        // Call events are authorised by this header rather than a user token, and
        // EnsureSuccessStatusCode turns a refusal into an exception.
        request.Headers.Add("X-Agent-Key", AgentKey);
        (await http.SendAsync(request)).EnsureSuccessStatusCode();
    }

    private ServiceProvider Join()
    {
        // BaseUrl is stored as ApiSettings:BaseUrl, the key that the history client and
        // PortalHostProvider read below.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = BaseUrl })
            .Build();
        var dbPath = Path.Combine(_dir, "hostedvoice.db");
        // Created before the collection so that the same instance serves as the logging provider
        // and the registered singleton. It can then be wired to RemoteLogService once the
        // container is built.
        var remoteLoggerProvider = new RemoteLoggerProvider(LogLevel.Information);

        var services = new ServiceCollection();
        services.AddLogging(b => b.AddProvider(remoteLoggerProvider));
        services.AddSingleton<IConfiguration>(configuration);
        services.AddHttpClient();
        // A context factory lets each service open its own short-lived context over this
        // instance's database file.
        services.AddDbContextFactory<LocalDbContext>(o => o.UseSqlite($"Data Source={dbPath}"));
        services.AddSingleton<IDbInitializationService, DbInitializationService>();
        services.AddSingleton<ISyncService, SyncService>();
        // Storage, Browser and Player are registered as existing instances, so the container hands
        // out the same objects the tests inspect.
        services.AddSingleton<IStorageService>(Storage);
        services.AddSingleton<IApiService, StubApiService>();
        services.AddSingleton<ITokenManager, TokenManager>();
        services.AddSingleton<IBrowserService>(Browser);
        services.AddSingleton<ICrmService, CrmService>();
        services.AddHttpClient<IApiClient, ApiClient>();
        // The history client takes its base address from configuration, and every request passes
        // through AuthenticationDelegatingHandler built over the shared ITokenManager.
        services.AddHttpClient<ICallHistoryApiService, Softphone.Mobile.Core.Services.CallHistoryApiService>((sp, client) =>
                client.BaseAddress = new Uri(sp.GetRequiredService<IConfiguration>()["ApiSettings:BaseUrl"]!))
            .AddHttpMessageHandler(sp => new Softphone.Mobile.Core.Services.AuthenticationDelegatingHandler(
                sp.GetRequiredService<ITokenManager>()));
        services.AddSingleton<ISipAccountService, SipAccountService>();
        services.AddSingleton<ICallStateService, CallStateService>();
        services.AddSingleton<IVoicemailService, VoicemailService>();
        services.AddSingleton<IDirectoryService, DirectoryService>();
        services.AddSingleton<ISharedAddressBookService, SharedAddressBookService>();
        services.AddSingleton<MediaPlaybackService>();
        services.AddSingleton<ISipDomainLookupService, NoLookup>();
        services.AddSingleton<IPortalHostProvider>(sp => new PortalHostProvider(
            sp.GetRequiredService<ISipAccountService>(),
            sp.GetRequiredService<ISipDomainLookupService>(),
            sp.GetRequiredService<IStorageService>(),
            sp.GetRequiredService<IConfiguration>()["ApiSettings:BaseUrl"]!));
        // The redirect reader replaces the interactive browser step, so UserAuthService can
        // complete sign-in inside the test.
        services.AddSingleton<IOAuthRedirectHandler, AuthorizeRedirectReader>();
        services.AddSingleton<OidcTokenStore>();
        services.AddSingleton<IUserAuthService, UserAuthService>();
        // Transient because AddHttpMessageHandler needs a new handler instance each time the
        // client factory builds a pipeline.
        services.AddTransient<UserAuthMessageHandler>();
        services.AddHttpClient<IConsoleApiClient, ConsoleApiClient>().AddHttpMessageHandler<UserAuthMessageHandler>();
        services.AddSingleton<IConsoleRealtimeService, ConsoleRealtimeService>();
        services.AddSingleton<ConsoleStateCoordinator>();
        services.AddSingleton<IConsolePanelLayoutStore, ConsolePanelLayoutStore>();
        services.AddSingleton<MonitorSessionCoordinator>();
        services.AddSingleton<ConsoleViewModel>();
        services.AddSingleton<RemoteLogService>();
        services.AddSingleton<IAudioPlayerService>(Player);
        services.AddSingleton(remoteLoggerProvider);
        var provider = services.BuildServiceProvider();

        // What App.InitializeAsync does once the container is built.
        provider.GetRequiredService<RemoteLoggerProvider>().SetRemoteLogService(provider.GetRequiredService<RemoteLogService>());
        // Blocks on the async initializer because a constructor cannot await, so the database is
        // ready before any test call.
        provider.GetRequiredService<IDbInitializationService>().InitializeAsync().GetAwaiter().GetResult();
        return provider;
    }

    private static async Task<(Process, string)> StartServerAsync()
    {
        // Walks up from the test output folder until it finds the solution file, which marks the
        // repository root.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir is not null && !File.Exists(Path.Combine(dir.FullName, "Softphone.slnx"))) dir = dir.Parent;
        var root = dir?.FullName ?? throw new InvalidOperationException("Softphone.slnx not found above the test binaries");
        // Takes whichever of the Debug or Release server builds was written most recently, so an
        // older build of the other configuration is not run.
        var dll = new[] { "Debug", "Release" }
            .Select(c => Path.Combine(root, "stubs/PortalServer/bin", c, "net10.0/PortalServer.dll"))
            .Where(File.Exists)
            .OrderByDescending(File.GetLastWriteTimeUtc)
            .FirstOrDefault() ?? throw new InvalidOperationException("Build stubs/PortalServer first");

        // Port 0 lets the OS choose a free port, and the server reports the port it actually bound
        // in its output.
        var server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:0")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(dll)!
        })!;
        // The empty handler and BeginErrorReadLine keep stderr drained, so the server cannot stall
        // on a full error pipe.
        server.ErrorDataReceived += (_, _) => { };
        server.BeginErrorReadLine();
        // Each read has its own 30-second timeout, and WaitAsync throws TimeoutException when it
        // runs out. The loop also stops after 30 seconds overall, and a closed stream (null) ends
        // it early.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (DateTime.UtcNow < deadline)
        {
            var line = await server.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(30));
            if (line is null) break;
            // The captured URL may end in '/', which is trimmed so that paths can be appended as
            // BaseUrl + "/api/...".
            var match = Regex.Match(line, @"Now listening on: (http://\S+)");
            if (match.Success)
            {
                // Keep draining its output so the server never blocks on a full pipe.
                _ = Task.Run(async () => { while (await server.StandardOutput.ReadLineAsync() is not null) { } });
                return (server, match.Groups[1].Value.TrimEnd('/'));
            }
        }
        // Reached when output ends or the deadline passes without the listening line; the whole
        // process tree is killed before throwing.
        server.Kill(true);
        throw new InvalidOperationException("The portal stand-in did not start");
    }

    public async ValueTask DisposeAsync()
    {
        // Stops the console first so its live feed is shut down before the container disposes the
        // services it uses.
        await Get<ConsoleViewModel>().StopAsync();
        await Services.DisposeAsync();
        // Pooled SQLite connections can keep the database file open, which would make the folder
        // delete below fail.
        SqliteConnection.ClearAllPools();
        if (!_sharesServer)
        {
            // Kill throws InvalidOperationException if the process has already exited; that case
            // is ignored.
            try { _server.Kill(true); } catch (InvalidOperationException) { }
            _server.Dispose();
        }
        // An IOException only leaves the temp folder behind, so it is swallowed and disposal never
        // fails the test.
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    /// <summary>The browser: records what the app opens and loads it as a browser would.</summary>
    public sealed class RecordingBrowser : IBrowserService
    {
        /// <summary>
        /// Every URL passed to OpenAsync, in order; tests check its count to see that nothing else
        /// was opened.
        /// </summary>
        public List<string> Opened { get; } = new();
        public string? LastPage { get; private set; }

        public async Task OpenAsync(string url, Softphone.Shared.Services.Interfaces.BrowserLaunchMode launchMode)
        {
            Opened.Add(url);
            using var http = new HttpClient();
            // Fetching the page triggers whatever the URL does on the server, which the CRM
            // consent step depends on, and an error status makes GetStringAsync throw.
            LastPage = await http.GetStringAsync(url);
        }
    }

    /// <summary>The WebAuthenticator step: opens the authorize URL and reads the redirect back.</summary>
    private sealed class AuthorizeRedirectReader : IOAuthRedirectHandler, IOAuthRedirectSession
    {
        public string RedirectUri => "beacon://oauth/callback";

        /// <summary>
        /// The reader is its own session, so BeginAsync returns this and DisposeAsync has nothing
        /// to release.
        /// </summary>
        public Task<IOAuthRedirectSession> BeginAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IOAuthRedirectSession>(this);

        public async Task<IReadOnlyDictionary<string, string>> CompleteAsync(Uri authorizeUrl, CancellationToken cancellationToken = default)
        {
            // Redirects are not followed, so the Location header carrying the callback query can
            // be read. Location! throws if the server does not redirect.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            using var response = await http.GetAsync(authorizeUrl, cancellationToken);
            var query = System.Web.HttpUtility.ParseQueryString(response.Headers.Location!.Query);
            // ParseQueryString decodes the values, and NameValueCollection joins a repeated key's
            // values with commas.
            return query.AllKeys.ToDictionary(k => k!, k => query[k]!);
        }

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    /// <summary>Every domain reads as off-net, so the configured portal (this stand-in) is used.</summary>
    private sealed class NoLookup : ISipDomainLookupService
    {
        public Task<SipDomainLookupResult> LookupAsync(string domain, CancellationToken cancellationToken = default) =>
            Task.FromResult(new SipDomainLookupResult { IsOnNet = false });
    }

    /// <summary>The platform player: takes a file path, checks it holds WAV audio.</summary>
    public sealed class FakePlayer : IAudioPlayerService
    {
        /// <summary>
        /// Starts as an empty array, so Loaded stays zero-length until a file is loaded.
        /// </summary>
        public byte[] Loaded { get; private set; } = Array.Empty<byte>();
        public double CurrentPosition { get; private set; }
        public double Duration { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsSpeakerOutput => true;
        public event EventHandler<double>? PositionChanged;
        /// <summary>
        /// Subscriptions are discarded, so PlaybackCompleted is never raised.
        /// </summary>
        public event EventHandler? PlaybackCompleted { add { } remove { } }

        public async Task LoadAudioAsync(string url)
        {
            // The url is read as a local file path. As an example, a 160044-byte file gives
            // (160044 - 44) / 16000 = 10 seconds, and a file shorter than 44 bytes gives a
            // negative Duration.
            Loaded = await File.ReadAllBytesAsync(url);
            // 16-bit mono 8 kHz WAV from the stand-in: 16000 bytes a second after the 44-byte header.
            Duration = (Loaded.Length - 44) / 16000.0;
        }

        public void Play() => IsPlaying = true;
        public void Pause() => IsPlaying = false;
        public void Stop() { IsPlaying = false; CurrentPosition = 0; }
        /// <summary>
        /// Seek is the only member that raises PositionChanged, and Play never advances
        /// CurrentPosition.
        /// </summary>
        public void Seek(double positionSeconds) { CurrentPosition = positionSeconds; PositionChanged?.Invoke(this, positionSeconds); }
        public void SetSpeakerOutput(bool useSpeaker) { }
        public void Dispose() { }
    }
}
