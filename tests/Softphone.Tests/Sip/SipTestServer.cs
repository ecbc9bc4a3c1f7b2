/*
 * Finds the repository root by walking up to Softphone.slnx and starts the SIP server once with
 * start.sh. After that it serves the server's settings from server.env and its passwords from
 * accounts.txt. Its helpers give tests a raw SIPSorcery WebSocket transport, a registration, a
 * PCMU peer connection and a polling wait. Every setting read goes through Root first, so the
 * server is running before any address is used.
 */
using System.Diagnostics;
using System.Net;
using SIPSorcery.Net;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using SIPSorceryMedia.Abstractions;

namespace Softphone.Tests.Sip;

/// <summary>
/// The local SIP server (stubs/sip-server, started here through its start.sh) and the settings
/// and accounts it is started with; every address comes from stubs/sip-server/server.env.
/// </summary>
public static class SipTestServer
{
    /// <summary>Tests that register the server's accounts run one at a time: a new registration
    /// replaces the account's previous one.</summary>
    public const string Collection = "SIP server";

    /// <summary>
    /// The walk-up and start.sh run once per process, on first use; a nonzero exit code throws with
    /// the script's stdout and stderr.
    /// </summary>
    private static readonly Lazy<string> Root = new(() =>
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir is not null && !File.Exists(Path.Combine(dir.FullName, "Softphone.slnx"))) dir = dir.Parent;
        var root = dir?.FullName ?? throw new InvalidOperationException("Softphone.slnx not found above the test binaries");
        var start = Process.Start(new ProcessStartInfo("bash", Path.Combine(root, "stubs/sip-server/start.sh"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        var output = start.StandardOutput.ReadToEnd() + start.StandardError.ReadToEnd();
        start.WaitForExit();
        if (start.ExitCode != 0) throw new InvalidOperationException("SIP server did not start: " + output);
        return root;
    });

    /// <summary>
    /// Rereads server.env on every access. Lines without '=' or starting with '#' are skipped, and
    /// each line splits at its first '=', so "A=b=c" gives key A and value "b=c". A duplicate key
    /// throws.
    /// </summary>
    private static Dictionary<string, string> Settings => File.ReadAllLines(Path.Combine(Root.Value, "stubs/sip-server/server.env"))
        .Where(l => l.Contains('=') && !l.StartsWith('#'))
        .ToDictionary(l => l[..l.IndexOf('=')], l => l[(l.IndexOf('=') + 1)..]);

    public static string Domain => Settings["SIP_DOMAIN"];
    public static string Host => Settings["SIP_HOST"];
    public static int WssPort => int.Parse(Settings["WSS_PORT"]);

    /// <summary>The repository root, once the server is running.</summary>
    public static string RootDirectory => Root.Value;

    /// <summary>
    /// A plain ws end point, used as the outbound proxy by raw transports.
    /// </summary>
    public static SIPEndPoint WsEndPoint =>
        new(SIPProtocolsEnum.ws, IPAddress.Parse(Settings["SIP_HOST"]), int.Parse(Settings["WS_PORT"]));

    /// <summary>
    /// Each accounts.txt line is a user, a space, then the password, which may itself contain
    /// spaces; an unknown user throws from First.
    /// </summary>
    public static string Password(string user) => File.ReadAllLines(Path.Combine(Root.Value, "stubs/sip-server/accounts.txt"))
        .Select(l => l.Split(' ', 2))
        .First(p => p[0] == user)[1];

    public static SIPTransport NewTransport()
    {
        var transport = new SIPTransport();
        transport.AddSIPChannel(new SIPClientWebSocketChannel());
        return transport;
    }

    /// <summary>Registers <paramref name="user"/>; returns whether the server accepted it.</summary>
    public static async Task<bool> RegisterAsync(SIPTransport transport, string user, string password)
    {
        var result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // 300 is the registration expiry in seconds; requests go through the ws end point as
        // outbound proxy.
        var agent = new SIPRegistrationUserAgent(transport, user, password, Domain, 300) { OutboundProxy = WsEndPoint };
        agent.RegistrationSuccessful += (_, _) => result.TrySetResult(true);
        agent.RegistrationFailed += (_, _, _) => result.TrySetResult(false);
        agent.Start();
        // Throws a TimeoutException if neither event fires within 15 seconds.
        return await result.Task.WaitAsync(TimeSpan.FromSeconds(15));
    }

    /// <summary>A peer connection offering PCMU and telephone-event, as the softphone's sessions do.</summary>
    public static RTCPeerConnection NewPeerConnection()
    {
        // An empty iceServers list means no STUN or TURN servers are used.
        var pc = new RTCPeerConnection(new RTCConfiguration { iceServers = new() });
        var formats = new List<AudioFormat>
        {
            new(SDPWellKnownMediaFormatsEnum.PCMU),
            new(101, "telephone-event", 8000, 1, "0-16")
        };
        pc.addTrack(new MediaStreamTrack(SDPMediaTypesEnum.audio, false,
            formats.Select(f => new SDPAudioVideoMediaFormat(f)).ToList(), MediaStreamStatusEnum.SendRecv));
        return pc;
    }

    public static async Task WaitUntil(Func<bool> condition, string what)
    {
        // Polls every 20 ms. The condition is checked before the deadline, so one that is already
        // true returns at once, and after 10 seconds of false the wait throws naming what it
        // waited for.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("Timed out waiting for " + what);
            await Task.Delay(20);
        }
    }
}
