/*
 * Records the CRM sync outcome for one call detail record under one extension CRM configuration,
 * with status, attempt count, last attempt time, any error and flags for an attached recording or
 * transcript.
 */
using DataModels.EntityModels.Platform.CallingPoints;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Tracks CRM activity creation outcomes per CDR per extension. Ensures idempotent sync —
    /// a CDR is only synced to a given extension's CRM once.
    /// </summary>
    [Table("ExtensionCrmActivityLogs")]
    public class ExtensionCrmActivityLog
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid ExtensionCrmConfigurationId { get; set; }

        [ForeignKey("ExtensionCrmConfigurationId")]
        public virtual ExtensionCrmConfiguration ExtensionCrmConfiguration { get; set; }

        [Required]
        public Guid CallDetailRecordId { get; set; }

        [MaxLength(100)]
        public string? CrmActivityId { get; set; }

        [Required]
        public CrmSyncStatus SyncStatus { get; set; }

        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Required on an int never fails, so a row with no attempts counted holds 0.
        /// </summary>
        [Required]
        public int AttemptCount { get; set; }

        public DateTime? LastAttemptUtc { get; set; }

        /// <summary>
        /// No default is given here, so an unassigned value is DateTime.MinValue rather than the
        /// current time.
        /// </summary>
        [Required]
        public DateTime CreatedUtc { get; set; }

        public bool RecordingAttached { get; set; }

        public bool TranscriptAttached { get; set; }

        public string? UserNotes { get; set; }
    }
}
