using System.Collections.Concurrent;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Softphone.Shared.Services;

/// <summary>
/// Streams the app's log lines to the portal while the user has log streaming on, so support can
/// read them under the reference code the portal hands out. Lines are queued and sent in batches
/// (every two seconds, or at once through <see cref="FlushAsync"/>).
/// It writes no log of its own: its lines would be streamed again.
/// </summary>
public class RemoteLogService : IAsyncDisposable
{
    private const int MaxQueued = 1000;
    private const int BatchSize = 100;
    private static readonly TimeSpan SendInterval = TimeSpan.FromSeconds(2);

    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };
    private readonly string _baseUrl;
    private readonly ConcurrentQueue<RemoteLogEntry> _queue = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private Timer? _timer;

    public RemoteLogService(IConfiguration configuration)
    {
        _baseUrl = (configuration["ApiSettings:BaseUrl"] ?? "https://partners.landavia.com").TrimEnd('/');
    }

    /// <summary>True while lines are being sent.</summary>
    public bool IsStreaming => ReferenceCode is not null;

    /// <summary>The code support asks for; null while streaming is off.</summary>
    public string? ReferenceCode { get; private set; }

    /// <summary>
    /// Opens a log session on the portal and starts sending. Returns the reference code.
    /// </summary>
    public async Task<string> StartStreamingAsync(CancellationToken cancellationToken = default)
    {
        if (ReferenceCode is { } existing)
        {
            return existing;
        }

        var device = new
        {
            platform = Environment.OSVersion.Platform.ToString(),
            osVersion = Environment.OSVersion.VersionString,
            machineName = Environment.MachineName,
            appVersion = typeof(RemoteLogService).Assembly.GetName().Version?.ToString()
        };
        using var response = await _http.PostAsJsonAsync($"{_baseUrl}/api/v1/logs/sessions", device, cancellationToken);
        response.EnsureSuccessStatusCode();
        var session = await response.Content.ReadFromJsonAsync<LogSessionResponse>(cancellationToken);
        if (string.IsNullOrEmpty(session?.ReferenceCode))
        {
            throw new InvalidOperationException("The portal gave no log reference code.");
        }

        ReferenceCode = session.ReferenceCode;
        _timer = new Timer(_ => _ = FlushAsync(), null, SendInterval, SendInterval);
        return ReferenceCode;
    }

    /// <summary>
    /// Sends what is queued, then stops streaming and drops the reference code.
    /// </summary>
    public async Task StopStreamingAsync()
    {
        _timer?.Dispose();
        _timer = null;
        await FlushAsync();
        ReferenceCode = null;
        _queue.Clear();
    }

    /// <summary>
    /// Queues one line; ignored while streaming is off. The oldest lines are dropped past 1000.
    /// </summary>
    public void Enqueue(LogLevel level, string category, string message, Exception? exception = null)
    {
        if (!IsStreaming)
        {
            return;
        }

        _queue.Enqueue(new RemoteLogEntry(DateTime.UtcNow, level.ToString(), category, message, exception?.ToString()));
        while (_queue.Count > MaxQueued && _queue.TryDequeue(out _))
        {
        }
    }

    /// <summary>
    /// Sends the queued lines now. A batch the portal does not take is dropped, not retried, so a
    /// portal outage cannot grow the queue.
    /// </summary>
    public async Task FlushAsync()
    {
        var code = ReferenceCode;
        if (code is null)
        {
            return;
        }

        await _sendLock.WaitAsync();
        try
        {
            while (!_queue.IsEmpty)
            {
                var batch = new List<RemoteLogEntry>();
                while (batch.Count < BatchSize && _queue.TryDequeue(out var entry))
                {
                    batch.Add(entry);
                }
                try
                {
                    using var response = await _http.PostAsJsonAsync(
                        $"{_baseUrl}/api/v1/logs/{Uri.EscapeDataString(code)}", new { entries = batch });
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
                {
                    System.Diagnostics.Debug.WriteLine($"[RemoteLog] batch not sent: {ex.Message}");
                    return;
                }
            }
        }
        finally
        {
            _sendLock.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        await StopStreamingAsync();
        _http.Dispose();
    }

    private sealed record RemoteLogEntry(DateTime Timestamp, string Level, string Category, string Message, string? Exception);

    private sealed class LogSessionResponse
    {
        public string? ReferenceCode { get; set; }
    }
}
