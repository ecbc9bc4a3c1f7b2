/*
 * Links a retail customer, within one brand, to an account at an external sign-in provider,
 * identified by that provider's user id and email.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailSsoIdentity
{
    public Guid Id { get; set; }

    public Guid RetailBrandId { get; set; }
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand RetailBrand { get; set; } = null!;

    public Guid RetailCustomerId { get; set; }
    [ForeignKey("RetailCustomerId")]
    public virtual RetailCustomer RetailCustomer { get; set; } = null!;

    public RetailSsoProvider Provider { get; set; }

    [Required, MaxLength(256)]
    public string ProviderUserId { get; set; } = string.Empty;

    [Required, MaxLength(256)]
    public string ProviderEmail { get; set; } = string.Empty;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Starts at construction time like CreatedAtUtc and is non-nullable, so a new identity counts
    /// as used when it is created.
    /// </summary>
    public DateTime LastUsedAtUtc { get; set; } = DateTime.UtcNow;
}
