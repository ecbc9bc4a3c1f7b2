using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Records;

#region ScriptExecutionLog

/// <summary>
/// Records that a voice application script was executed during a call, capturing timing, outcome, and error details.
/// </summary>
public class ScriptExecutionLog
{
    #region Properties

    /// <summary>
    /// Gets or sets the unique identifier for this execution log entry.
    /// </summary>
    [Key]
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the unique identifier for the call that triggered this script execution.
    /// </summary>
    [Required]
    [MaxLength(128)]
    public string CallUuid { get; set; } = string.Empty;

    /// <summary>
    /// Identifies the platform-owner of this record.
    /// Used to partition usage and cost analytics by tenant.
    /// </summary>
    [Required]
    public Guid OrganisationId { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the platform voice application.
    /// </summary>
    public Guid? PlatformScriptAppId { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the customer voice application.
    /// </summary>
    public Guid? CustomerScriptAppId { get; set; }

    /// <summary>
    /// Gets or sets the name of the script.
    /// </summary>
    [Required]
    [MaxLength(100)]
    public string ScriptName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the UTC timestamp when script execution commenced.
    /// </summary>
    public DateTime StartedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the UTC timestamp when script execution completed.
    /// </summary>
    public DateTime? CompletedAt { get; set; }

    /// <summary>
    /// Gets or sets the total time in milliseconds to execute the script.
    /// </summary>
    public int? DurationMs { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the script execution completed successfully.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets an error message providing failure details when execution was not successful.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the stack trace captured for debugging when execution failed.
    /// </summary>
    public string? StackTrace { get; set; }

    /// <summary>
    /// Gets or sets the name of the output connector node, such as Answer, Queue, or VoiceBroker.
    /// </summary>
    [MaxLength(50)]
    public string? OutputNode { get; set; }

    /// <summary>
    /// Gets or sets the serialised log of execution nodes, their duration, outcome, and key log lines so
    /// that the execution history can be reviewed in the portal.
    /// </summary>
    public string? ExecutionLog { get; set; }

    /// <summary>
    /// Gets or sets the total LLM tokens consumed during this execution.
    /// </summary>
    public int LlmTokensUsed { get; set; }

    /// <summary>
    /// Gets or sets the LLM provider used, e.g. "AzureOpenAI" or "Anthropic".
    /// </summary>
    [MaxLength(50)]
    public string? LlmProvider { get; set; }

    /// <summary>
    /// Gets or sets the number of conversation turns in this script.
    /// </summary>
    public int ConversationTurns { get; set; }

    /// <summary>
    /// Gets or sets the semicolon-separated intent names detected during execution.
    /// </summary>
    [MaxLength(500)]
    public string? IntentsDetected { get; set; }

    /// <summary>
    /// Gets or sets the estimated cost in USD (LLM tokens plus HTTP calls).
    /// </summary>
    [Column(TypeName = "decimal(10, 4)")]
    public decimal EstimatedCost { get; set; }

    /// <summary>
    /// Gets or sets the number of external HTTP requests made during this execution.
    /// </summary>
    public int HttpRequestCount { get; set; }

    #endregion
}
#endregion
