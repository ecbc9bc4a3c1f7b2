/*
 * Records a verified in-app purchase transaction for a brand. It keeps the payment provider, the
 * original and current transaction ids, the product, purchase and expiry times, the environment
 * and the time it was verified.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailIapReceipt
{
    public Guid Id { get; set; }

    public Guid RetailBrandId { get; set; }
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand RetailBrand { get; set; } = null!;

    public RetailPaymentProvider Provider { get; set; }

    /// <summary>
    /// Both transaction ids are required strings of up to 255 characters, while ProductId and both
    /// times are optional.
    /// </summary>
    [Required, MaxLength(255)]
    public string OriginalTransactionId { get; set; } = string.Empty;

    [Required, MaxLength(255)]
    public string TransactionId { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? ProductId { get; set; }

    public DateTime? PurchasedAtUtc { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }

    [MaxLength(20)]
    public string? Environment { get; set; }

    /// <summary>
    /// Defaults to the moment the object is built, so a receipt created right after verification
    /// records that time.
    /// </summary>
    public DateTime VerifiedAtUtc { get; set; } = DateTime.UtcNow;
}
