namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Platform-provided representation of a SIP dialog, behind one contract
/// the shared core and the UI consume.
/// </summary>
public interface ICall : IDisposable
{
    /// <summary>Local identifier of the call.</summary>
    string CallId { get; }

    /// <summary>Remote party AOR or URI discovered from the SIP dialog.</summary>
    string RemoteParty { get; }

    /// <summary>
    /// The current dialog state, updated as the engine progresses through the call.
    /// </summary>
    SipEngineCallState State { get; }

    Task AnswerAsync();
    Task RejectAsync();
    Task HangupAsync();
    Task HoldAsync();
    Task UnholdAsync();
    /// <summary>
    /// Returns false when the transfer was not accepted.
    /// </summary>
    Task<bool> TransferAsync(string destination);
    Task SendDtmfAsync(string digits);
    /// <summary>
    /// Sends a fresh INVITE on the existing dialog, for example to renegotiate media.
    /// </summary>
    Task SendReInviteAsync();
}
