using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a single follow-up action or task extracted from a call transcript.
    /// </summary>
    public class CallFollowUpAction
    {
        /// <summary>
        /// Primary key. AssignedTo and Priority are free text limited to 20 characters, not enums,
        /// so values outside Caller, Agent or Unknown and High, Medium or Low are not rejected by
        /// the model. IsCompleted, CompletedAt and CompletedBy must be set together, because
        /// nothing here keeps them consistent.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Foreign key to the CallTranscript.
        /// </summary>
        public Guid CallTranscriptId { get; set; }

        /// <summary>
        /// Navigation property to the CallTranscript.
        /// </summary>
        public virtual CallTranscript? CallTranscript { get; set; }

        /// <summary>
        /// Description of the action to be taken.
        /// </summary>
        [Required]
        public string ActionDescription { get; set; } = null!;

        /// <summary>
        /// Who is assigned to this action: Caller, Agent, or Unknown.
        /// </summary>
        [Required]
        [MaxLength(20)]
        public string AssignedTo { get; set; } = null!;

        /// <summary>
        /// Priority of the action: High, Medium, or Low.
        /// </summary>
        [MaxLength(20)]
        public string? Priority { get; set; }

        /// <summary>
        /// Suggested due date if mentioned in the call (e.g. "tomorrow", "end of week").
        /// </summary>
        public DateTime? SuggestedDueDate { get; set; }

        /// <summary>
        /// Whether this action is completed.
        /// </summary>
        public bool IsCompleted { get; set; } = false;

        /// <summary>
        /// Timestamp when the action was completed.
        /// </summary>
        public DateTime? CompletedAt { get; set; }

        /// <summary>
        /// UserId of the person who completed this action.
        /// </summary>
        [MaxLength(200)]
        public string? CompletedBy { get; set; }

        /// <summary>
        /// Position in the call when this action was mentioned (offset in seconds).
        /// </summary>
        public double? MentionedAtSeconds { get; set; }
    }
}
