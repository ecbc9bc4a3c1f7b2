using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Tracks hashed refresh tokens for Zoho extension authentication.
    /// Refresh tokens allow extensions to obtain new access tokens without re-authenticating.
    /// Only SHA-256 hashes are stored for security.
    /// </summary>
    [Table("ExtensionRefreshTokens")]
    public class ExtensionRefreshToken
    {
        /// <summary>
        /// Unique identifier for this refresh token record
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// The calling point (extension) this token was issued for
        /// </summary>
        [Required]
        [Column("ExtensionId")]
        public Guid CallingPointId { get; set; }

        /// <summary>
        /// Navigation property to the associated calling point
        /// </summary>
        [ForeignKey("CallingPointId")]
        public virtual CallingPoint CallingPoint { get; set; }

        /// <summary>
        /// SHA-256 hash of the refresh token (64 chars hex)
        /// Actual token is never stored - only the hash
        /// </summary>
        [Required]
        [MaxLength(64)]
        public string TokenHash { get; set; }

        /// <summary>
        /// When this refresh token expires
        /// </summary>
        [Required]
        public DateTime ExpiresAt { get; set; }

        /// <summary>
        /// When this refresh token was created
        /// </summary>
        [Required]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// When this token was revoked (null if still active)
        /// </summary>
        public DateTime? RevokedAt { get; set; }

        /// <summary>
        /// Reason for revocation (if revoked)
        /// </summary>
        [MaxLength(200)]
        public string? RevokedReason { get; set; }

        /// <summary>
        /// IP address where this refresh token was created
        /// </summary>
        [MaxLength(45)]
        public string? CreatedFromIp { get; set; }

        /// <summary>
        /// Whether the token's expiry time has passed.
        /// </summary>
        public bool IsExpired => DateTime.UtcNow >= ExpiresAt;

        /// <summary>
        /// Revocation is final once RevokedAt is set; clearing it back to null would make the token
        /// count as active again if it has not yet expired.
        /// </summary>
        public bool IsRevoked => RevokedAt.HasValue;

        /// <summary>
        /// A token is active if it is not expired and not revoked.
        /// </summary>
        public bool IsActive => !IsExpired && !IsRevoked;
    }
}
