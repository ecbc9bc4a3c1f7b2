namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Abstraction for app analytics and error reporting.
/// </summary>
public interface IAnalyticsService
{
    /// <summary>
    /// Initialize analytics for the given app brand and variant.
    /// </summary>
    /// <param name="appBrand">"beacon" or "modular" — for environment scoping.</param>
    /// <param name="appVariant">"prod" or "dev".</param>
    Task InitializeAsync(string appBrand, string appVariant);

    /// <summary>
    /// Track an analytics event with optional parameters.
    /// </summary>
    /// <param name="eventName">Event name (e.g., "call_started", "voicemail_played")</param>
    /// <param name="parameters">Optional key-value pairs for event context</param>
    Task TrackEventAsync(string eventName, IDictionary<string, object>? parameters = null);

    /// <summary>
    /// Track an error with exception details and optional context.
    /// </summary>
    /// <param name="category">Error category (e.g., "SIP", "Network", "Audio")</param>
    /// <param name="exception">The exception object</param>
    /// <param name="parameters">Additional context parameters</param>
    /// <param name="fatal">True if this crashed the app, false if recoverable</param>
    Task TrackErrorAsync(string category, Exception? exception = null, IDictionary<string, object>? parameters = null, bool fatal = false);

    /// <summary>
    /// Update the current SIP account context for all events/errors.
    /// </summary>
    /// <param name="account">SIP account, or null to clear context</param>
    /// <param name="source">Why we're setting this (e.g., "register_success").</param>
    Task SetSipAccountContextAsync(Softphone.Shared.Models.SipAccount? account, string? source = null);

    /// <summary>
    /// Set user context for better scoping of errors.
    /// </summary>
    /// <param name="userId">User/device identifier</param>
    /// <param name="properties">Additional user properties</param>
    Task SetUserContextAsync(string userId, IDictionary<string, object>? properties = null);

    /// <summary>
    /// Clear user context (e.g., on logout).
    /// </summary>
    Task ClearUserContextAsync();

    /// <summary>
    /// Track a screen view/navigation event.
    /// </summary>
    /// <param name="screenName">Screen name or route</param>
    /// <param name="screenClass">Optional screen class/type</param>
    Task TrackScreenViewAsync(string screenName, string? screenClass = null);
}
