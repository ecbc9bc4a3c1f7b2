/*
 * Builds one self-contained softphone per test. Each phone gets a private service container with
 * the SIP, call, account, TURN and domain-lookup services, a SQLite database in its own temp
 * folder, and a FakeAudioDevice as the audio service. CreateAsync stores an account for a SIP
 * server user, and RegisteredAsync goes on to register it, so a test can start from either state.
 * FakeAudioDevice feeds a 440 Hz tone into capture and tallies the frames handed to playback, so
 * tests can tell whether audio flowed. PortalStandIn launches the PortalServer process once,
 * lazily, with its seeded domain and WSS settings taken from SipTestServer, and hands out the
 * address it reports.
 */
using System.Diagnostics;
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using AudioRoute = Softphone.Shared.Services.Interfaces.AudioRoute;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Softphone.Shared.Data;
using Softphone.Shared.Models;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Codecs;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services.Rtp;
using Softphone.Shared.Services.Sip;
using Softphone.Tests.Shared;

namespace Softphone.Tests.Sip;

/// <summary>
/// One softphone: the SIP services joined as the desktop MauiProgram joins them (domain lookup
/// and TURN through the portal stand-in, WSS to the local SIP server), an account of the SIP
/// server, and an in-test audio device.
/// </summary>
public sealed class SipPhone : IDisposable
{
    /// <summary>
    /// Each phone gets its own folder named by a fresh GUID, so two phones in one test, such as
    /// alice and bob, do not share a database file.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "softphone-sip-" + Guid.NewGuid().ToString("N"));

    public ServiceProvider Services { get; }
    public SipService Sip { get; }
    public CallLifecycleService Calls { get; }
    public ISipAccountService Accounts { get; }
    public FakeAudioDevice Audio { get; } = new();
    /// <summary>
    /// Set by CreateAsync; until then it is null.
    /// </summary>
    public SipAccount Account { get; private set; } = null!;

    /// <summary>
    /// Private, so phones are built only through CreateAsync, which also stores the account.
    /// </summary>
    private SipPhone()
    {
        Directory.CreateDirectory(_dir);
        // ApiSettings:BaseUrl points the API settings at the PortalStandIn address; reading
        // BaseUrl here starts that process on its first use.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = PortalStandIn.BaseUrl })
            .Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddHttpClient();
        services.AddCodecRegistry();
        // The database file lives in the per-phone folder, which Dispose deletes afterwards.
        services.AddDbContextFactory<LocalDbContext>(o => o.UseSqlite($"Data Source={Path.Combine(_dir, "hostedvoice.db")}"));
        services.AddSingleton<IDbInitializationService, DbInitializationService>();
        // Whatever goes through IStorageService lasts only as long as this phone.
        services.AddSingleton<IStorageService>(new InMemoryStorage());
        services.AddSingleton<IApiService, StubApiService>();
        services.AddSingleton<ITokenManager, TokenManager>();
        services.AddSingleton<ISipAccountService, SipAccountService>();
        services.AddSingleton<ICallStateService, CallStateService>();
        services.AddSingleton<WssSipConnectionPool>();
        services.AddSingleton<IceServerProvider>();
        // Both typed clients use the PortalStandIn address; its domain lookup returns the SIP
        // server's wss endpoint as seeded in Launch.
        services.AddHttpClient<ITurnCredentialService, TurnCredentialService>(c => c.BaseAddress = new Uri(PortalStandIn.BaseUrl));
        services.AddHttpClient<ISipDomainLookupService, SipDomainLookupService>(c => c.BaseAddress = new Uri(PortalStandIn.BaseUrl));
        services.AddSingleton<SipService>();
        services.AddSingleton<CallLifecycleService>();
        // The same FakeAudioDevice instance is registered, so a test reads what the SIP stack
        // played through the Audio property.
        services.AddSingleton<IAudioService>(Audio);
        // Nothing in MauiProgram registers the mute controller; SipService is the one that reaches the calls' audio.
        services.AddSingleton<IAudioMuteController>(sp => sp.GetRequiredService<SipService>());
        // SipService and CallLifecycleService are resolved as singletons here, so handlers that
        // tests attach to Calls go to the instances the rest of the container uses.
        Services = services.BuildServiceProvider();
        Sip = Services.GetRequiredService<SipService>();
        Calls = Services.GetRequiredService<CallLifecycleService>();
        Accounts = Services.GetRequiredService<ISipAccountService>();
    }

    /// <summary>A phone with the SIP server's account <paramref name="user"/> stored (not registered yet).</summary>
    public static async Task<SipPhone> CreateAsync(string user, string? password = null, DtmfMode dtmfMode = DtmfMode.Auto)
    {
        var phone = new SipPhone();
        // UseSecureTransport makes the account connect over WSS; a null password falls back to
        // this user's password from accounts.txt, while any other value lets a test try a wrong
        // one.
        phone.Account = await phone.Accounts.CreateAccountAsync(new CreateSipAccountRequest
        {
            AccountName = user,
            Username = user,
            Password = password ?? SipTestServer.Password(user),
            Domain = SipTestServer.Domain,
            UseSecureTransport = true
        });
        // The DTMF mode is saved as a separate step, keyed by the new account's Id.
        await phone.Accounts.SetDtmfModeAsync(phone.Account.Id, dtmfMode);
        return phone;
    }

    /// <summary>A phone whose account is registered.</summary>
    public static async Task<SipPhone> RegisteredAsync(string user, DtmfMode dtmfMode = DtmfMode.Auto)
    {
        var phone = await CreateAsync(user, dtmfMode: dtmfMode);
        // Fails the test at once if the server rejects the registration, rather than returning an
        // unregistered phone.
        Assert.True(await phone.Sip.RegisterAccountAsync(phone.Account));
        return phone;
    }

    /// <summary>
    /// SipService is disposed before the container. SQLite's pooled connections are then cleared so
    /// the database file is not held open when the folder is deleted. An IOException during the
    /// delete is ignored.
    /// </summary>
    public void Dispose()
    {
        Sip.Dispose();
        Services.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}

/// <summary>
/// The audio device of one phone: the microphone gives a steady tone in 20 ms frames, the
/// speaker counts the frames it is handed and how many of them were not silent.
/// </summary>
public sealed class FakeAudioDevice : IAudioService
{
    /// <summary>
    /// Timer that pushes microphone frames; replaced by each StartCaptureAsync and cleared by
    /// StopCaptureAsync.
    /// </summary>
    private Timer? _capture;
    /// <summary>
    /// Playback counters are updated with Interlocked because frames arrive on other threads while
    /// a test reads the counters.
    /// </summary>
    public int FramesPlayed;
    public int LoudFramesPlayed;

    /// <summary>
    /// Handlers are accepted and discarded, because the device list is fixed.
    /// </summary>
    public event EventHandler? AudioDevicesChanged { add { } remove { } }

    public Task StartCaptureAsync(int sampleRate, Action<byte[]> onAudioData)
    {
        // One frame holds 20 ms of audio: at 8000 Hz that is 8000 / 50 = 160 samples, or 320 bytes
        // of 16-bit PCM.
        var samples = sampleRate / 50;
        var frame = new byte[samples * 2];
        // Fills the frame with a 440 Hz sine at amplitude 8000, well above the 500 that
        // WritePlaybackDataAsync needs to count a frame as loud.
        for (var i = 0; i < samples; i++)
            BitConverter.TryWriteBytes(frame.AsSpan(i * 2), (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / sampleRate)));
        // A second start replaces the earlier timer rather than running two at once.
        _capture?.Dispose();
        // Fires immediately and then every 20 ms; each callback hands over its own copy of the
        // frame, so the receiver may keep or change it.
        _capture = new Timer(_ => onAudioData((byte[])frame.Clone()), null, 0, 20);
        return Task.CompletedTask;
    }

    public Task StopCaptureAsync()
    {
        _capture?.Dispose();
        _capture = null;
        return Task.CompletedTask;
    }

    public Task StartPlaybackAsync(int sampleRate) => Task.CompletedTask;

    /// <summary>
    /// Every frame counts toward FramesPlayed. Only frames with at least one sample whose absolute
    /// value exceeds 500 also count toward LoudFramesPlayed.
    /// </summary>
    public Task WritePlaybackDataAsync(byte[] audioData)
    {
        Interlocked.Increment(ref FramesPlayed);
        var loud = false;
        // Reads two bytes per sample and stops at the first loud one; an odd trailing byte is
        // ignored.
        for (var i = 0; i + 1 < audioData.Length && !loud; i += 2)
            loud = Math.Abs(BitConverter.ToInt16(audioData, i)) > 500;
        if (loud) Interlocked.Increment(ref LoudFramesPlayed);
        return Task.CompletedTask;
    }

    public Task StopPlaybackAsync() => Task.CompletedTask;
    public Task SetAudioRouteAsync(AudioRoute route) => Task.CompletedTask;
    public bool SupportsDeviceSelection => false;

    /// <summary>
    /// One input and one output device, so code that lists devices finds both directions.
    /// </summary>
    public List<AudioDevice> GetAvailableDevices() => new()
    {
        new AudioDevice { Id = "mic", Name = "Test microphone", Direction = AudioDeviceDirection.Input },
        new AudioDevice { Id = "spk", Name = "Test speaker", Direction = AudioDeviceDirection.Output }
    };

    public Task SetInputDeviceAsync(string deviceId) => Task.CompletedTask;
    public Task SetOutputDeviceAsync(string deviceId) => Task.CompletedTask;
}

/// <summary>
/// The portal stand-in (stubs/PortalServer) started once for the SIP tests, with its phone
/// system on the SIP server's domain so the domain lookup hands out the server's wss endpoint.
/// </summary>
public static class PortalStandIn
{
    /// <summary>
    /// Lazy, so the process starts only once per test run, on the first read of BaseUrl.
    /// </summary>
    private static readonly Lazy<string> Url = new(Start);

    public static string BaseUrl => Url.Value;

    /// <summary>
    /// Port 0 lets the operating system pick a free port; the real address is read back from the
    /// server's output.
    /// </summary>
    private static string Start() => Launch("http://127.0.0.1:0");

    /// <summary>Starts it on <paramref name="urls"/> and returns the address it listens on.</summary>
    internal static string Launch(string urls)
    {
        // Reading RootDirectory also starts the SIP server, because Root's initializer runs
        // start.sh.
        var root = SipTestServer.RootDirectory;
        var dll = Path.Combine(root, "stubs/PortalServer/bin/Debug/net10.0/PortalServer.dll");
        // Builds PortalServer quietly, and only when the Debug net10.0 output is absent; the build
        // output is read to its end before waiting, so the pipe does not fill.
        if (!File.Exists(dll))
        {
            using var build = Process.Start(new ProcessStartInfo("dotnet", $"build \"{Path.Combine(root, "stubs/PortalServer")}\" -v q")
            { RedirectStandardOutput = true })!;
            build.StandardOutput.ReadToEnd();
            build.WaitForExit();
        }
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            WorkingDirectory = Path.GetDirectoryName(dll)!
        };
        // ArgumentList passes each value as a single argument; the Seed and Sip settings give the
        // portal's phone system the SIP server's domain and its wss host, port and path "/".
        foreach (var arg in new[]
                 {
                     dll, "--urls", urls, $"--Seed:SipDomain={SipTestServer.Domain}",
                     $"--Sip:WssHost={SipTestServer.Host}", $"--Sip:WssPort={SipTestServer.WssPort}", "--Sip:WssPath=/"
                 })
            info.ArgumentList.Add(arg);
        var process = Process.Start(info)!;
        // Kills the server when the test process exits; if the process has already exited, the
        // InvalidOperationException is ignored.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { process.Kill(); } catch (InvalidOperationException) { } };
        string? line;
        while ((line = process.StandardOutput.ReadLine()) is not null)
        {
            var at = line.IndexOf("Now listening on: ", StringComparison.Ordinal);
            if (at >= 0)
            {
                // Keeps draining the rest of stdout in the background so the server does not block
                // on a full pipe.
                _ = process.StandardOutput.ReadToEndAsync();
                return line[(at + "Now listening on: ".Length)..].Trim();
            }
        }
        // Reached when stdout ends before the listening line appears.
        throw new InvalidOperationException("The portal stand-in did not start");
    }
}
