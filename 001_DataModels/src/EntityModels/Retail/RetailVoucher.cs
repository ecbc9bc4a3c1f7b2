using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

#region RetailVoucher

/// <summary>
/// A voucher / promo code attached to a RetailBrand. A provider-agnostic row here
/// tracks the usage limit.
/// </summary>
public class RetailVoucher
{
    /// <summary>
    /// The voucher belongs to exactly one brand through RetailBrandId; the same code string may
    /// exist under other brands because nothing here makes Code unique across brands.
    /// </summary>
    public Guid    Id              { get; set; }
    public Guid    RetailBrandId   { get; set; }
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand? RetailBrand { get; set; }

    /// <summary>Customer-entered code.</summary>
    [Required, MaxLength(50)]
    public string Code          { get; set; } = string.Empty;

    [Required, MaxLength(200)]
    public string Title         { get; set; } = string.Empty;
    [MaxLength(1000)]
    public string? Description  { get; set; }

    /// <summary>Additional trial days granted when this voucher is used at signup.</summary>
    public int    TrialPeriodDays { get; set; }

    /// <summary>Null = never expires.</summary>
    public DateTime? ExpiryDateUtc { get; set; }

    /// <summary>
    /// Usage limit; the voucher stops applying once
    /// <see cref="UsageCount"/> reaches this value.
    /// </summary>
    public int   UsageLimit  { get; set; } = -1;

    /// <summary>Number of redemptions.</summary>
    public int   UsageCount  { get; set; } = 0;

    /// <summary>
    /// Clearing this stops the voucher without deleting its ledger rows.
    /// </summary>
    public bool IsActive     { get; set; } = true;

    public DateTime  CreatedAtUtc      { get; set; } = DateTime.UtcNow;
    public string?   CreatedByUserId   { get; set; }
    public DateTime? ModifiedAtUtc     { get; set; }
    public string?   ModifiedByUserId  { get; set; }

    /// <summary>
    /// Each entry here is one redemption; the count of these rows and UsageCount describe the same
    /// number.
    /// </summary>
    public virtual ICollection<RetailVoucherUsage> Usages { get; set; } = new List<RetailVoucherUsage>();
}
#endregion

#region RetailVoucherUsage

/// <summary>
/// Ledger entry recording every time a voucher was applied.
/// </summary>
public class RetailVoucherUsage
{
    public Guid Id { get; set; }

    /// <summary>
    /// A usage row ties one voucher to one subscription and one customer; all three keys are
    /// required.
    /// </summary>
    public Guid RetailVoucherId { get; set; }
    [ForeignKey("RetailVoucherId")]
    public virtual RetailVoucher RetailVoucher { get; set; } = null!;

    public Guid RetailSubscriptionId { get; set; }
    [ForeignKey("RetailSubscriptionId")]
    public virtual RetailSubscription RetailSubscription { get; set; } = null!;

    public Guid RetailCustomerId { get; set; }
    [ForeignKey("RetailCustomerId")]
    public virtual RetailCustomer RetailCustomer { get; set; } = null!;

    /// <summary>Provider-agnostic subscription id.</summary>
    [MaxLength(255)]
    public string? ProviderSubscriptionId { get; set; }

    /// <summary>
    /// Copied from the voucher at redemption time so later edits to TrialPeriodDays do not rewrite
    /// history.
    /// </summary>
    public int TrialDaysGranted { get; set; }

    public DateTime UsedAtUtc { get; set; } = DateTime.UtcNow;
}
#endregion
