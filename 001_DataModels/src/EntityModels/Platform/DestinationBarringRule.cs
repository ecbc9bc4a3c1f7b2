using DataModels.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Defines how a destination barring rule matches calls.
    /// </summary>
    public enum BarringRuleType
    {
        /// <summary>
        /// Match by destination prefix (startsWith). E.g. "49" blocks all calls to "49..." numbers.
        /// </summary>
        Prefix,

        /// <summary>
        /// Match by wildcard pattern. '?' matches any single digit, '*' matches any sequence.
        /// E.g. "+49????????" blocks all calls to +49 followed by exactly 8 digits.
        /// </summary>
        Wildcard,

        /// <summary>
        /// Match by exact destination number. E.g. "+441234567890" blocks calls to that exact number.
        /// </summary>
        Exact
    }

    /// <summary>
    /// Represents a destination barring rule that restricts outbound calls.
    /// Rules are evaluated by Priority (lowest first). First matching rule wins.
    /// If PhoneSystemId is null, the rule applies to ALL phone systems in the organisation.
    /// </summary>
    public class DestinationBarringRule
    {
        /// <summary>
        /// Rules are matched in ascending Priority order and the first match wins, so two active
        /// rules with the same Priority have no defined order in this model.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The organisation this rule belongs to.
        /// </summary>
        public Guid? OrganisationId { get; set; }

        /// <summary>
        /// Navigation property — the organisation this rule belongs to.
        /// </summary>
        public virtual Commercial.Organisation Organisation { get; set; }

        /// <summary>
        /// The phone system this rule applies to.
        /// If null, the rule applies to ALL phone systems in the organisation.
        /// </summary>
        public Guid? PhoneSystemId { get; set; }

        /// <summary>
        /// Navigation property — the phone system this rule applies to.
        /// </summary>
        public virtual PhoneSystem PhoneSystem { get; set; }

        /// <summary>
        /// Display name for this rule (e.g. "Block Germany", "Premium Rate UK", "Premium Rate Worldwide").
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Match strategy: Prefix, Wildcard, or Exact.
        /// </summary>
        public BarringRuleType RuleType { get; set; } = BarringRuleType.Prefix;

        /// <summary>
        /// For Prefix mode: the destination prefix to match (e.g. "49", "1900", "344", "90900").
        /// NULL for Wildcard or Exact rule types.
        /// </summary>
        public string? BlockedPrefix { get; set; }

        /// <summary>
        /// For Wildcard mode: the wildcard pattern to match (e.g. "+49????????", "+1900??????", "+90900??????").
        /// NULL for Prefix or Exact rule types.
        /// '?' matches any single digit, '*' matches any sequence.
        /// </summary>
        public string? BlockedPattern { get; set; }

        /// <summary>
        /// Comma-separated list of exceptions that override this rule.
        /// If the destination matches any exception pattern, the call is allowed even if the rule matches.
        /// </summary>
        public string? ExceptionPrefixes { get; set; }

        /// <summary>
        /// Free text for administrators only; it plays no part in matching.
        /// </summary>
        [MaxLength(500)]
        public string? Description { get; set; }

        /// <summary>
        /// Lower number = higher priority. First matching rule wins.
        /// </summary>
        public int Priority { get; set; } = 100;

        /// <summary>
        /// Inactive or deleted rules are expected to be skipped during evaluation; IsDeleted keeps
        /// the row instead of removing it.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        public DateTime? ModifiedAtUtc { get; set; }
        /// <summary>
        /// A rule with a null OrganisationId has no owning organisation in this model, so its scope
        /// depends on how callers query it.
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
