/*
 * Records one checkout that a brand's visitor started with an email address. It keeps the chosen
 * product and service details, the payment provider's session id, saved context and resume state,
 * and the completion time. It also tracks abandoned-checkout recovery emails and clicks, and the
 * UTM source, medium and campaign the visitor arrived with.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

public class RetailCheckoutAttempt
{
    public Guid Id { get; set; }

    public Guid RetailBrandId { get; set; }
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand RetailBrand { get; set; } = null!;

    /// <summary>
    /// Required and capped at 256 characters; it is the only mandatory text field on an attempt.
    /// </summary>
    [Required, MaxLength(256)]
    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// A new attempt defaults to SingleLineVoice unless another product is set.
    /// </summary>
    public RetailProductType Product { get; set; } = RetailProductType.SingleLineVoice;

    [MaxLength(30)]
    public string? ServiceIdentifier { get; set; }

    [MaxLength(10)]
    public string? AreaCode { get; set; }

    [MaxLength(100)]
    public string? ProviderSessionId { get; set; }

    public string? CheckoutContextJson { get; set; }

    [MaxLength(64)]
    public string? RecoveryToken { get; set; }

    public string? ResumeStateJson { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    /// <summary>
    /// IsCompleted and CompletedAtUtc are separate columns, so code that completes an attempt must
    /// set both to keep them consistent.
    /// </summary>
    public bool IsCompleted { get; set; }

    // Recovery tracking
    public bool RecoveryEmailSent { get; set; }
    public DateTime? RecoveryEmailSentAtUtc { get; set; }
    public DateTime? RecoveryClickedAtUtc { get; set; }
    [MaxLength(50)]
    public string? RecoverySkippedReason { get; set; }

    // UTM attribution
    [MaxLength(100)]
    public string? UtmSource { get; set; }
    [MaxLength(100)]
    public string? UtmMedium { get; set; }
    [MaxLength(200)]
    public string? UtmCampaign { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
