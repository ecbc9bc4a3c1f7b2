/*
 * Defines immutable event payloads for SIP call state changes, per-account registration status,
 * network connectivity and audio route switches. Each class sets its values once in the
 * constructor and exposes them as get-only properties. The optional prior-state, error and detail
 * arguments default to null, so subscribers must handle a missing previous value.
 */
using Microsoft.Extensions.Logging;
using Softphone.Mobile.Core.Models.SIP;
using Softphone.Shared.Models;
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using System.Text.Json;

namespace Softphone.Mobile.Core.Services;

#region Event Args

/// <summary>
/// Event arguments for SIP call events
/// </summary>
public class SipCallEventArgs : EventArgs
{
    public SipCall Call { get; }
    /// <summary>
    /// Null when the raiser did not pass a prior state, for example on the first event for a call.
    /// </summary>
    public CallState? PreviousState { get; }

    public SipCallEventArgs(SipCall call, CallState? previousState = null)
    {
        Call = call;
        PreviousState = previousState;
    }
}

/// <summary>
/// Event arguments for SIP registration events
/// </summary>
public class SipRegistrationEventArgs : EventArgs
{
    public Guid AccountId { get; }
    public SipRegistrationStatus Status { get; }
    /// <summary>
    /// Null unless the raiser supplies a failure description alongside the status.
    /// </summary>
    public string? ErrorMessage { get; }

    public SipRegistrationEventArgs(Guid accountId, SipRegistrationStatus status, string? errorMessage = null)
    {
        AccountId = accountId;
        Status = status;
        ErrorMessage = errorMessage;
    }
}

/// <summary>
/// Event arguments for network events
/// </summary>
public class NetworkEventArgs : EventArgs
{
    public NetworkType NetworkType { get; }
    public bool IsConnected { get; }
    /// <summary>
    /// Optional free-form detail; null when the raiser passes only the type and connection flag.
    /// </summary>
    public string? NetworkInfo { get; }

    public NetworkEventArgs(NetworkType networkType, bool isConnected, string? networkInfo = null)
    {
        NetworkType = networkType;
        IsConnected = isConnected;
        NetworkInfo = networkInfo;
    }
}

/// <summary>
/// Event arguments for audio route events
/// </summary>
public class AudioRouteEventArgs : EventArgs
{
    public AudioRoute Route { get; }
    /// <summary>
    /// Null when no earlier route was supplied, so subscribers cannot always compute a transition.
    /// </summary>
    public AudioRoute? PreviousRoute { get; }

    public AudioRouteEventArgs(AudioRoute route, AudioRoute? previousRoute = null)
    {
        Route = route;
        PreviousRoute = previousRoute;
    }
}

#endregion
