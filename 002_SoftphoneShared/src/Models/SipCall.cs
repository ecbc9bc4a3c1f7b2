using DataModels.ApiModels.SoftPhone;

namespace Softphone.Shared.Models;

/// <summary>A call in progress as <c>CallStateService</c> tracks it.</summary>
public class SipCall
{
    public Guid Id { get; set; }
    public Guid AccountId { get; set; }
    /// <summary>The call id the API gave when the call was placed.</summary>
    public string? CallId { get; set; }
    public string RemoteNumber { get; set; } = string.Empty;
    public string? RemoteName { get; set; }
    public CallDirection Direction { get; set; }
    public CallState State { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? ConnectedTime { get; set; }
    public DateTime? EndTime { get; set; }
    public CallEndReason? EndReason { get; set; }
    public bool IsMuted { get; set; }
    public bool IsOnHold { get; set; }
    public bool IsRecording { get; set; }
    public bool IsSpeakerOn { get; set; }
    public string? RecordingPath { get; set; }
    public string? Notes { get; set; }
}
