using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Sources;

namespace Softphone.Shared.Services;

/// <summary>
/// Checks for application updates via Velopack and applies them with a restart.
/// Periodically checks (every 4 hours unless configured otherwise), downloads updates in the background,
/// and raises an event when an update is ready to apply.
/// </summary>
public class UpdateService
{
    private readonly UpdateManager _updateManager;
    private readonly ILogger<UpdateService>? _logger;
    private readonly int _checkIntervalHours;
    private UpdateInfo? _pendingUpdate;
    private Timer? _checkTimer;
    private bool _isChecking;

    /// <summary>
    /// Raised when update status changes (update downloaded, ready to apply).
    /// </summary>
    public event EventHandler? UpdateStatusChanged;

    /// <summary>
    /// Raised with download progress (0-100) when an update is being downloaded.
    /// </summary>
    public event Action<int>? DownloadProgressChanged;

    /// <summary>
    /// Whether the app was installed via Velopack (false during development).
    /// </summary>
    public bool IsInstalled => _updateManager.IsInstalled;

    /// <summary>
    /// Whether an update has been downloaded and is ready to apply.
    /// </summary>
    public bool IsUpdateReady => _pendingUpdate != null;

    /// <summary>
    /// The version string of the downloaded update, or null.
    /// </summary>
    public string? PendingVersion => _pendingUpdate?.TargetFullRelease?.Version?.ToString();

    public UpdateService(IConfiguration config, ILogger<UpdateService>? logger = null)
    {
        _logger = logger;

        var feedUrl = config["Updates:FeedUrl"]
            ?? "https://updates.example/public-downloads";
        _checkIntervalHours = 4;
        // A missing, non-numeric, zero or negative value keeps the 4-hour default.
        if (int.TryParse(config["Updates:CheckIntervalHours"], out var hours) && hours > 0)
            _checkIntervalHours = hours;

        var source = new SimpleWebSource(feedUrl, new VanillaHttpFileDownloader());
        _updateManager = new UpdateManager(source);
    }

    /// <summary>
    /// Starts periodic background update checks.
    /// Checks and downloads updates, caches them for manual application.
    /// </summary>
    public void StartPeriodicChecks()
    {
        // Runs that are not installed create no timer, so StopPeriodicChecks then has nothing to
        // dispose.
        if (!_updateManager.IsInstalled)
        {
            _logger?.LogInformation("Velopack not installed — skipping update checks");
            return;
        }

        _logger?.LogInformation("Starting periodic update checks every {Hours}h", _checkIntervalHours);

        // Initial check on startup (runs in background, doesn't block startup)
        _ = CheckForUpdatesAsync();

        // Periodic checks every N hours
        _checkTimer = new Timer(
            _ => _ = CheckForUpdatesAsync(),
            state: null,
            dueTime: TimeSpan.FromHours(_checkIntervalHours),
            period: TimeSpan.FromHours(_checkIntervalHours));
    }

    /// <summary>
    /// Checks for updates and automatically downloads if available.
    /// Does not apply the update — you must call ApplyAndRestart() to do that.
    /// </summary>
    public async Task CheckForUpdatesAsync()
    {
        // A call made while another check is still running returns at once, so the startup check
        // and timer ticks do not start a second download.
        if (!_updateManager.IsInstalled || _isChecking)
            return;

        _isChecking = true;
        try
        {
            _logger?.LogInformation("Checking for updates...");
            var updateInfo = await _updateManager.CheckForUpdatesAsync();
            if (updateInfo != null)
            {
                _logger?.LogInformation("Update available: {Version}", updateInfo.TargetFullRelease?.Version);

                // Download in background with progress reporting
                await _updateManager.DownloadUpdatesAsync(updateInfo, progress =>
                {
                    DownloadProgressChanged?.Invoke(progress);
                });

                // Set only after the download finishes, so IsUpdateReady and PendingVersion never
                // describe a partial download.
                _pendingUpdate = updateInfo;
                _logger?.LogInformation("Update downloaded and ready to apply");
                UpdateStatusChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                _logger?.LogDebug("No updates available");
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed so the fire-and-forget callers see no exception;
            // the next timer tick tries again.
            _logger?.LogWarning(ex, "Update check failed");
        }
        finally
        {
            // Reset in finally so a failed check does not block all later checks.
            _isChecking = false;
        }
    }

    /// <summary>
    /// Applies a pending update and restarts the app.
    /// </summary>
    public void ApplyAndRestart()
    {
        // Returns without effect when no update has finished downloading.
        if (_pendingUpdate == null)
        {
            _logger?.LogWarning("ApplyAndRestart called but no pending update");
            return;
        }

        _logger?.LogInformation("Applying update {Version} and restarting", _pendingUpdate.TargetFullRelease?.Version);
        _updateManager.ApplyUpdatesAndRestart(_pendingUpdate);
    }

    /// <summary>
    /// Stops periodic update checks.
    /// </summary>
    public void StopPeriodicChecks()
    {
        _checkTimer?.Dispose();
        _checkTimer = null;
    }
}

/// <summary>
/// Minimal IFileDownloader implementation using raw HttpClient.
/// </summary>
internal sealed class VanillaHttpFileDownloader : IFileDownloader
{
    /// <summary>
    /// Infinite client timeout so that each call's own token source sets the time limit. The single
    /// static client is shared by all downloads.
    /// </summary>
    private static readonly HttpClient _client = new() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

    public async Task DownloadFile(string url, string targetFile, Action<int>? progress,
        IDictionary<string, string>? headers = null, double timeout = 30,
        CancellationToken cancelToken = default)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        ApplyHeaders(req, headers);
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
        // The timeout is in minutes; a zero or negative value falls back to 30 minutes. The linked
        // source cancels on either the caller's token or the deadline, and that deadline covers the
        // whole body copy as well as the headers.
        cts.CancelAfter(TimeSpan.FromMinutes(timeout > 0 ? timeout : 30));

        // ResponseHeadersRead returns once the headers arrive, so the body is streamed in chunks
        // and can report progress instead of being buffered whole.
        using var resp = await _client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                                      .ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();

        // This is -1 when the server sends no Content-Length, and then no progress is reported at
        // all.
        long total = resp.Content.Headers.ContentLength ?? -1;
        await using var src = await resp.Content.ReadAsStreamAsync(cts.Token).ConfigureAwait(false);
        await using var dst = File.Create(targetFile);

        var buffer = new byte[80 * 1024];
        int read;
        long copied = 0;
        int lastReportedPercent = -1;

        while ((read = await src.ReadAsync(buffer, cts.Token).ConfigureAwait(false)) > 0)
        {
            await dst.WriteAsync(buffer.AsMemory(0, read), cts.Token).ConfigureAwait(false);
            copied += read;
            if (progress != null && total > 0)
            {
                // Multiplying before dividing keeps integer precision: 40,960 of 204,800 bytes
                // gives 4,096,000 / 204,800 = 20.
                var p = (int)(copied * 100 / total);
                // Reports only when the whole percent changes, so one download makes at most about
                // 101 callbacks however small the chunks are.
                if (p != lastReportedPercent)
                {
                    lastReportedPercent = p;
                    try { progress(p); } catch { /* never let a progress callback break the download */ }
                }
            }
        }
    }

    public async Task<byte[]> DownloadBytes(string url, IDictionary<string, string>? headers = null,
        double timeout = 30)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        ApplyHeaders(req, headers);
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 30));
        using var resp = await _client.SendAsync(req, cts.Token).ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
    }

    public async Task<string> DownloadString(string url, IDictionary<string, string>? headers = null,
        double timeout = 30)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        ApplyHeaders(req, headers);
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 30));
        using var resp = await _client.SendAsync(req, cts.Token).ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
    }

    private static void ApplyHeaders(HttpRequestMessage req, IDictionary<string, string>? headers)
    {
        // Null headers leave the request unchanged. TryAddWithoutValidation adds each header
        // without format checks.
        if (headers == null) return;
        foreach (var h in headers)
            req.Headers.TryAddWithoutValidation(h.Key, h.Value);
    }
}
