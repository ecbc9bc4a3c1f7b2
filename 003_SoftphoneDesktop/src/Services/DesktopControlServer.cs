/*
 * Runs a loopback HTTP listener whose JSON endpoints place, answer, hang up and send DTMF on calls
 * through the SipService taken from the service provider. The same endpoints can also report what
 * far-end audio is arriving and speak text into the call. Start subscribes OnReceivedPcm to the
 * audio adapter's received-PCM tap, which appends to one shared, bounded byte buffer under
 * _pcmLock. The accept loop hands each request to HandleAsync on its own task. Placing a call
 * clears that buffer; the listen endpoint snapshots it, classifies it by RMS and zero-crossing
 * rate, and can send it to Azure Speech-to-text wrapped as WAV. The say endpoint synthesizes
 * speech at a rate matched to the active source and injects the raw PCM through the adapter.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.Services;

/// <summary>
/// Localhost automation/debug control server. Only started when BEACON_CONTROL_API=1 and BEACON_CONTROL_KEY
/// is set, and bound to loopback. Lets an agent drive and inspect a real SIP call headlessly: place/answer/hang up,
/// press DTMF, listen to measure whether far-end audio is actually flowing, and inject synthesized speech.
/// </summary>
public sealed class DesktopControlServer
{
    private readonly IServiceProvider _services;
    private readonly ILogger _logger;
    /// <summary>
    /// Both stay null until Start succeeds; Stop uses null-conditional calls so it works before
    /// Start.
    /// </summary>
    private HttpListener? _listener;
    private CancellationTokenSource? _cts;

    // Rolling capture of far-end PCM (all calls) + the call rate, for the /listen endpoint.
    private readonly object _pcmLock = new();
    /// <summary>
    /// Holds 16-bit little-endian mono samples as raw bytes, which is how Decimate and
    /// ClassifyAudio read them. The audio tap thread and request tasks share it, so every access
    /// goes through _pcmLock.
    /// </summary>
    private readonly List<byte> _pcm = new();
    /// <summary>
    /// Rate of the most recent chunk, 8000 until any audio arrives; a later chunk at a new rate
    /// relabels the whole buffer.
    /// </summary>
    private int _pcmSampleRate = 8000;
    /// <summary>
    /// Once exceeded, the buffer is cut to half this size. For example, 8 MiB plus 100 bytes drops
    /// Count minus 4 MiB from the front, leaving 4,194,304 bytes, about 43.7 s at 48 kHz.
    /// </summary>
    private const int MaxPcmBytes = 8 * 1024 * 1024; // 8 MiB, bounded

    // Azure Speech — transcribes captured audio and injects bot speech into the live call.
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(20) };
    /// <summary>
    /// Read from the environment on every access, so these settings are not cached.
    /// </summary>
    private static string? SpeechKey => Environment.GetEnvironmentVariable("AZURE_SPEECH_KEY");
    private static string SpeechRegion => Environment.GetEnvironmentVariable("AZURE_SPEECH_REGION") ?? "uksouth";
    private static bool SpeechConfigured => !string.IsNullOrWhiteSpace(SpeechKey);
    /// <summary>
    /// Written by TranscribeAsync and returned by the listen endpoint; with concurrent requests the
    /// last writer wins.
    /// </summary>
    private volatile string _lastSttDebug = "";

    public DesktopControlServer(IServiceProvider services, ILogger logger)
    {
        _services = services;
        _logger = logger;
    }

    /// <summary>
    /// The flag must be exactly "1", and the key must be non-blank.
    /// </summary>
    public static bool IsEnabled =>
        Environment.GetEnvironmentVariable("BEACON_CONTROL_API") == "1" &&
        !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("BEACON_CONTROL_KEY"));

    /// <summary>
    /// Falls back to 5815 when the variable is unset or not an integer.
    /// </summary>
    private static int Port => int.TryParse(Environment.GetEnvironmentVariable("BEACON_CONTROL_PORT"), out var p) ? p : 5815;
    private static string ApiKey => Environment.GetEnvironmentVariable("BEACON_CONTROL_KEY") ?? "";

    /// <summary>
    /// The tap is subscribed only after the listener starts, so a failed bind leaves no
    /// subscription behind.
    /// </summary>
    public void Start()
    {
        if (!IsEnabled) return;
        try
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            _cts = new CancellationTokenSource();
            AudioServiceAdapter.ReceivedPcmTap += OnReceivedPcm;
            // Fire-and-forget; the token is the only way Stop ends the loop apart from stopping
            // the listener.
            _ = Task.Run(() => AcceptLoopAsync(_cts.Token));
            _logger?.LogWarning("[CONTROL] Desktop automation control server LISTENING on http://127.0.0.1:{Port} (DEBUG/automation backdoor)", Port);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[CONTROL] Failed to start control server");
        }
    }

    public void Stop()
    {
        // Unsubscribes first so no more chunks land in the buffer; stopping the listener makes a
        // pending GetContextAsync throw, which ends the accept loop.
        try { AudioServiceAdapter.ReceivedPcmTap -= OnReceivedPcm; _cts?.Cancel(); _listener?.Stop(); } catch { }
    }

    private void OnReceivedPcm(byte[] pcm, int sampleRate)
    {
        lock (_pcmLock)
        {
            _pcmSampleRate = sampleRate;
            // AddRange then trim keeps the newest bytes; the trim removes from index 0.
            _pcm.AddRange(pcm);
            // Keep only the most recent window (bounded memory).
            if (_pcm.Count > MaxPcmBytes) _pcm.RemoveRange(0, _pcm.Count - MaxPcmBytes / 2);
        }
    }

    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested && _listener is { IsListening: true })
        {
            HttpListenerContext ctx;
            // Any failure here, including the one caused by Stop, ends the loop rather than
            // retrying.
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            // Each request runs on its own task so slow speech calls do not block accepting
            // others.
            _ = Task.Run(() => HandleAsync(ctx));
        }
    }

    private async Task HandleAsync(HttpListenerContext ctx)
    {
        try
        {
            // Trailing slashes are trimmed, so "/status/" matches "/status" and a bare "/" becomes
            // an empty path.
            var path = ctx.Request.Url?.AbsolutePath.TrimEnd('/') ?? "";
            var method = ctx.Request.HttpMethod;

            // Health answers any method and needs no API key.
            if (path == "/health") { await WriteJsonAsync(ctx, 200, new { status = "ok" }); return; }

            // API key gate (defense in depth even though bound to loopback).
            if (ctx.Request.Headers["X-Softphone-Api-Key"] != ApiKey)
            { await WriteJsonAsync(ctx, 401, new { error = "invalid or missing API key" }); return; }

            // Resolved per request, after the key check; a null here yields 500.
            var sip = _services.GetService(typeof(SipService)) as SipService;
            if (sip is null) { await WriteJsonAsync(ctx, 500, new { error = "SipService unavailable" }); return; }

            if (path == "/status" && method == "GET")
            { await WriteJsonAsync(ctx, 200, StatusDto(sip)); return; }

            if (path == "/register" && method == "POST")
            { await WriteJsonAsync(ctx, 200, StatusDto(sip)); return; }

            if (path == "/calls" && method == "GET")
            { await WriteJsonAsync(ctx, 200, sip.ActiveCalls.Select(c => CallDto(c.Key, c.Value))); return; }

            if (path == "/calls" && method == "POST")
            {
                var body = await ReadBodyAsync(ctx);
                var dest = body.TryGetProperty("destination", out var d) ? d.GetString() : null;
                if (string.IsNullOrWhiteSpace(dest)) { await WriteJsonAsync(ctx, 400, new { error = "destination required" }); return; }
                // Cleared before dialing so a later listen covers audio from this call's start.
                // The buffer still collects from every call, not per id.
                lock (_pcmLock) _pcm.Clear();
                var callId = await sip.MakeCallAsync(dest);
                await WriteJsonAsync(ctx, 200, new { callId, destination = dest });
                return;
            }

            // /calls/{id}/{action}
            var seg = path.Trim('/').Split('/');
            // For example, "/calls/abc/dtmf" splits into ["calls","abc","dtmf"], giving id "abc"
            // and action "dtmf".
            if (seg.Length == 3 && seg[0] == "calls")
            {
                var id = seg[1];
                switch (seg[2])
                {
                    // An unknown action, or a known one with the wrong method, matches no case and
                    // falls through to the 404.
                    case "answer" when method == "POST":
                        await WriteJsonAsync(ctx, 200, new { ok = await sip.AnswerCallAsync(id) }); return;
                    case "hangup" when method == "POST":
                        await WriteJsonAsync(ctx, 200, new { hungUp = await sip.HangupCallAsync(id) }); return;
                    case "dtmf" when method == "POST":
                    {
                        var body = await ReadBodyAsync(ctx);
                        var digits = body.TryGetProperty("digits", out var x) ? x.GetString() : null;
                        if (string.IsNullOrWhiteSpace(digits)) { await WriteJsonAsync(ctx, 400, new { error = "digits required" }); return; }
                        await WriteJsonAsync(ctx, 200, new { ok = await sip.SendDtmfAsync(id, digits), digits });
                        return;
                    }
                    case "listen" when method == "GET":
                    {
                        byte[] pcm; int rate;
                        // Copy and optional clear share one lock, so no chunk can arrive between
                        // them and be lost. Transcription runs unless transcribe=0 is given.
                        lock (_pcmLock) { pcm = _pcm.ToArray(); rate = _pcmSampleRate; if (ctx.Request.QueryString["clear"] == "1") _pcm.Clear(); }
                        // State is null when the id is not active, but the audio fields still
                        // describe the shared buffer.
                        ICall? call = sip.ActiveCalls.TryGetValue(id, out var c) ? c : null;
                        string? transcript = (ctx.Request.QueryString["transcribe"] != "0" && SpeechConfigured)
                            ? await TranscribeAsync(pcm, rate) : null;
                        await WriteJsonAsync(ctx, 200, new
                        {
                            callId = id,
                            state = call?.State.ToString(),
                            audio = ClassifyAudio(pcm),
                            bytes = pcm.Length,
                            sampleRate = rate,
                            transcript,
                            sttConfigured = SpeechConfigured,
                            sttDebug = _lastSttDebug,
                        });
                        return;
                    }
                    case "say" when method == "POST":
                    {
                        var body = await ReadBodyAsync(ctx);
                        var text = body.TryGetProperty("text", out var t) ? t.GetString() : null;
                        if (string.IsNullOrWhiteSpace(text)) { await WriteJsonAsync(ctx, 400, new { error = "text required" }); return; }
                        // Text is validated first, so a missing text gives 400 even when speech is
                        // not configured.
                        if (!SpeechConfigured) { await WriteJsonAsync(ctx, 503, new { error = "AZURE_SPEECH_KEY not set" }); return; }
                        var injected = await SpeakIntoCallAsync(text);
                        await WriteJsonAsync(ctx, 200, new { text, injectedMs = injected });
                        return;
                    }
                }
            }

            await WriteJsonAsync(ctx, 404, new { error = "not found", path });
        }
        catch (Exception ex)
        {
            // Nested try because the response may already be written or closed when the exception
            // happened.
            try { await WriteJsonAsync(ctx, 500, new { error = ex.Message }); } catch { }
        }
    }

    private object StatusDto(SipService sip) => new
    {
        registered = sip.IsRegistered,
        username = sip.CurrentAccount?.Username,
        domain = sip.CurrentAccount?.Domain,
        activeCallCount = sip.ActiveCalls.Count,
    };

    private static object CallDto(string id, ICall call) => new { id, remote = call.RemoteParty, state = call.State.ToString() };

    /// <summary>
    /// Returns a default JsonElement for an empty or unparsable body.
    /// </summary>
    private static async Task<JsonElement> ReadBodyAsync(HttpListenerContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.InputStream, ctx.Request.ContentEncoding);
        var body = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(body)) return default;
        try { return JsonSerializer.Deserialize<JsonElement>(body); } catch { return default; }
    }

    /// <summary>
    /// Closes the response after writing, so each request path calls this once and then returns.
    /// </summary>
    private static async Task WriteJsonAsync(HttpListenerContext ctx, int status, object body)
    {
        var json = JsonSerializer.Serialize(body);
        var buffer = Encoding.UTF8.GetBytes(json);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        ctx.Response.ContentLength64 = buffer.Length;
        await ctx.Response.OutputStream.WriteAsync(buffer);
        ctx.Response.Close();
    }

    /// <summary>Azure Speech REST STT on the captured PCM (decimated 48k→16k). Returns a transcript or an empty string.</summary>
    private async Task<string> TranscribeAsync(byte[] pcm, int rate)
    {
        // With 2 bytes per sample, rate bytes is half a second; at 48000 Hz, fewer than 48000
        // bytes is rejected.
        if (pcm.Length < rate) { _lastSttDebug = $"too-short ({pcm.Length}B)"; return ""; } // < 0.5s
        try
        {
            // STT endpoint requires 8k/16k rates; decimate 48k→16k to a valid 16k PCM.
            int outRate = rate;
            // Only 48 kHz is converted; for example, 96000 bytes at 48 kHz become 32000 bytes at
            // 16 kHz. Other rates are sent unchanged.
            if (rate == 48000) { pcm = Decimate(pcm, 3); outRate = 16000; }
            var wav = ToWav(pcm, outRate);
            var url = $"https://{SpeechRegion}.stt.speech.microsoft.com/speech/recognition/conversation/cognitiveservices/v1?language=en-GB";
            using var req = new HttpRequestMessage(HttpMethod.Post, url);
            req.Headers.Add("Ocp-Apim-Subscription-Key", SpeechKey!);
            req.Headers.Add("Accept", "application/json");
            req.Content = new ByteArrayContent(wav);
            // The Content-Type carries the rate actually sent, which differs from the capture rate
            // after decimation.
            req.Content.Headers.TryAddWithoutValidation("Content-Type", $"audio/wav; codecs=audio/pcm; samplerate={outRate}");
            var resp = await _http.SendAsync(req);
            var json = await resp.Content.ReadAsStringAsync();
            // Keeps at most the first 200 characters of the response body.
            _lastSttDebug = $"http={(int)resp.StatusCode} wav={wav.Length}B rate={outRate} body={json.Substring(0, Math.Min(200, json.Length))}";
            if (!resp.IsSuccessStatusCode) return "";
            using var doc = JsonDocument.Parse(json);
            // A success body without DisplayText yields an empty string.
            return doc.RootElement.TryGetProperty("DisplayText", out var t) ? t.GetString() ?? "" : "";
        }
        catch (Exception ex) { _lastSttDebug = "exception: " + ex.Message; return ""; }
    }

    /// <summary>Azure Speech REST TTS into the live call. Returns ms injected.</summary>
    private async Task<int> SpeakIntoCallAsync(string text)
    {
        // Render at the call's NATIVE rate. The headset capture delivers native-rate frames
        // (e.g. 24kHz), and the sink queues them WITHOUT resampling — so emulated TTS at any
        // other rate is reinterpreted (wrong pitch/speed → sounds "underwater"). Match it.
        var nativeRate = AudioServiceAdapter.ActiveSourceSampleRate > 0 ? AudioServiceAdapter.ActiveSourceSampleRate : 8000;
        // Picks the smallest output format at or above the source rate; for example, 16000 maps to
        // 16 kHz, and an unknown rate of 0 falls back to 8000.
        var (fmt, outRate) = nativeRate switch
        {
            <= 8000 => ("raw-8khz-16bit-mono-pcm", 8000),
            <= 16000 => ("raw-16khz-16bit-mono-pcm", 16000),
            <= 24000 => ("raw-24khz-16bit-mono-pcm", 24000),
            _ => ("raw-48khz-16bit-mono-pcm", 48000),
        };
        // Escaping XML special characters keeps user text from breaking the SSML markup.
        var ssml = $"<speak version='1.0' xml:lang='en-GB'><voice xml:lang='en-GB' name='en-GB-RyanNeural'>{SecurityElement.Escape(text)}</voice></speak>";
        var url = $"https://{SpeechRegion}.tts.speech.microsoft.com/cognitiveservices/v1";
        using var req = new HttpRequestMessage(HttpMethod.Post, url);
        req.Headers.Add("Ocp-Apim-Subscription-Key", SpeechKey!);
        req.Headers.Add("X-Microsoft-OutputFormat", fmt);
        req.Headers.Add("User-Agent", "BeaconControlServer");
        req.Content = new StringContent(ssml, Encoding.UTF8);
        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/ssml+xml");
        var resp = await _http.SendAsync(req);
        if (!resp.IsSuccessStatusCode)
        {
            // Surface the real Azure error (invalid region, bad key, quota) instead of a silent 0ms inject.
            var azureErr = await resp.Content.ReadAsStringAsync();
            _logger?.LogWarning("[CONTROL] TTS REST {Code}: {Body}", (int)resp.StatusCode, azureErr);
            return 0;
        }
        var pcm = await resp.Content.ReadAsByteArrayAsync();
        // An empty body counts as nothing injected.
        if (pcm.Length == 0) return 0;
        AudioServiceAdapter.InjectPcm(pcm);   // plays into the SAME call the headset drives
        // At 24000 Hz this is 48 bytes per ms, so 96000 bytes report 2000 ms.
        var bytesPerMs = outRate * 2 / 1000;  // 16-bit mono
        return pcm.Length / bytesPerMs;
    }

    /// <summary>
    /// Builds a 44-byte header for PCM format 1, mono, 16-bit, with block align 2; the RIFF size is
    /// 36 plus the data length.
    /// </summary>
    private static byte[] ToWav(byte[] pcm, int rate)
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        int byteRate = rate * 2;
        bw.Write(Encoding.ASCII.GetBytes("RIFF")); bw.Write(36 + pcm.Length);
        bw.Write(Encoding.ASCII.GetBytes("WAVE")); bw.Write(Encoding.ASCII.GetBytes("fmt "));
        bw.Write(16); bw.Write((short)1); bw.Write((short)1); bw.Write(rate); bw.Write(byteRate); bw.Write((short)2); bw.Write((short)16);
        bw.Write(Encoding.ASCII.GetBytes("data")); bw.Write(pcm.Length); bw.Write(pcm); bw.Flush();
        return ms.ToArray();
    }

    /// <summary>Simple integer decimation (e.g. 48k→16k with factor 3) with crude averaging.</summary>
    private static byte[] Decimate(byte[] pcm, int factor)
    {
        // Output sample count; leftover samples that don't fill a group are dropped. For example,
        // 10 bytes (5 samples) with factor 3 give 1 output sample.
        int n = pcm.Length / 2 / factor;
        var o = new byte[n * 2];
        for (int i = 0; i < n; i++)
        {
            int sum = 0;
            int baseIdx = i * factor * 2;
            for (int k = 0; k < factor; k++)
            {
                int idx = baseIdx + k * 2;
                // Rebuilds a little-endian sample; the short cast restores the sign.
                sum += (short)(pcm[idx] | (pcm[idx + 1] << 8));
            }
            // The average is kept in an int, which holds a sum of a few 16-bit samples without
            // overflow.
            short v = (short)(sum / factor);
            o[i * 2] = (byte)(v & 0xFF);
            o[i * 2 + 1] = (byte)((v >> 8) & 0xFF);
        }
        return o;
    }

    /// <summary>Classify captured audio: silence / tone / audible signal.</summary>
    private static string ClassifyAudio(byte[] pcm)
    {
        // 640 bytes is 320 samples, 40 ms at 8 kHz.
        if (pcm.Length < 640) return "silence";
        int samples = pcm.Length / 2;
        double sumSq = 0; long zeroCross = 0; short prev = 0;
        for (int i = 0; i < samples; i++)
        {
            short s = (short)(pcm[i * 2] | (pcm[i * 2 + 1] << 8));
            sumSq += (double)s * s;
            // Counts sign changes between neighbours; zero counts as non-negative.
            if (i > 0 && (s < 0) != (prev < 0)) zeroCross++;
            prev = s;
        }
        double rms = Math.Sqrt(sumSq / samples);
        double zcr = (double)zeroCross / samples;
        // Thresholds are on the 16-bit sample scale.
        if (rms < 200) return "silence";
        // For example, 8000 samples with 300 crossings give 0.0375, which reports a tone when RMS
        // is at least 200.
        if (zcr < 0.05) return "tone-or-ringback"; // long runs of same sign = tonal
        // RMS from 200 up to 500 reports low-audio; above 500 reports audio-present.
        return rms > 500 ? "audio-present" : "low-audio";
    }
}
