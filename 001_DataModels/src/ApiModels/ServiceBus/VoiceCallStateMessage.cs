using System.Text.Json.Serialization;

namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Base for voice-system call/dialog state snapshots published by Vitalpbx and Vodafone
/// tac-aaa-poc instances and consumed by the Portal's DashboardConsumer. One concrete
/// type per voice system.
/// </summary>
public abstract class VoiceCallStateMessage : CallAgentMessage
{
    /// <summary>
    /// Local PhoneSystems.Id identifying the voice instance that emitted the snapshot.
    /// Used by the consumer as the in-memory cache key within each system's dashboard.
    /// </summary>
    [JsonPropertyName("phoneSystemId")]
    public Guid PhoneSystemId { get; set; }

    /// <summary>
    /// Per-handler monotonic sequence number. Resets on handler restart. Consumers may
    /// use this to detect out-of-order delivery.
    /// </summary>
    [JsonPropertyName("sequenceNumber")]
    public long SequenceNumber { get; set; }

    /// <summary>
    /// Wall-clock time the snapshot was captured by the emitting system.
    /// </summary>
    [JsonPropertyName("observedAtUtc")]
    public DateTime ObservedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Not serialized; the "D" format gives the hyphenated lowercase form, so keys for the same
    /// system always compare equal.
    /// </summary>
    [JsonIgnore]
    public string SessionKey => PhoneSystemId.ToString("D");
}
