using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.FreeSwitchAgent
{
    /// <summary>
    /// Request sent by Voicemail Processor to notify SIP Switch of processed recording
    /// </summary>
    public class RecordingProcessedRequest
    {
        /// <summary>
        /// CDR correlation ID
        /// </summary>
        [JsonPropertyName("callId")]
        public Guid CallId { get; set; }

        /// <summary>
        /// FreeSWITCH UUID
        /// </summary>
        [JsonPropertyName("freeswitchUuid")]
        public string FreeswitchUuid { get; set; } = string.Empty;

        /// <summary>
        /// Blob storage path for the MP3
        /// </summary>
        [JsonPropertyName("blobPath")]
        public string BlobPath { get; set; }

        /// <summary>
        /// Public URL for the MP3 (from Media API)
        /// </summary>
        [JsonPropertyName("mp3BlobUrl")]
        public string Mp3BlobUrl { get; set; } = string.Empty;

        /// <summary>
        /// Blob container name
        /// </summary>
        [JsonPropertyName("containerName")]
        public string ContainerName { get; set; }

        /// <summary>
        /// MP3 duration in seconds
        /// </summary>
        [JsonPropertyName("durationSeconds")]
        public int DurationSeconds { get; set; }

        /// <summary>
        /// MP3 file size in bytes
        /// </summary>
        [JsonPropertyName("fileSizeBytes")]
        public long FileSizeBytes { get; set; }

        /// <summary>
        /// MP3 codec
        /// </summary>
        [JsonPropertyName("codec")]
        public string Codec { get; set; } = "MP3";

        /// <summary>
        /// MP3 sample rate
        /// </summary>
        [JsonPropertyName("sampleRate")]
        public int SampleRate { get; set; } = 8000;

        /// <summary>
        /// MP3 bit rate
        /// </summary>
        [JsonPropertyName("bitRate")]
        public int BitRate { get; set; } = 32000;

        /// <summary>
        /// Transcription text
        /// </summary>
        [JsonPropertyName("transcript")]
        public string? Transcript { get; set; }

        /// <summary>
        /// Transcription confidence score (0.0 to 1.0)
        /// </summary>
        [JsonPropertyName("transcriptionConfidence")]
        public double? TranscriptionConfidence { get; set; }

        /// <summary>
        /// Enhanced transcript data with speaker separation
        /// </summary>
        [JsonPropertyName("transcriptData")]
        public CallTranscriptData? TranscriptData { get; set; }
        
        /// <summary>
        /// Algorithm processing timestamp
        /// </summary>
        [JsonPropertyName("processedAt")]
        public DateTime ProcessedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Call start time (from CDR)
        /// </summary>
        [JsonPropertyName("startTime")]
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Call end time (when recording stopped)
        /// </summary>
        [JsonPropertyName("endTime")]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Answer time (when call was answered)
        /// </summary>
        [JsonPropertyName("answerTime")]
        public DateTime? AnswerTime { get; set; }

        /// <summary>
        /// Caller's number
        /// </summary>
        [JsonPropertyName("callerNumber")]
        public string CallerNumber { get; set; } = string.Empty;

        /// <summary>
        /// Called number
        /// </summary>
        [JsonPropertyName("calledNumber")]
        public string CalledNumber { get; set; } = string.Empty;

        /// <summary>
        /// Phone system ID
        /// </summary>
        [JsonPropertyName("phoneSystemId")]
        public Guid PhoneSystemId { get; set; }

        /// <summary>
        /// Recording type: full_call or voicemail_leave
        /// </summary>
        [JsonPropertyName("recordingType")]
        public string RecordingType { get; set; } = "full_call";

        /// <summary>
        /// Voicemail type if applicable: extension, group, ivr, ai_agent
        /// </summary>
        [JsonPropertyName("voicemailType")]
        public string VoicemailType { get; set; } = "extension";

        /// <summary>
        /// Mailbox number if voicemail
        /// </summary>
        [JsonPropertyName("mailboxNumber")]
        public string? MailboxNumber { get; set; }

        /// <summary>
        /// Whether transcription was successful
        /// </summary>
        [JsonPropertyName("transcriptionSuccessful")]
        public bool TranscriptionSuccessful { get; set; }

        /// <summary>
        /// Transcription error if failed
        /// </summary>
        [JsonPropertyName("transcriptionError")]
        public string? TranscriptionError { get; set; }
    }
    
    /// <summary>
    /// Structured transcript data with speaker separation and confidence scoring
    /// </summary>
    public class CallTranscriptData
    {
        /// <summary>
        /// Whether transcription was successful
        /// </summary>
        [JsonPropertyName("transcriptionSuccessful")]
        public bool TranscriptionSuccessful { get; set; }
        
        /// <summary>
        /// Transcription error message if failed
        /// </summary>
        [JsonPropertyName("transcriptionError")]
        public string? TranscriptionError { get; set; }
        
        /// <summary>
        /// Overall confidence score (0.0 - 1.0)
        /// </summary>
        [JsonPropertyName("confidenceScore")]
        public double ConfidenceScore { get; set; }
        
        /// <summary>
        /// Language code (e.g., "en-US")
        /// </summary>
        [JsonPropertyName("languageCode")]
        public string? LanguageCode { get; set; }
        
        /// <summary>
        /// Full caller transcript (backward compatibility)
        /// </summary>
        [JsonPropertyName("callerTranscript")]
        public string? CallerTranscript { get; set; }
        
        /// <summary>
        /// Full agent transcript
        /// </summary>
        [JsonPropertyName("agentTranscript")]
        public string? AgentTranscript { get; set; }
        
        /// <summary>
        /// Combined full transcript with speaker labels
        /// </summary>
        [JsonPropertyName("fullTranscript")]
        public string? FullTranscript { get; set; }
        
        /// <summary>
        /// Detailed utterance-level data with speaker information
        /// </summary>
        [JsonPropertyName("utterances")]
        public List<TranscriptUtteranceData> Utterances { get; set; } = new();
        
        /// <summary>
        /// Caller channel number (usually 0)
        /// </summary>
        [JsonPropertyName("callerChannel")]
        public string? CallerChannel { get; set; }
        
        /// <summary>
        /// Agent channel number (usually 1)
        /// </summary>
        [JsonPropertyName("agentChannel")]
        public string? AgentChannel { get; set; }
        
        /// <summary>
        /// Total number of utterances
        /// </summary>
        [JsonPropertyName("totalUtterances")]
        public int TotalUtterances { get; set; }
        
        /// <summary>
        /// Total speaking duration in seconds
        /// </summary>
        [JsonPropertyName("totalDurationSeconds")]
        public double TotalDurationSeconds { get; set; }
        
        /// <summary>
        /// Azure service region used
        /// </summary>
        [JsonPropertyName("azureServiceRegion")]
        public string? AzureServiceRegion { get; set; }
    }
}
