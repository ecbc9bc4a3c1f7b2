/*
 * Snake-case error code strings for call-control responses. As const fields their values are
 * compiled into callers, so changing a value means rebuilding every consumer.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.OperatorConsole;

/// <summary>Stable error codes for the call-control surface.</summary>
public static class CallControlCodes
{
    public const string WrongPhoneSystem = "wrong_phone_system";
    public const string CallNotFound = "call_not_found";
    public const string InvalidDestination = "invalid_destination";
    public const string RateLimited = "rate_limited";
    public const string ExecutionFailed = "execution_failed";
    public const string StateUnavailable = "state_unavailable";
}
