using DataModels.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Comprehensive audit logging entity for compliance and security auditing
    /// Logs all significant changes across the system including user access, data modifications, and compliance events
    /// </summary>
    public class AuditLog
    {
        /// <summary>
        /// Primary key. The entry's time lives in TimestampUtc, defaulted when the object is
        /// constructed; DateOnly and HourOfDay are not derived from it here, so whoever writes the
        /// entry must fill them from that same timestamp or date and hour queries will disagree
        /// with it. Example: a TimestampUtc of 14:37 on some day gives DateOnly at midnight of that
        /// day and HourOfDay 14. Success defaults to true, so a failed action must set it to false
        /// explicitly alongside ErrorMessage.
        /// </summary>
        public Guid Id { get; set; }

        // Who made the change
        /// <summary>
        /// User ID of the person who made the change (null for system actions)
        /// </summary>
        public string? UserId { get; set; }

        /// <summary>
        /// User email address (denormalized for compliance - preserved even if user deleted)
        /// </summary>
        [MaxLength(255)]
        public string? UserEmail { get; set; }

        /// <summary>
        /// Full name of the user (denormalized for compliance)
        /// </summary>
        [MaxLength(100)]
        public string? UserFullName { get; set; }

        /// <summary>
        /// Organisation ID context (null for system-wide actions)
        /// </summary>
        public Guid? OrganisationId { get; set; }

        // What was done
        /// <summary>
        /// Type of action performed
        /// </summary>
        public AuditAction Action { get; set; }

        /// <summary>
        /// Entity type that was affected (e.g., "CallDetailRecord", "Service", "Appointment")
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string EntityType { get; set; } = null!;

        /// <summary>
        /// ID of the affected entity (for deep linking and data access)
        /// </summary>
        public Guid? EntityId { get; set; }

        /// <summary>
        /// Name/identifier of the affected entity for easy reading
        /// </summary>
        [MaxLength(255)]
        public string? EntityName { get; set; }

        // Change details
        /// <summary>
        /// Values before the change was made (JSON serialized)
        /// </summary>
        public string? OldValues { get; set; }

        /// <summary>
        /// Values after the change (JSON serialized)
        /// </summary>
        public string? NewValues { get; set; }

        /// <summary>
        /// Specific properties that were changed (CSV format)
        /// </summary>
        public string? ChangedProperties { get; set; }

        // Context
        /// <summary>
        /// IP address of the client making the request (for security forensics)
        /// </summary>
        [MaxLength(50)]
        public string? IpAddress { get; set; }

        /// <summary>
        /// User agent string from the HTTP request
        /// </summary>
        [MaxLength(500)]
        public string? UserAgent { get; set; }

        /// <summary>
        /// Session ID for correlating multiple actions in the same session
        /// </summary>
        [MaxLength(100)]
        public string? SessionId { get; set; }

        // Additional metadata
        /// <summary>
        /// Additional description or notes about the action
        /// </summary>
        [MaxLength(1000)]
        public string? Description { get; set; }

        /// <summary>
        /// Reason/justification for the action (especially important for deletions and access)
        /// </summary>
        [MaxLength(500)]
        public string? Reason { get; set; }

        /// <summary>
        /// Whether the action was successful
        /// </summary>
        public bool Success { get; set; } = true;

        /// <summary>
        /// Error message if the action failed
        /// </summary>
        [MaxLength(500)]
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Duration of the action in milliseconds (for performance monitoring)
        /// </summary>
        public int? DurationMs { get; set; }

        /// <summary>
        /// Correlation ID for tracking related actions across multiple systems
        /// </summary>
        [MaxLength(100)]
        public string? CorrelationId { get; set; }

        // Compliance fields
        /// <summary>
        /// Indicates if this action is related to compliance monitoring
        /// </summary>
        public bool IsComplianceRelated { get; set; }

        /// <summary>
        /// Indicates if this audit entry requires review
        /// </summary>
        public bool RequiresReview { get; set; }

        /// <summary>
        /// Timestamp when this audit entry was reviewed by compliance team
        /// </summary>
        public DateTime? ReviewedAtUtc { get; set; }

        /// <summary>
        /// User who reviewed this audit entry
        /// </summary>
        public string? ReviewedByUserId { get; set; }

        // Indexing and performance
        /// <summary>
        /// Date portion of the timestamp for efficient date-based queries and partitioning
        /// </summary>
        public DateTime DateOnly { get; set; }

        /// <summary>
        /// Hour of the day (0-23) for time-based analysis
        /// </summary>
        public int HourOfDay { get; set; }

        /// <summary>
        /// Timestamp of the action in UTC
        /// </summary>
        public DateTime TimestampUtc { get; set; } = DateTime.UtcNow;
    }
}
