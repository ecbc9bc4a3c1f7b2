/*
 * Holds one payment-provider setup for a retail brand: its account mode, publishable key, the
 * names stored for its secret and webhook values, account reference, extra JSON settings and a
 * sandbox flag. A brand can have several of these through its PaymentConfigs collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailBrandPaymentConfig
{
    public Guid Id { get; set; }

    public Guid RetailBrandId { get; set; }
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand RetailBrand { get; set; } = null!;

    public RetailPaymentProvider Provider { get; set; }
    /// <summary>
    /// A new config defaults to Direct mode and, because IsActive has no initializer, starts
    /// inactive.
    /// </summary>
    public RetailPaymentAccountMode Mode { get; set; } = RetailPaymentAccountMode.Direct;
    public bool IsActive { get; set; }

    [MaxLength(120)]
    public string? PublishableKey { get; set; }

    [MaxLength(128)]
    public string? SecretKeyName { get; set; }

    [MaxLength(128)]
    public string? WebhookSecretName { get; set; }

    [MaxLength(64)]
    public string? AccountReference { get; set; }

    /// <summary>
    /// Unstructured JSON for provider-specific settings; nothing here validates it.
    /// </summary>
    public string? ConfigJson { get; set; }
    public bool IsSandbox { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public string? CreatedByUserId { get; set; }
    public DateTime? ModifiedAtUtc { get; set; }
    public string? ModifiedByUserId { get; set; }
}
