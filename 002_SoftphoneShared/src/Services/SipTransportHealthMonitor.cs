using Microsoft.Extensions.Logging;

namespace Softphone.Shared.Services;

/// <summary>
/// Monitors SIP transport health and diagnoses runaway request loops.
/// Tracks transaction rates and restarts the transport when it appears stuck while idle.
/// </summary>
public class SipTransportHealthMonitor : IDisposable
{
    private readonly ILogger? _logger;
    private readonly Func<int> _getActiveCallCount;
    private readonly Func<Task> _restartTransport;
    private readonly SipTransportProtection _protection;
    private Timer? _healthCheckTimer;
    private DateTime _lastHealthCheck = DateTime.UtcNow;
    private int _lastMessageCount = 0;
    /// <summary>
    /// The interval serves as both the first delay and the period, so the first check runs five
    /// minutes after Start.
    /// </summary>
    private readonly TimeSpan _healthCheckInterval = TimeSpan.FromSeconds(300); // Every 5 minutes
    private readonly int _maxMessagesPerSecondWhenIdle = 50;
    /// <summary>
    /// Limits restarts to one per five minutes; failed restarts do not advance this clock, so they
    /// can be retried on the next check.
    /// </summary>
    private readonly TimeSpan _transportRestartCooldown = TimeSpan.FromMinutes(5); // Only restart every 5 min
    private DateTime _lastTransportRestart = DateTime.MinValue;
    private bool _isDisposed = false;

    public SipTransportHealthMonitor(
        ILogger? logger,
        Func<int> getActiveCallCount,
        Func<Task> restartTransport,
        SipTransportProtection protection)
    {
        _logger = logger;
        _getActiveCallCount = getActiveCallCount;
        _restartTransport = restartTransport;
        _protection = protection;
    }

    public void Start()
    {
        if (_healthCheckTimer != null)
        {
            _logger?.LogWarning("[SIP-HEALTH] Health monitor already started");
            return;
        }

        // The timer callback is async void; exceptions are caught inside PerformHealthCheckAsync
        // so they do not escape the timer thread.
        _healthCheckTimer = new Timer(
            async _ => await PerformHealthCheckAsync(),
            null,
            _healthCheckInterval,
            _healthCheckInterval);

        _logger?.LogInformation("[SIP-HEALTH] Health monitor started (interval: {Interval}s)", _healthCheckInterval.TotalSeconds);
    }

    public void Stop()
    {
        _healthCheckTimer?.Dispose();
        _healthCheckTimer = null;
        _logger?.LogInformation("[SIP-HEALTH] Health monitor stopped");
    }

    private async Task PerformHealthCheckAsync()
    {
        try
        {
            var now = DateTime.UtcNow;
            var activeCalls = _getActiveCallCount();
            var stats = _protection.GetStats();

            // The stats hold the current one-second counter, not a running total, so it is
            // already a per-second rate.
            var messagesPerSecond = stats.CurrentMessagesPerSecond;

            _lastHealthCheck = now;
            // Stored as the value seen at this check.
            _lastMessageCount = stats.CurrentMessagesPerSecond;

            _logger?.LogDebug(
                "[SIP-HEALTH] Health check - Active calls: {Calls}, Messages/sec: {Rate:F1}, Circuit breaker: {CircuitBreaker}",
                activeCalls,
                messagesPerSecond,
                stats.CircuitBreakerOpen ? "OPEN" : "closed");

            // Check for runaway conditions
            bool needsRestart = false;
            // Each later condition overwrites the reason, so when several apply, only the last one
            // found is logged.
            string reason = string.Empty;

            // Only restart transport if there are NO active calls and transport appears stuck
            if (activeCalls == 0)
            {
                // Circuit breaker open with no active calls - might indicate a stuck transaction loop
                if (stats.CircuitBreakerOpen)
                {
                    needsRestart = true;
                    reason = "Circuit breaker open with no active calls";
                }

                // Too much traffic when idle
                if (messagesPerSecond > _maxMessagesPerSecondWhenIdle)
                {
                    needsRestart = true;
                    reason = $"Excessive SIP traffic when idle ({messagesPerSecond:F0} msg/s > {_maxMessagesPerSecondWhenIdle} threshold)";
                }

                // High consecutive throttles indicates a problem
                if (stats.ConsecutiveThrottles >= 5)
                {
                    needsRestart = true;
                    reason = $"High consecutive throttles when idle ({stats.ConsecutiveThrottles})";
                }
            }

            // Only restart if cooldown period has expired
            if (needsRestart)
            {
                var timeSinceLastRestart = now - _lastTransportRestart;
                if (timeSinceLastRestart < _transportRestartCooldown)
                {
                    _logger?.LogWarning(
                        "[SIP-HEALTH] Transport restart needed ({Reason}) but in cooldown period ({Remaining:F0}s remaining)",
                        reason,
                        (_transportRestartCooldown - timeSinceLastRestart).TotalSeconds);
                    // Returning here skips the restart; it will be reconsidered on the next
                    // interval if the condition persists.
                    return;
                }

                _logger?.LogWarning("[SIP-HEALTH] Restarting SIP transport: {Reason}", reason);

                try
                {
                    await _restartTransport();
                    // Set only after success, using the time taken at the start of the check.
                    _lastTransportRestart = now;
                    _logger?.LogInformation("[SIP-HEALTH] Transport restart completed successfully");
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "[SIP-HEALTH] Failed to restart transport");
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[SIP-HEALTH] Error during health check");
        }
    }

    public void Dispose()
    {
        // Repeated calls are no-ops; Stop also disposes the timer.
        if (_isDisposed) return;
        Stop();
        _isDisposed = true;
    }
}
