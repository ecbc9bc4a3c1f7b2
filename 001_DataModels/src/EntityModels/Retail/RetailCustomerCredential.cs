/*
 * Stores one login credential for a retail customer: a free-text CredentialType that defaults to
 * "Password", an optional password hash, and created, modified and last-used times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailCustomerCredential
{
    public Guid Id { get; set; }

    public Guid RetailCustomerId { get; set; }
    [ForeignKey("RetailCustomerId")]
    public virtual RetailCustomer RetailCustomer { get; set; } = null!;

    [Required, MaxLength(50)]
    public string CredentialType { get; set; } = "Password";

    /// <summary>
    /// Nullable, so a row whose CredentialType is not password based can leave it empty.
    /// </summary>
    [MaxLength(500)]
    public string? PasswordHash { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ModifiedAtUtc { get; set; }
    public DateTime? LastUsedAtUtc { get; set; }
}
