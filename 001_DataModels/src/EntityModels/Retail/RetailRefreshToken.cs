/*
 * Stores one refresh token issued to a retail customer. It keeps the JWT id, expiry, revocation
 * and use flags with their times and reason, and a link to the token that replaced it. It also
 * records the device, user agent and IP address the token was issued to.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailRefreshToken
{
    public Guid Id { get; set; }

    /// <summary>
    /// Marked [Timestamp], so Entity Framework Core treats it as a concurrency token: a save that
    /// finds the row changed since it was read fails instead of overwriting.
    /// </summary>
    [Timestamp]
    public byte[]? RowVersion { get; set; }

    public Guid RetailCustomerId { get; set; }
    [ForeignKey("RetailCustomerId")]
    public virtual RetailCustomer RetailCustomer { get; set; } = null!;

    [Required, MaxLength(128)]
    public string Token { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? JwtId { get; set; }

    /// <summary>
    /// No default, so an unset expiry is DateTime.MinValue, which is already in the past.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; }
    public bool IsRevoked { get; set; }
    public DateTime? RevokedAtUtc { get; set; }
    public string? RevokedReason { get; set; }
    public bool IsUsed { get; set; }
    public DateTime? UsedAtUtc { get; set; }
    /// <summary>
    /// Self-reference, so following ReplacedByTokenId from token to token walks the chain of
    /// replacements.
    /// </summary>
    public Guid? ReplacedByTokenId { get; set; }
    [ForeignKey("ReplacedByTokenId")]
    public virtual RetailRefreshToken? ReplacedByToken { get; set; }

    [MaxLength(100)]
    public string? DeviceId { get; set; }

    [MaxLength(200)]
    public string? UserAgent { get; set; }

    /// <summary>
    /// 45 characters fits the longest text form of an IPv6 address.
    /// </summary>
    [MaxLength(45)]
    public string? IpAddress { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
