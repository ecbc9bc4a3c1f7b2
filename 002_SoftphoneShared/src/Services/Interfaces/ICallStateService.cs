/*
 * Tracks live calls and call history for the UI: one active call plus a list of held calls.
 * Call-control operations are addressed by call Guid and report their outcome as a bool. History
 * records can be queried overall or per account. Changes go out through four events.
 */
using Softphone.Shared.Models;

namespace Softphone.Shared.Services.Interfaces;

public interface ICallStateService
{
    SipCall? ActiveCall { get; }
    List<SipCall> HeldCalls { get; }
    
    /// <summary>
    /// This is the only control method that returns the SipCall itself. The others take an existing
    /// call's Guid, so a new call's id comes from this result.
    /// </summary>
    Task<SipCall> InitiateCallAsync(Guid accountId, string number, string? displayName = null);
    Task<bool> AnswerCallAsync(Guid callId);
    Task<bool> EndCallAsync(Guid callId);
    Task<bool> HoldCallAsync(Guid callId);
    Task<bool> ResumeCallAsync(Guid callId);
    Task<bool> TransferCallAsync(Guid callId, string targetNumber);
    Task<bool> MergeCallsAsync(Guid call1Id, Guid call2Id);
    Task<bool> MuteCallAsync(Guid callId, bool mute);
    Task<bool> SetSpeakerAsync(Guid callId, bool speakerOn);
    Task<bool> StartRecordingAsync(Guid callId);
    Task<bool> StopRecordingAsync(Guid callId);
    Task<bool> SendDtmfAsync(Guid callId, string digits);
    
    /// <summary>
    /// Both history queries cap the result at maxRecords, which defaults to 100.
    /// </summary>
    Task<List<CallRecord>> GetCallHistoryAsync(int maxRecords = 100);
    Task<List<CallRecord>> GetCallHistoryForAccountAsync(Guid accountId, int maxRecords = 100);
    Task<CallRecord?> GetCallRecordAsync(Guid recordId);
    Task<bool> AddCallRecordAsync(CallRecord record);
    Task<bool> DeleteCallRecordAsync(Guid recordId);
    Task<bool> ClearCallHistoryAsync();
    Task<bool> ClearCallHistoryForAccountAsync(Guid accountId);
    
    event EventHandler<CallStateChangedEventArgs> CallStateChanged;
    event EventHandler<IncomingCallEventArgs> IncomingCall;
    event EventHandler<CallEndedEventArgs> CallEnded;
    event EventHandler<CallRecordAddedEventArgs> CallRecordAdded; // Raised whenever a call is added to history
}
