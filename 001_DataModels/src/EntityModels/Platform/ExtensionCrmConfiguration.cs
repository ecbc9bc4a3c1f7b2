using DataModels.EntityModels.Platform.CallingPoints;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Stores per-extension CRM OAuth connection state.
    /// Each org employee (extension) has one config row per CRM provider they have connected.
    /// </summary>
    [Table("ExtensionCrmConfigurations")]
    public class ExtensionCrmConfiguration
    {
        /// <summary>
        /// Intended to hold one row per extension per CRM provider; this model does not enforce
        /// that uniqueness.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid ExtensionId { get; set; }

        [ForeignKey("ExtensionId")]
        public virtual Extension Extension { get; set; }

        [Required]
        public CrmProvider Provider { get; set; }

        [MaxLength(100)]
        public string? CrmUserId { get; set; }

        [MaxLength(200)]
        public string? CrmUserEmail { get; set; }

        /// <summary>
        /// The null-forgiving default only satisfies the compiler; a real token has to be set
        /// before saving, because the property is Required.
        /// </summary>
        [Required]
        public string AccessToken { get; set; } = null!;

        public string? RefreshToken { get; set; }

        /// <summary>
        /// A null expiry makes IsTokenExpired false, so a token with no recorded expiry is treated
        /// as valid forever.
        /// </summary>
        public DateTime? TokenExpiresAt { get; set; }

        /// <summary>
        /// Space-separated list of OAuth scopes granted.
        /// </summary>
        [MaxLength(500)]
        public string? Scopes { get; set; }

        [Required]
        public bool IsEnabled { get; set; } = true;

        [Required]
        public DateTime ConnectedAtUtc { get; set; }

        public DateTime? LastSyncUtc { get; set; }

        public string? LastSyncError { get; set; }

        [MaxLength(450)]
        public string? CreatedBy { get; set; }

        /// <summary>
        /// A token is treated as expired from the exact instant it reaches TokenExpiresAt, with no
        /// early-refresh margin.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// True when the access token has expired and needs a refresh.
        /// </summary>
        public bool IsTokenExpired => TokenExpiresAt.HasValue && DateTime.UtcNow >= TokenExpiresAt.Value;
    }
}
