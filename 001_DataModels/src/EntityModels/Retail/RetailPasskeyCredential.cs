/*
 * Stores one passkey registered by a retail customer: the credential id, raw public key bytes,
 * signature counter, optional device and authenticator details, an active flag, and created and
 * last-used times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailPasskeyCredential
{
    public Guid Id { get; set; }

    public Guid RetailCustomerId { get; set; }
    [ForeignKey("RetailCustomerId")]
    public virtual RetailCustomer RetailCustomer { get; set; } = null!;

    [Required, MaxLength(1024)]
    public string CredentialId { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to an empty array rather than null, so the property is never null on a new object.
    /// </summary>
    [Required]
    public byte[] PublicKey { get; set; } = Array.Empty<byte>();

    /// <summary>
    /// Stored as a long, so it can hold any unsigned 32-bit counter value without overflow.
    /// </summary>
    public long SignatureCounter { get; set; }

    [MaxLength(100)]
    public string? DeviceName { get; set; }

    [MaxLength(50)]
    public string? AuthenticatorType { get; set; }

    [MaxLength(256)]
    public string? AaGuid { get; set; }

    public bool IsActive { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? LastUsedAtUtc { get; set; }
}
