/*
 * Read-only event payloads for account registration, call state changes, incoming calls, call
 * endings and new call history records. Each type takes all of its values in its constructor and
 * exposes them through get-only properties.
 */
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;

namespace Softphone.Shared.Models;

/// <summary>
/// Carries both the old and the new status, so a handler can react to a transition such as
/// Registering to Failed rather than to the latest value alone; Error is optional.
/// </summary>
public class SipAccountRegistrationEventArgs : EventArgs
{
    public SipAccount Account { get; }
    public SipRegistrationStatus OldStatus { get; }
    public SipRegistrationStatus NewStatus { get; }
    public string? Error { get; }

    public SipAccountRegistrationEventArgs(SipAccount account, SipRegistrationStatus oldStatus, SipRegistrationStatus newStatus, string? error = null)
    {
        Account = account;
        OldStatus = oldStatus;
        NewStatus = newStatus;
        Error = error;
    }
}

/// <summary>Raised by the SIP service when an account's registration state changes.</summary>
public class SipRegistrationStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// Names the account by id and name instead of holding a SipAccount, unlike
    /// SipAccountRegistrationEventArgs.
    /// </summary>
    public Guid AccountId { get; }
    public string AccountName { get; }
    public SipRegistrationStatus Status { get; }
    public string? ErrorMessage { get; }

    public SipRegistrationStateChangedEventArgs(Guid accountId, string accountName, SipRegistrationStatus status, string? errorMessage = null)
    {
        AccountId = accountId;
        AccountName = accountName;
        Status = status;
        ErrorMessage = errorMessage;
    }
}

public class CallStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// The call itself plus the transition it went through, for example Ringing to Connected.
    /// </summary>
    public SipCall Call { get; }
    public CallState OldState { get; }
    public CallState NewState { get; }

    public CallStateChangedEventArgs(SipCall call, CallState oldState, CallState newState)
    {
        Call = call;
        OldState = oldState;
        NewState = newState;
    }
}

public class IncomingCallEventArgs : EventArgs
{
    /// <summary>
    /// Pairs the call with the account it arrived on, so a handler knows which line is ringing.
    /// </summary>
    public SipCall Call { get; }
    public SipAccount Account { get; }

    public IncomingCallEventArgs(SipCall call, SipAccount account)
    {
        Call = call;
        Account = account;
    }
}

public class CallEndedEventArgs : EventArgs
{
    public SipCall Call { get; }
    public CallEndReason Reason { get; }

    public CallEndedEventArgs(SipCall call, CallEndReason reason)
    {
        Call = call;
        Reason = reason;
    }
}

public class CallRecordAddedEventArgs : EventArgs
{
    /// <summary>
    /// The record just added to history; its Duration comes from AnsweredTime and EndTime, and it
    /// is zero for an unanswered call.
    /// </summary>
    public CallRecord Record { get; }

    public CallRecordAddedEventArgs(CallRecord record)
    {
        Record = record;
    }
}
