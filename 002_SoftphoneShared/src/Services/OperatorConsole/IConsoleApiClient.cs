using DataModels.ApiModels.OperatorConsole;

namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>
/// Operator console API. Each call targets one phone system, chosen by phoneSystemId.
/// </summary>
public interface IConsoleApiClient
{
    /// <summary>The phone systems the console can switch between.</summary>
    Task<IReadOnlyList<ConsolePhoneSystemInfo>> GetPhoneSystemsAsync(CancellationToken cancellationToken = default);

    /// <summary>The context of the selected phone system.</summary>
    Task<ConsoleContextResponse> GetContextAsync(Guid phoneSystemId, CancellationToken cancellationToken = default);

    /// <summary>The lamp board state.</summary>
    Task<ConsoleStateResponse> GetStateAsync(Guid phoneSystemId, CancellationToken cancellationToken = default);

    /// <summary>Directory search.</summary>
    Task<ConsoleDirectoryResponse> SearchDirectoryAsync(
        Guid phoneSystemId,
        string? query,
        CancellationToken cancellationToken = default);

    /// <summary>Originates a call to the destination.</summary>
    Task<CallControlResponse> OriginateAsync(
        Guid phoneSystemId,
        string destination,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Ends the call identified by its phone-system call id.
    /// </summary>
    Task<CallControlResponse> HangupAsync(
        Guid phoneSystemId,
        Guid systemCallId,
        CancellationToken cancellationToken = default);

    /// <summary>Transfers the call to an extension or an external number.</summary>
    Task<CallControlResponse> TransferAsync(
        Guid phoneSystemId,
        Guid systemCallId,
        string destination,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Answers a ringing call on behalf of the console user.
    /// </summary>
    Task<CallControlResponse> PickupAsync(
        Guid phoneSystemId,
        Guid systemCallId,
        CancellationToken cancellationToken = default);

    /// <summary>Listen / Whisper / Barge.</summary>
    Task<CallControlResponse> MonitorAsync(
        Guid phoneSystemId,
        Guid systemCallId,
        ConsoleMonitorMode mode,
        string? idempotencyKey,
        CancellationToken cancellationToken = default);
}
