/*
 * Defines the JSON shape of a finished call's record: CallCompletedMessage holds identifiers,
 * parties, timings, outcome, recording and quality data, and embeds a list of RoutingStepMessage
 * entries and an optional CallQualityMetrics object. Each settable property carries an explicit
 * camelCase JSON name, so the wire names stay fixed even if a C# property is renamed. When a
 * payload omits them, non-nullable strings and collections stay at their empty initial values
 * rather than null, while nullable members stay null.
 */
using System.Text.Json.Serialization;
using DataModels.Enums;

namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Message sent by Call Agent when a call completes.
/// Contains full CDR (Call Detail Record) data.
/// </summary>
public class CallCompletedMessage : CallAgentMessage
{
    /// <summary>
    /// Get-only, so deserialization cannot change it, and the discriminator always comes from the
    /// concrete class rather than from the payload.
    /// </summary>
    public override string MessageType => "CallCompleted";

    [JsonPropertyName("systemCallId")]
    public Guid SystemCallId { get; set; }

    [JsonPropertyName("sipCallId")]
    public string SipCallId { get; set; } = string.Empty;

    [JsonPropertyName("mediaCallId")]
    public string? MediaCallId { get; set; }

    [JsonPropertyName("phoneSystemId")]
    public Guid PhoneSystemId { get; set; }

    [JsonPropertyName("organisationId")]
    public Guid OrganisationId { get; set; }

    [JsonPropertyName("extensionId")]
    public Guid? ExtensionId { get; set; }

    [JsonPropertyName("carrierId")]
    public Guid? CarrierId { get; set; }

    /// <summary>
    /// The enum properties here have no converter attribute, so whether they travel as numbers or
    /// names depends on the serializer options, and sender and receiver must use the same options.
    /// </summary>
    [JsonPropertyName("direction")]
    public CallDirection Direction { get; set; }

    [JsonPropertyName("callerNumber")]
    public string CallerNumber { get; set; } = string.Empty;

    [JsonPropertyName("calledNumber")]
    public string CalledNumber { get; set; } = string.Empty;

    [JsonPropertyName("callerName")]
    public string? CallerName { get; set; }

    [JsonPropertyName("startTimeUtc")]
    public DateTime StartTimeUtc { get; set; }

    /// <summary>
    /// Nullable, unlike StartTimeUtc and EndTimeUtc: a missing value stays null, whereas the
    /// non-nullable timestamps fall back to DateTime.MinValue when absent from the payload.
    /// </summary>
    [JsonPropertyName("answerTimeUtc")]
    public DateTime? AnswerTimeUtc { get; set; }

    [JsonPropertyName("endTimeUtc")]
    public DateTime EndTimeUtc { get; set; }

    [JsonPropertyName("billableSeconds")]
    public int BillableSeconds { get; set; }

    [JsonPropertyName("disposition")]
    public CallDisposition Disposition { get; set; }

    [JsonPropertyName("dispositionDetail")]
    public string? DispositionDetail { get; set; }

    [JsonPropertyName("sipResponseCode")]
    public string? SipResponseCode { get; set; }

    [JsonPropertyName("wasRecorded")]
    public bool WasRecorded { get; set; }

    [JsonPropertyName("recordingFilePath")]
    public string? RecordingFilePath { get; set; }

    /// <summary>
    /// Size is in kilobytes here, whereas the recording messages report FileSizeBytes, so convert
    /// before comparing the two.
    /// </summary>
    [JsonPropertyName("recordingFileSizeKb")]
    public long? RecordingFileSizeKb { get; set; }

    [JsonPropertyName("qualityMetrics")]
    public CallQualityMetrics? QualityMetrics { get; set; }

    /// <summary>
    /// Starts as an empty list, so a call with no recorded steps serializes as [] rather than null.
    /// </summary>
    [JsonPropertyName("routingJourney")]
    public List<RoutingStepMessage> RoutingJourney { get; set; } = new();

    /// <summary>
    /// Variables set during call processing (for enrichment rules)
    /// </summary>
    [JsonPropertyName("variables")]
    public Dictionary<string, string> Variables { get; set; } = new();

    /// <summary>
    /// Request transcription for this call recording
    /// </summary>
    [JsonPropertyName("transcribeRecording")]
    public bool TranscribeRecording { get; set; }

    /// <summary>
    /// Generate AI summary from transcription (implies TranscribeRecording)
    /// </summary>
    [JsonPropertyName("generateCallSummary")]
    public bool GenerateCallSummary { get; set; }

    /// <summary>
    /// Detect action items from call transcription
    /// </summary>
    [JsonPropertyName("detectActions")]
    public bool DetectActions { get; set; }
}

/// <summary>
/// Routing step recorded during call journey
/// </summary>
public class RoutingStepMessage
{
    [JsonPropertyName("blockId")]
    public Guid BlockId { get; set; }

    [JsonPropertyName("blockType")]
    public string BlockType { get; set; } = string.Empty;

    [JsonPropertyName("blockName")]
    public string BlockName { get; set; } = string.Empty;

    [JsonPropertyName("enteredAtUtc")]
    public DateTime EnteredAtUtc { get; set; }

    /// <summary>
    /// Nullable, so a step can carry an entry time with no exit time; an absent value stays null.
    /// </summary>
    [JsonPropertyName("exitedAtUtc")]
    public DateTime? ExitedAtUtc { get; set; }

    [JsonPropertyName("outputKey")]
    public string? OutputKey { get; set; }
}

/// <summary>
/// Call quality metrics from RTP analysis
/// </summary>
public class CallQualityMetrics
{
    /// <summary>
    /// Every metric is nullable, so each can be reported on its own, and a missing metric reads as
    /// null rather than zero.
    /// </summary>
    [JsonPropertyName("mosScore")]
    public decimal? MosScore { get; set; }

    [JsonPropertyName("packetLossPercent")]
    public decimal? PacketLossPercent { get; set; }

    [JsonPropertyName("jitterMs")]
    public int? JitterMs { get; set; }

    [JsonPropertyName("rtpPacketsReceived")]
    public long? RtpPacketsReceived { get; set; }

    [JsonPropertyName("rtpPacketsLost")]
    public long? RtpPacketsLost { get; set; }
}
