using System.Text.Json.Serialization;
using DataModels.Enums;

namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Message sent by Call Agent when a voicemail recording is ready.
/// </summary>
public class RecordingReadyMessage : CallAgentMessage
{
    /// <summary>
    /// The discriminator string is fixed per type, so renaming it changes which handler a published
    /// message reaches.
    /// </summary>
    public override string MessageType => "RecordingReady";

    [JsonPropertyName("systemCallId")]
    public Guid SystemCallId { get; set; }

    [JsonPropertyName("phoneSystemId")]
    public Guid PhoneSystemId { get; set; }

    [JsonPropertyName("organisationId")]
    public Guid OrganisationId { get; set; }

    /// <summary>
    /// Local path where the recording was saved
    /// </summary>
    [JsonPropertyName("localFilePath")]
    public string LocalFilePath { get; set; } = string.Empty;

    /// <summary>
    /// Type of recording (Voicemail, CallAnswering, Announcement)
    /// </summary>
    [JsonPropertyName("recordingType")]
    public RecordingType RecordingType { get; set; }

    /// <summary>
    /// File format (wav, mp3, etc.)
    /// </summary>
    [JsonPropertyName("fileFormat")]
    public string FileFormat { get; set; } = "wav";

    /// <summary>
    /// File size in bytes
    /// </summary>
    [JsonPropertyName("fileSizeBytes")]
    public long FileSizeBytes { get; set; }

    /// <summary>
    /// Duration in seconds
    /// </summary>
    [JsonPropertyName("durationSeconds")]
    public int DurationSeconds { get; set; }

    /// <summary>
    /// Sample rate (8000, 16000, 48000)
    /// </summary>
    [JsonPropertyName("sampleRate")]
    public int SampleRate { get; set; } = 8000;

    /// <summary>
    /// Is stereo (2 channels) or mono
    /// </summary>
    [JsonPropertyName("isStereo")]
    public bool IsStereo { get; set; }

    /// <summary>
    /// Mailbox number for voicemail
    /// </summary>
    [JsonPropertyName("mailboxNumber")]
    public string? MailboxNumber { get; set; }

    /// <summary>
    /// Original caller's phone number
    /// </summary>
    [JsonPropertyName("callerNumber")]
    public string CallerNumber { get; set; } = string.Empty;

    /// <summary>
    /// Number that was called
    /// </summary>
    [JsonPropertyName("calledNumber")]
    public string CalledNumber { get; set; } = string.Empty;

    /// <summary>
    /// Original call start time
    /// </summary>
    [JsonPropertyName("recordingStartUtc")]
    public DateTime RecordingStartUtc { get; set; }

    /// <summary>
    /// Original call end time
    /// </summary>
    [JsonPropertyName("recordingEndUtc")]
    public DateTime RecordingEndUtc { get; set; }

    /// <summary>
    /// Type of voicemail that was recorded
    /// </summary>
    [JsonPropertyName("voicemailType")]
    public string? VoicemailType { get; set; }
}

/// <summary>
/// Message sent by Call Agent after RecordingProcessor worker has processed the recording.
/// Contains blob storage location and audio format information.
/// </summary>
public class RecordingProcessedMessage : CallAgentMessage
{
    /// <summary>
    /// The discriminator string is fixed per type, so renaming it changes which handler a published
    /// message reaches.
    /// </summary>
    public override string MessageType => "RecordingProcessed";

    [JsonPropertyName("systemCallId")]
    public Guid SystemCallId { get; set; }

    [JsonPropertyName("phoneSystemId")]
    public Guid PhoneSystemId { get; set; }

    [JsonPropertyName("organisationId")]
    public Guid OrganisationId { get; set; }

    /// <summary>
    /// Blob storage URL
    /// </summary>
    [JsonPropertyName("blobUrl")]
    public string BlobUrl { get; set; } = string.Empty;

    /// <summary>
    /// Blob storage path/name (e.g., org/system/call/recording.wav)
    /// </summary>
    [JsonPropertyName("blobPath")]
    public string BlobPath { get; set; } = string.Empty;

    /// <summary>
    /// Blob container name
    /// </summary>
    [JsonPropertyName("containerName")]
    public string ContainerName { get; set; } = string.Empty;

    /// <summary>
    /// Type of recording (Voicemail, CallAnswering, Announcement, etc.)
    /// </summary>
    [JsonPropertyName("recordingType")]
    public RecordingType RecordingType { get; set; }

    /// <summary>
    /// File size in bytes after processing
    /// </summary>
    [JsonPropertyName("fileSizeBytes")]
    public long FileSizeBytes { get; set; }

    /// <summary>
    /// Duration in seconds
    /// </summary>
    [JsonPropertyName("durationSeconds")]
    public int DurationSeconds { get; set; }

    /// <summary>
    /// Audio codec (WAV, MP3, etc.)
    /// </summary>
    [JsonPropertyName("codec")]
    public string Codec { get; set; } = "MP3";

    /// <summary>
    /// Sample rate in Hz
    /// </summary>
    [JsonPropertyName("sampleRate")]
    public int SampleRate { get; set; } = 8000;

    /// <summary>
    /// Bit rate in bps (for MP3)
    /// </summary>
    [JsonPropertyName("bitRate")]
    public int BitRate { get; set; } = 32000;

    /// <summary>
    /// Mailbox number for voicemail
    /// </summary>
    [JsonPropertyName("mailboxNumber")]
    public string? MailboxNumber { get; set; }

    /// <summary>
    /// Type of voicemail that was recorded
    /// </summary>
    [JsonPropertyName("voicemailType")]
    public string? VoicemailType { get; set; }

    /// <summary>
    /// Original caller's phone number
    /// </summary>
    [JsonPropertyName("callerNumber")]
    public string CallerNumber { get; set; } = string.Empty;

    /// <summary>
    /// Number that was called
    /// </summary>
    [JsonPropertyName("calledNumber")]
    public string CalledNumber { get; set; } = string.Empty;

    /// <summary>
    /// Whether to trigger transcription
    /// </summary>
    [JsonPropertyName("requestTranscription")]
    public bool RequestTranscription { get; set; } = true;

    /// <summary>
    /// Language hint for transcription (e.g., en-AU, en-US)
    /// </summary>
    [JsonPropertyName("languageHint")]
    public string? LanguageHint { get; set; }
}

/// <summary>
/// Message sent when transcription is complete
/// </summary>
public class TranscriptionCompleteMessage : CallAgentMessage
{
    /// <summary>
    /// The discriminator string is fixed per type, so renaming it changes which handler a published
    /// message reaches.
    /// </summary>
    public override string MessageType => "TranscriptionComplete";

    [JsonPropertyName("systemCallId")]
    public Guid SystemCallId { get; set; }

    [JsonPropertyName("phoneSystemId")]
    public Guid PhoneSystemId { get; set; }

    [JsonPropertyName("organisationId")]
    public Guid OrganisationId { get; set; }

    [JsonPropertyName("recordingType")]
    public RecordingType RecordingType { get; set; }

    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("errorMessage")]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Nullable because a failed transcription carries ErrorMessage instead of transcript data.
    /// </summary>
    [JsonPropertyName("transcriptData")]
    public TranscriptDataMessage? TranscriptData { get; set; }

    // For voicemail transcriptions
    [JsonPropertyName("mailboxNumber")]
    public string? MailboxNumber { get; set; }

    [JsonPropertyName("voicemailType")]
    public string? VoicemailType { get; set; }

    /// <summary>
    /// The recording file path that was transcribed
    /// </summary>
    [JsonPropertyName("recordingBlobUrl")]
    public string RecordingBlobUrl { get; set; } = string.Empty;
}

/// <summary>
/// Transcript data from speech-to-text
/// </summary>
public class TranscriptDataMessage
{
    /// <summary>
    /// Has no initializer, so it stays null when the payload omits it, unlike the other string
    /// fields.
    /// </summary>
    [JsonPropertyName("fullTranscript")]
    public string FullTranscript { get; set; }

    [JsonPropertyName("confidenceScore")]
    public double ConfidenceScore { get; set; }

    [JsonPropertyName("languageCode")]
    public string? LanguageCode { get; set; }

    [JsonPropertyName("totalUtterances")]
    public int TotalUtterances { get; set; }

    [JsonPropertyName("totalDurationSeconds")]
    public double TotalDurationSeconds { get; set; }

    [JsonPropertyName("utterances")]
    public List<TranscriptUtteranceMessage> Utterances { get; set; } = new();

    [JsonPropertyName("callerTranscript")]
    public string? CallerTranscript { get; set; }

    [JsonPropertyName("agentTranscript")]
    public string? AgentTranscript { get; set; }
}

/// <summary>
/// Individual utterance from transcription
/// </summary>
public class TranscriptUtteranceMessage
{
    /// <summary>
    /// Offsets are in seconds measured from the start of the recording, kept as doubles for
    /// sub-second precision.
    /// </summary>
    [JsonPropertyName("offsetSeconds")]
    public double OffsetSeconds { get; set; }

    [JsonPropertyName("durationSeconds")]
    public double DurationSeconds { get; set; }

    [JsonPropertyName("confidence")]
    public double Confidence { get; set; }

    [JsonPropertyName("text")]
    public string Text { get; set; } = string.Empty;

    [JsonPropertyName("speaker")]
    public string Speaker { get; set; } = string.Empty;

    [JsonPropertyName("channel")]
    public string Channel { get; set; } = string.Empty;
}
