using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Retail;

/// <summary>
/// One row per received provider webhook event, kept with its raw payload so it can be audited or
/// replayed.
/// </summary>
public class RetailWebhookLog
{
    public Guid    Id                  { get; set; }

    /// <summary>Provider webhook event id (Stripe evt_..., PayPal WH-...).</summary>
    [Required, MaxLength(200)]
    public string  EventId             { get; set; } = string.Empty;

    /// <summary>Provider event type, e.g. "customer.subscription.updated".</summary>
    [Required, MaxLength(100)]
    public string  EventType           { get; set; } = string.Empty;

    /// <summary>Brand whose credentials the webhook was verified against.</summary>
    public Guid?   RetailBrandId       { get; set; }
    /// <summary>
    /// Null when the event could not be matched to a brand's credentials.
    /// </summary>
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand? RetailBrand { get; set; }

    public RetailPaymentProvider Provider { get; set; }

    /// <summary>Raw provider event payload, stored verbatim for auditing /
    /// replay.</summary>
    [Required]
    public string  Payload             { get; set; } = string.Empty;

    public DateTime ReceivedAtUtc       { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Both timestamps default to construction time, so they only differ if ProcessedAtUtc is set
    /// after processing finishes.
    /// </summary>
    public DateTime ProcessedAtUtc      { get; set; } = DateTime.UtcNow;

    /// <summary>Whether processing of the event succeeded.</summary>
    public bool     Success             { get; set; }

    /// <summary>
    /// Expected to be filled only when Success is false; longer messages must be truncated to 2000
    /// characters.
    /// </summary>
    [MaxLength(2000)]
    public string?  ErrorMessage        { get; set; }
}
