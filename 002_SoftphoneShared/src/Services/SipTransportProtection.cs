using Microsoft.Extensions.Logging;

namespace Softphone.Shared.Services;

/// <summary>
/// Protects SIP transport from runaway in-dialog request loops by implementing:
/// - Rate limiting per second
/// - Circuit breaker for excessive message rates
/// - Concurrent processing limit
/// </summary>
public class SipTransportProtection
{
    private readonly ILogger? _logger;
    private readonly SemaphoreSlim _processingThrottle;
    private readonly int _maxConcurrentMessages;

    // Rate limiting
    private int _messagesThisSecond;
    private DateTime _lastResetTime = DateTime.UtcNow;
    /// <summary>
    /// Shared by all callers of this instance; message 501 within one one-second window is the
    /// first to be dropped.
    /// </summary>
    private readonly int _maxMessagesPerSecond = 500;
    private readonly object _rateLimitLock = new();

    // Circuit breaker
    private bool _circuitBreakerOpen = false;
    /// <summary>
    /// MinValue keeps the first cooldown comparison far in the past until the breaker actually
    /// opens.
    /// </summary>
    private DateTime _circuitBreakerOpenedAt = DateTime.MinValue;
    private readonly TimeSpan _circuitBreakerCooldown = TimeSpan.FromSeconds(2);
    private int _consecutiveThrottles = 0;
    /// <summary>
    /// Ten throttled messages in a row, with no accepted message between them, open the breaker for
    /// the cooldown period.
    /// </summary>
    private readonly int _circuitBreakerThreshold = 10;

    public SipTransportProtection(ILogger? logger = null, int maxConcurrentMessages = 50)
    {
        _logger = logger;
        _maxConcurrentMessages = maxConcurrentMessages;
        _processingThrottle = new SemaphoreSlim(maxConcurrentMessages, maxConcurrentMessages);
    }

    /// <summary>
    /// Check if we should accept this SIP message based on rate limiting and circuit breaker
    /// </summary>
    public async Task<bool> TryProcessMessageAsync(Func<Task> messageHandler, CancellationToken cancellationToken = default)
    {
        // Check circuit breaker
        if (_circuitBreakerOpen)
        {
            // The breaker fields are read and written outside the rate-limit lock, so concurrent
            // callers can briefly see different breaker states.
            if (DateTime.UtcNow - _circuitBreakerOpenedAt < _circuitBreakerCooldown)
            {
                // Circuit breaker is open, reject silently without holding connection
                return false;
            }
            else
            {
                // Try to close circuit breaker
                _circuitBreakerOpen = false;
                // Cleared so that a single throttle after cooldown does not reopen the breaker
                // immediately.
                _consecutiveThrottles = 0;
                _logger?.LogInformation("[SIP-PROTECTION] Circuit breaker closed after cooldown");
            }
        }

        // Check rate limit
        bool shouldThrottle = false;
        lock (_rateLimitLock)
        {
            var now = DateTime.UtcNow;

            // Reset counter every second
            if ((now - _lastResetTime).TotalSeconds >= 1)
            {
                _lastResetTime = now;
                _messagesThisSecond = 0;
            }

            // Throttled messages are counted too, so a flood keeps the count above the limit for
            // the rest of the window.
            _messagesThisSecond++;

            if (_messagesThisSecond > _maxMessagesPerSecond)
            {
                shouldThrottle = true;
                // Only reset by an accepted message or by the breaker closing, so throttles can
                // stack across window boundaries.
                _consecutiveThrottles++;

                // Log every 100th message over the limit
                if (_messagesThisSecond % 100 == 0)
                {
                    _logger?.LogWarning(
                        "[SIP-PROTECTION] Rate limit exceeded: {Count} messages in current second (limit: {Limit})",
                        _messagesThisSecond,
                        _maxMessagesPerSecond);
                }

                // Open circuit breaker if too many consecutive throttles
                if (_consecutiveThrottles >= _circuitBreakerThreshold)
                {
                    _circuitBreakerOpen = true;
                    _circuitBreakerOpenedAt = DateTime.UtcNow;
                    _logger?.LogError(
                        "[SIP-PROTECTION] Circuit breaker opened due to sustained high load. Cooling down for {Seconds}s",
                        _circuitBreakerCooldown.TotalSeconds);
                }
            }
            else
            {
                // Reset consecutive throttle counter on successful message
                _consecutiveThrottles = 0;
            }
        }

        // Returning false tells the caller the handler never ran; nothing is queued or retried
        // here.
        if (shouldThrottle)
        {
            // DROP message silently - don't queue, don't delay, don't accept
            return false;
        }

        // Check concurrent processing limit
        if (!await _processingThrottle.WaitAsync(0, cancellationToken))
        {
            // Too many concurrent messages being processed, reject
            _logger?.LogDebug("[SIP-PROTECTION] Concurrent message limit reached ({Max}), dropping message", _maxConcurrentMessages);
            // A zero timeout makes this a non-blocking check, so a full pool rejects at once
            // instead of waiting.
            return false;
        }

        // The slot is released even when the handler throws; the exception still propagates to the
        // caller.
        try
        {
            // Process the message
            await messageHandler();
            return true;
        }
        finally
        {
            _processingThrottle.Release();
        }
    }

    /// <summary>
    /// Get current protection statistics for monitoring
    /// </summary>
    public SipProtectionStats GetStats()
    {
        // Taken under the lock so the counter values form one consistent snapshot; the breaker
        // flag is set outside it.
        lock (_rateLimitLock)
        {
            return new SipProtectionStats
            {
                CurrentMessagesPerSecond = _messagesThisSecond,
                MaxMessagesPerSecond = _maxMessagesPerSecond,
                AvailableConcurrentSlots = _processingThrottle.CurrentCount,
                MaxConcurrentSlots = _maxConcurrentMessages,
                CircuitBreakerOpen = _circuitBreakerOpen,
                ConsecutiveThrottles = _consecutiveThrottles
            };
        }
    }
}

/// <summary>
/// Statistics about SIP transport protection
/// </summary>
public class SipProtectionStats
{
    public int CurrentMessagesPerSecond { get; set; }
    public int MaxMessagesPerSecond { get; set; }
    public int AvailableConcurrentSlots { get; set; }
    public int MaxConcurrentSlots { get; set; }
    public bool CircuitBreakerOpen { get; set; }
    public int ConsecutiveThrottles { get; set; }
}
