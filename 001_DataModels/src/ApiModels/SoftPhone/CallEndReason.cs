namespace DataModels.ApiModels.SoftPhone;

/// <summary>
/// Call end reasons
/// </summary>
public enum CallEndReason
{
    /// <summary>Unknown error</summary>
    Unknown = 0,
    /// <summary>User hung up</summary>
    UserHangup = 1,
    /// <summary>Remote hung up</summary>
    RemoteHangup = 2,
    /// <summary>Number busy</summary>
    Busy = 3,
    /// <summary>No answer</summary>
    NoAnswer = 4,
    /// <summary>Network error</summary>
    NetworkError = 5,
    /// <summary>Call rejected</summary>
    Rejected = 6,
    /// <summary>Call timeout</summary>
    Timeout = 7,
    /// <summary>Call cancelled</summary>
    Cancelled = 8
}
