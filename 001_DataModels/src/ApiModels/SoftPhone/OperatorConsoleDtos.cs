/*
 * Data bodies of the operator console API: a context answer naming the operator, permitted actions
 * and queues; a live snapshot of extension lamps and queue waiters; directory search results; and
 * four action requests that each carry an IdempotencyKey. Only CallControlResponse holds code: its
 * Fail helper builds a failed answer. List properties start as empty lists, so an object built
 * without them has empty collections, not null.
 */
namespace DataModels.ApiModels.OperatorConsole;

// Bodies of the operator console API (/api/v1/console/...) as the softphone's ConsoleApiClient reads
// and sends them.

/// <summary>A phone system the signed-in user may run the console for.</summary>
public class ConsolePhoneSystemInfo
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Domain { get; set; }
    public string? OrganisationName { get; set; }
}

/// <summary>Who operates the console, what they may do, and the phone system's queues.</summary>
public class ConsoleContextResponse
{
    public Guid PhoneSystemId { get; set; }
    public string PhoneSystemName { get; set; } = string.Empty;
    public string? OrganisationName { get; set; }
    /// <summary>
    /// Null when the response carries no operator details.
    /// </summary>
    public ConsoleOperatorInfo? Operator { get; set; }
    /// <summary>Names of the console actions the operator may use.</summary>
    public List<string> AllowedActions { get; set; } = new();
    /// <summary>
    /// A value type, so never null; when not set it holds the enum's zero value.
    /// </summary>
    public MonitorDelivery MonitorDelivery { get; set; }
    public List<ConsoleQueueInfo> Queues { get; set; } = new();
}

public class ConsoleOperatorInfo
{
    public Guid UserId { get; set; }
    public string? Name { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// ExtensionId and ExtensionNumber are both nullable, so an operator may have no extension.
    /// </summary>
    public Guid? ExtensionId { get; set; }
    public string? ExtensionNumber { get; set; }
}

public class ConsoleQueueInfo
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

/// <summary>The live board: every extension's lamp data and every queue's waiting callers.</summary>
public class ConsoleStateResponse
{
    public Guid PhoneSystemId { get; set; }
    public long Version { get; set; }
    public DateTime GeneratedAt { get; set; }
    public List<ConsoleExtensionState> Extensions { get; set; } = new();
    public List<ConsoleQueueState> Queues { get; set; } = new();
}

public class ConsoleExtensionState
{
    public Guid Id { get; set; }
    public string ExtensionNumber { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>"Registered" or "Unregistered".</summary>
    public string? RegistrationStatus { get; set; }
    public string? PresenceStatus { get; set; }
    /// <summary>"Idle", "Ringing", "Calling", "Connected" or "Held".</summary>
    public string? CallStatus { get; set; }
    /// <summary>
    /// Null when no call is attached; CallStatus is a separate string, and nothing here keeps the
    /// two in step.
    /// </summary>
    public ConsoleCallInfo? CurrentCall { get; set; }
}

public class ConsoleCallInfo
{
    public Guid SystemCallId { get; set; }
    public string? Direction { get; set; }
    public string? State { get; set; }
    public string? PeerNumber { get; set; }
    public string? PeerName { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? AnsweredAt { get; set; }
}

public class ConsoleQueueState
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Its own field, not counted from WaitingCallers here, so it need not equal
    /// WaitingCallers.Count.
    /// </summary>
    public int WaitingCount { get; set; }
    /// <summary>
    /// Whole seconds; nothing in this type derives it from the waiters' WaitSeconds.
    /// </summary>
    public int LongestWaitSeconds { get; set; }
    public List<ConsoleWaitingCaller> WaitingCallers { get; set; } = new();
}

public class ConsoleWaitingCaller
{
    public Guid SystemCallId { get; set; }
    public int Position { get; set; }
    public string? CallerNumber { get; set; }
    public string? CallerName { get; set; }
    /// <summary>
    /// WaitingSince and WaitSeconds are both carried as sent; neither is computed from the other
    /// here.
    /// </summary>
    public DateTime WaitingSince { get; set; }
    public int WaitSeconds { get; set; }
}

/// <summary>Console directory search results (extensions and contacts).</summary>
public class ConsoleDirectoryResponse
{
    public string? Query { get; set; }
    public List<ConsoleDirectoryEntry> Entries { get; set; } = new();
    /// <summary>
    /// Carried apart from Entries, so it need not equal Entries.Count.
    /// </summary>
    public int TotalCount { get; set; }
}

public class ConsoleDirectoryEntry
{
    /// <summary>"Extension" or "Contact".</summary>
    public string Type { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public Guid? ExtensionId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A free-form string, the same shape as the Destination of OriginateActionRequest and
    /// TransferActionRequest.
    /// </summary>
    public string Destination { get; set; } = string.Empty;
    public string? DisplayDetail { get; set; }
    public string? CallStatus { get; set; }
    public string? RegistrationStatus { get; set; }
}

public class OriginateActionRequest
{
    public string Destination { get; set; } = string.Empty;
    /// <summary>
    /// Starts empty; the caller sets it, and CallControlResponse has its own IdempotencyKey field
    /// to answer with.
    /// </summary>
    public string IdempotencyKey { get; set; } = string.Empty;
}

public class CallTargetedActionRequest
{
    public Guid SystemCallId { get; set; }
    public string IdempotencyKey { get; set; } = string.Empty;
}

public class TransferActionRequest
{
    public Guid SystemCallId { get; set; }
    public string Destination { get; set; } = string.Empty;
    public string IdempotencyKey { get; set; } = string.Empty;
}

public class MonitorActionRequest
{
    public Guid SystemCallId { get; set; }
    /// <summary>
    /// An enum value; left unset it holds the enum's zero value.
    /// </summary>
    public ConsoleMonitorMode Mode { get; set; }
    public string IdempotencyKey { get; set; } = string.Empty;
}

/// <summary>The typed answer to every console action; a failure carries one of <see cref="CallControlCodes"/>.</summary>
public class CallControlResponse
{
    public bool Success { get; set; }
    public string? ErrorCode { get; set; }
    public string? Message { get; set; }
    public Guid? SystemCallId { get; set; }
    public string? IdempotencyKey { get; set; }
    public Guid? MonitorSessionId { get; set; }

    /// <summary>
    /// Sets only Success to false, ErrorCode and Message; SystemCallId, IdempotencyKey and
    /// MonitorSessionId stay null. For example Fail(code, text) gives Success false, ErrorCode code
    /// and Message text.
    /// </summary>
    public static CallControlResponse Fail(string errorCode, string message) =>
        new() { Success = false, ErrorCode = errorCode, Message = message };
}
