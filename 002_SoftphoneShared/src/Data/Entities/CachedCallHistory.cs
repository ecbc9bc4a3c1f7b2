/*
 * Row shape of the local call history cache. LocalDbContext keys it on Id and makes CallId unique,
 * so each call is stored once however often it is synced.
 */
namespace Softphone.Shared.Data.Entities;

/// <summary>One call in the local call history (table "CallHistory").</summary>
public class CachedCallHistory
{
    /// <summary>
    /// A local key only; CallId is the value that identifies the call across syncs.
    /// </summary>
    public int Id { get; set; }
    public Guid CallId { get; set; }
    public string Direction { get; set; } = string.Empty;
    public string FromNumber { get; set; } = string.Empty;
    public string ToNumber { get; set; } = string.Empty;
    public string? FromDisplayName { get; set; }
    public string? ToDisplayName { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public int DurationSeconds { get; set; }
    public string Disposition { get; set; } = string.Empty;
    public string? RecordingUrl { get; set; }
    public DateTime LastSynced { get; set; }
    /// <summary>
    /// AccountId is indexed together with StartTime, which serves per-account history listed by
    /// time.
    /// </summary>
    public Guid AccountId { get; set; }
    public string? AccountName { get; set; }
    public DateTime? AnsweredTime { get; set; }
    public bool IsMissed { get; set; }
    public string? EndReason { get; set; }
    public string? Notes { get; set; }
    public Guid? SystemCallId { get; set; }
}
