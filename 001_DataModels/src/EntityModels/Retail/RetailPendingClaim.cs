/*
 * Holds a subscription bought through a payment provider that has not yet been linked to a
 * customer account. It keeps the product and number details, a claim token and a short claim code,
 * and an optional reserved subscription. It also records which customer claimed it and when.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailPendingClaim
{
    public Guid Id { get; set; }

    public Guid RetailBrandId { get; set; }
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand RetailBrand { get; set; } = null!;

    public RetailPaymentProvider Provider { get; set; }

    [Required, MaxLength(255)]
    public string ProviderSubscriptionId { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? ProductId { get; set; }

    [MaxLength(30)]
    public string? PhoneNumber { get; set; }

    [MaxLength(10)]
    public string? AreaCode { get; set; }

    [MaxLength(2)]
    public string? Country { get; set; }

    [Required, MaxLength(128)]
    public string ClaimToken { get; set; } = string.Empty;

    [MaxLength(12)]
    public string? ClaimCode { get; set; }

    /// <summary>
    /// FK to the subscription reserved for this claim.
    /// </summary>
    public Guid? ReservedSubscriptionId { get; set; }

    [ForeignKey("ReservedSubscriptionId")]
    public virtual RetailSubscription? ReservedSubscription { get; set; }

    public Guid? ClaimedByCustomerId { get; set; }
    [ForeignKey("ClaimedByCustomerId")]
    public virtual RetailCustomer? ClaimedByCustomer { get; set; }

    public DateTime? ClaimedAtUtc { get; set; }

    /// <summary>
    /// Computed from ClaimedAtUtc on every read and has no setter. Setting ClaimedAtUtc is what
    /// marks a claim as claimed; assigning ClaimedByCustomerId alone leaves this false.
    /// </summary>
    public bool IsClaimed => ClaimedAtUtc.HasValue;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Fixed at construction to 30 days after that moment: an object built at noon expires at noon
    /// thirty days later. A value loaded from the database replaces it.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; } = DateTime.UtcNow.AddDays(30);
}
