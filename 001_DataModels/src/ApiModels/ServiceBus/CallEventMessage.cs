/*
 * Defines the JSON shape of a live call event, tied to a call by SystemCallId and tagged with an
 * EventType. Nullable fields link it to an extension, routing block or queue, and stay null when
 * the event does not carry them.
 */
using System.Text.Json.Serialization;
using DataModels.Enums;

namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Message sent by Call Agent for real-time call events.
/// Used for dashboards, presence, and monitoring.
/// </summary>
public class CallEventMessage : CallAgentMessage
{
    /// <summary>
    /// Get-only, so deserialization cannot overwrite the discriminator set by this class.
    /// </summary>
    public override string MessageType => "CallEvent";

    [JsonPropertyName("systemCallId")]
    public Guid SystemCallId { get; set; }

    [JsonPropertyName("phoneSystemId")]
    public Guid PhoneSystemId { get; set; }

    [JsonPropertyName("organisationId")]
    public Guid OrganisationId { get; set; }

    [JsonPropertyName("eventType")]
    public CallEventType EventType { get; set; }

    [JsonPropertyName("callerNumber")]
    public string CallerNumber { get; set; } = string.Empty;

    [JsonPropertyName("calledNumber")]
    public string CalledNumber { get; set; } = string.Empty;

    [JsonPropertyName("direction")]
    public CallDirection Direction { get; set; }

    [JsonPropertyName("extensionId")]
    public Guid? ExtensionId { get; set; }

    [JsonPropertyName("extensionNumber")]
    public string? ExtensionNumber { get; set; }

    [JsonPropertyName("currentBlockId")]
    public Guid? CurrentBlockId { get; set; }

    [JsonPropertyName("currentBlockType")]
    public string? CurrentBlockType { get; set; }

    [JsonPropertyName("queueId")]
    public Guid? QueueId { get; set; }

    /// <summary>
    /// A nullable int, so a missing position stays null and is not confused with position 0.
    /// </summary>
    [JsonPropertyName("queuePosition")]
    public int? QueuePosition { get; set; }

    /// <summary>
    /// Additional event-specific data
    /// </summary>
    [JsonPropertyName("eventData")]
    public Dictionary<string, string> EventData { get; set; } = new();
}
