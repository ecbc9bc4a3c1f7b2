namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Platform-implemented SIP engine, one implementation per platform,
/// all exposing the same contract so the Shared service layer is identical.
/// </summary>
public interface ISipEngine : IDisposable
{
    /// <summary>
    /// Carries the new registration state as a string.
    /// </summary>
    event EventHandler<string>? RegistrationStateChanged;
    event EventHandler<SipEngineIncomingCallEventArgs>? IncomingCall;

    /// <summary>Fires on every state transition of a call handled by the engine.</summary>
    event EventHandler<SipEngineCallStateEventArgs>? CallStateChanged;
    event EventHandler<SipEngineMwiEventArgs>? MessageWaitingIndicator;
    /// <summary>
    /// Carries an error description from the engine.
    /// </summary>
    event EventHandler<string>? Error;

    /// <summary>
    /// Returns true when registration succeeded. The outbound proxy is optional, and cancellation
    /// aborts the attempt.
    /// </summary>
    Task<bool> RegisterAsync(string username, string password, string domain,
        string? displayName = null, string? userAgent = null,
        SipOutboundProxy? outboundProxy = null,
        CancellationToken cancellationToken = default);
    Task UnregisterAsync();

    /// <summary>
    /// Forces a fresh REGISTER. Returns true when the registration succeeded.
    /// </summary>
    Task<bool> ForceRefreshRegistrationAsync();

    /// <summary>Prepares the signaling transport for an outbound call.</summary>
    Task<bool> PrepareTransportForOutboundCallAsync();

    /// <summary>Places an outgoing call. Obtain its identifier from call.CallId.</summary>
    Task<ICall> MakeCallAsync(string destination);
    /// <summary>
    /// Returns null when the engine is not tracking a call with that id.
    /// </summary>
    ICall? TryGetCall(string callId);

    /// <summary>
    /// Reflects the latest registration result.
    /// </summary>
    bool IsRegistered { get; }

    /// <summary>True once push info has been cached.</summary>
    bool HasCachedPushInfo { get; }

    /// <summary>
    /// The provider is awaited to fetch push info and may return null when none is available.
    /// </summary>
    Task SetPushInfoProviderAsync(Func<Task<string?>> provider);
    void SetDeviceIdentifier(string deviceIdentifier);
    /// <summary>
    /// Reloads push info from the provider so that HasCachedPushInfo reflects fresh data.
    /// </summary>
    Task RefreshPushInfoCacheAsync();

    /// <summary>
    /// Renegotiates the media of the active calls.
    /// </summary>
    Task RenegotiateActiveCallsAsync();

    /// <summary>
    /// Subscribes to message-summary (RFC 3842) notifications. When <paramref name="overrideUri"/>
    /// is null the default subscription target is used.
    /// </summary>
    Task<bool> SubscribeToMessageSummaryAsync(string? overrideUri = null, int expiresSeconds = 3600);

    /// <summary>
    /// Ends the message-summary subscription.
    /// </summary>
    Task UnsubscribeFromMessageSummaryAsync();
}
