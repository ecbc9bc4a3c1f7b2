using System;

namespace DataModels.ApiModels.CRM
{
    /// <summary>
    /// Call activity data to be synced to CRM system
    /// </summary>
    public class CrmCallActivity
    {
        /// <summary>
        /// May be null when no CRM contact is linked to the call.
        /// </summary>
        public string? ContactId { get; set; }

        /// <summary>
        /// Ties the activity back to the call detail record it was built from.
        /// </summary>
        public Guid CallDetailRecordId { get; set; }

        public string Direction { get; set; } // inbound/outbound

        public int DurationSeconds { get; set; }

        /// <summary>
        /// Null means no outcome has been recorded for the call.
        /// </summary>
        public string? Outcome { get; set; } // answered, missed, voicemail, busy, failed

        public string FromNumber { get; set; }

        public string ToNumber { get; set; }

        public DateTime StartTime { get; set; }

        public string? Notes { get; set; }

        public string? RecordingUrl { get; set; }

        public string? Transcript { get; set; }

        public string? AiSummary { get; set; }

        public string? ExtensionNumber { get; set; }

        public string? ExtensionName { get; set; }
    }
}
