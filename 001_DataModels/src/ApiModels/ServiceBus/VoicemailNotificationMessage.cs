/*
 * Defines the JSON payload for a voicemail, identified by VoicemailId and linked to its call,
 * phone system and organisation. It carries caller details, the recording URL, optional text and
 * two processing flags.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Message sent by Call Agent when voicemail is available.
/// Triggers notifications and optional transcription.
/// </summary>
public class VoicemailNotificationMessage : CallAgentMessage
{
    public override string MessageType => "VoicemailNotification";

    [JsonPropertyName("systemCallId")]
    public Guid SystemCallId { get; set; }

    [JsonPropertyName("phoneSystemId")]
    public Guid PhoneSystemId { get; set; }

    [JsonPropertyName("organisationId")]
    public Guid OrganisationId { get; set; }

    [JsonPropertyName("voicemailId")]
    public Guid VoicemailId { get; set; }

    [JsonPropertyName("mailboxNumber")]
    public string MailboxNumber { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to "extension" when the payload omits voicemailType, and as a plain string, not an
    /// enum, any value is accepted.
    /// </summary>
    [JsonPropertyName("voicemailType")]
    public string VoicemailType { get; set; } = "extension";

    [JsonPropertyName("callerNumber")]
    public string CallerNumber { get; set; } = string.Empty;

    [JsonPropertyName("callerName")]
    public string? CallerName { get; set; }

    [JsonPropertyName("leftAtUtc")]
    public DateTime LeftAtUtc { get; set; }

    [JsonPropertyName("durationSeconds")]
    public int DurationSeconds { get; set; }

    [JsonPropertyName("recordingBlobUrl")]
    public string RecordingBlobUrl { get; set; } = string.Empty;

    /// <summary>
    /// Nullable and independent of TranscribeVoicemail, since nothing in this class links the two.
    /// </summary>
    [JsonPropertyName("transcription")]
    public string? Transcription { get; set; }

    /// <summary>
    /// Has no converter attribute, so whether it travels as a number or as a name depends on the
    /// serializer options.
    /// </summary>
    [JsonPropertyName("priority")]
    public VoicemailPriority Priority { get; set; }

    [JsonPropertyName("transcribeVoicemail")]
    public bool TranscribeVoicemail { get; set; }

    [JsonPropertyName("generateVoicemailSummary")]
    public bool GenerateVoicemailSummary { get; set; }
}
