/*
 * Tracks one retail subscription for a brand through its lifecycle. It covers the product and
 * service, billing period and auto-renew, payment provider ids and a price snapshot, status and
 * term dates, and trial and voucher details. It also tracks provisioning progress and retries,
 * payment failures with a grace window, number quarantine and soft-delete. RetailCustomerId is
 * nullable, so a subscription can exist before any customer owns it, and RetailPendingClaim can
 * reserve one through ReservedSubscriptionId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailSubscription
{
    public Guid Id { get; set; }

    public Guid RetailBrandId { get; set; }
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand RetailBrand { get; set; } = null!;

    public Guid? RetailCustomerId { get; set; }
    [ForeignKey("RetailCustomerId")]
    public virtual RetailCustomer? RetailCustomer { get; set; }

    public RetailProductType Product { get; set; } = RetailProductType.SingleLineVoice;

    public Guid? ServiceId { get; set; }
    public Guid? PstnNumberAllocationId { get; set; }

    [MaxLength(30)]
    public string? ServiceIdentifier { get; set; }

    [MaxLength(10)]
    public string? AreaCode { get; set; }

    [MaxLength(2)]
    public string? Country { get; set; }

    [MaxLength(100)]
    public string? Label { get; set; }

    /// <summary>
    /// A free-text period defaulting to "monthly" rather than an enum; it accepts up to 20
    /// characters.
    /// </summary>
    [MaxLength(20)]
    public string BillingPeriod { get; set; } = "monthly";

    public bool AutoRenewEnabled { get; set; } = true;

    public RetailPaymentProvider PaymentProvider { get; set; }

    [MaxLength(255)]
    public string? ProviderSubscriptionId { get; set; }

    [MaxLength(100)]
    public string? ProviderMandateId { get; set; }

    [MaxLength(100)]
    public string? ProviderPriceId { get; set; }

    [MaxLength(100)]
    public string? ProviderProductId { get; set; }

    /// <summary>
    /// A three-character currency code, paired with the price snapshot below.
    /// </summary>
    [MaxLength(3)]
    public string? Currency { get; set; }

    /// <summary>
    /// Stored as decimal(18,2), so the price keeps at most two places after the point, as in 4.99.
    /// </summary>
    [Column(TypeName = "decimal(18,2)")]
    public decimal? RetailPriceSnapshot { get; set; }

    /// <summary>
    /// New subscriptions start as PendingProvisioning with a ProvisioningStatus of NotStarted. The
    /// two are separate fields, so code must update each one.
    /// </summary>
    public RetailSubscriptionStatus Status { get; set; } = RetailSubscriptionStatus.PendingProvisioning;

    public DateTime? SubscriptionStartUtc { get; set; }
    public DateTime? SubscriptionEndUtc { get; set; }

    public bool IsInTrial { get; set; }
    public DateTime? TrialStartUtc { get; set; }
    public DateTime? TrialEndUtc { get; set; }

    public Guid? RetailVoucherId { get; set; }
    [ForeignKey("RetailVoucherId")]
    public virtual RetailVoucher? RetailVoucher { get; set; }

    public RetailProvisioningStatus ProvisioningStatus { get; set; } = RetailProvisioningStatus.NotStarted;

    [MaxLength(1000)]
    public string? ProvisioningErrorMessage { get; set; }

    /// <summary>
    /// Retry and failure counters start at zero, and nothing in this model caps them.
    /// </summary>
    public int ProvisioningRetryCount { get; set; }
    public DateTime? LastProvisioningAttemptUtc { get; set; }

    public DateTime? PaymentFailedAtUtc { get; set; }
    public int PaymentFailureCount { get; set; }
    /// <summary>
    /// End of the payment-failure grace window.
    /// </summary>
    public DateTime? GracePeriodEndsAtUtc { get; set; }

    public DateTime? NumberQuarantineUntilUtc { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ModifiedAtUtc { get; set; }

    public bool IsDeleted { get; set; }
    public DateTime? DeletedAtUtc { get; set; }
}
