using DataModels.ApiModels.SoftPhone;

namespace Softphone.Shared.Models;

/// <summary>One finished call as the call history keeps it.</summary>
public class CallRecord
{
    public Guid Id { get; set; }
    /// <summary>Server-side call id, when the call was logged with the API.</summary>
    public Guid? SystemCallId { get; set; }
    public Guid AccountId { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public string FromNumber { get; set; } = string.Empty;
    public string? FromName { get; set; }
    public string ToNumber { get; set; } = string.Empty;
    public string? ToName { get; set; }
    public CallDirection Direction { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? AnsweredTime { get; set; }
    public DateTime EndTime { get; set; }
    public CallEndReason EndReason { get; set; }
    public bool IsMissed { get; set; }
    public string? RecordingUrl { get; set; }
    public string? Notes { get; set; }

    /// <summary>Talk time: from answer to end; zero for a call never answered.</summary>
    public TimeSpan Duration => AnsweredTime.HasValue && EndTime > AnsweredTime.Value
        ? EndTime - AnsweredTime.Value
        : TimeSpan.Zero;

    /// <summary>The far party's name (the caller of an inbound call, the callee of an outbound one), else its number.</summary>
    public string GetContactDisplayName()
    {
        var name = Direction == CallDirection.Inbound ? FromName : ToName;
        return string.IsNullOrWhiteSpace(name) ? GetContactNumber() : name;
    }

    /// <summary>The far party's number.</summary>
    public string GetContactNumber() => Direction == CallDirection.Inbound ? FromNumber : ToNumber;
}
