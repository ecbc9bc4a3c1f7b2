/*
 * Holds one calling point's recording, transcription, summary and action-detection switches,
 * serialised under camelCase JSON names and stamped with the time it was cached.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.CallAgent;

/// <summary>
/// Calling point call settings
/// </summary>
public class CallingPointCallSettings
{
    [JsonPropertyName("callingPointId")]
    public Guid CallingPointId { get; set; }

    [JsonPropertyName("phoneSystemId")]
    public Guid? PhoneSystemId { get; set; }

    [JsonPropertyName("organisationId")]
    public Guid OrganisationId { get; set; }

    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }

    /// <summary>
    /// Defaults to an empty string, so a newly constructed instance does not carry null here.
    /// </summary>
    [JsonPropertyName("callingPointType")]
    public string CallingPointType { get; set; } = string.Empty;

    [JsonPropertyName("recordInbound")]
    public bool RecordInbound { get; set; }

    [JsonPropertyName("recordOutbound")]
    public bool RecordOutbound { get; set; }

    [JsonPropertyName("transcribeCalls")]
    public bool TranscribeCalls { get; set; }

    [JsonPropertyName("generateCallSummary")]
    public bool GenerateCallSummary { get; set; }

    [JsonPropertyName("detectCallActions")]
    public bool DetectCallActions { get; set; }

    [JsonPropertyName("outboundPresentationNumber")]
    public string? OutboundPresentationNumber { get; set; }

    /// <summary>
    /// Set to the current UTC time when an instance is constructed. A cachedAtUtc value in incoming
    /// JSON replaces it during deserialisation.
    /// </summary>
    [JsonPropertyName("cachedAtUtc")]
    public DateTime CachedAtUtc { get; set; } = DateTime.UtcNow;
}
