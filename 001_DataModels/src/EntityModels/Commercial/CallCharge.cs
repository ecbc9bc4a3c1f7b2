using DataModels.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// Priced result of rating one call detail record.
/// </summary>
public class CallCharge
{
    public Guid Id { get; set; }

    // Link back to the CDR
    public Guid CallDetailRecordId { get; set; }
    public virtual DataModels.EntityModels.Platform.CallDetailRecord CallDetailRecord { get; set; } = null!;

    public Guid OrganisationId { get; set; }

    [Column(TypeName = "decimal(18, 4)")]
    public decimal Amount { get; set; }

    [Column(TypeName = "decimal(18, 4)")]
    public decimal? UpstreamCost { get; set; }

    /// <summary>
    /// Not stored; a missing upstream cost counts as zero, so Amount 1.20 with no cost gives margin
    /// 1.20.
    /// </summary>
    [NotMapped]
    public decimal Margin => Amount - (UpstreamCost ?? 0M);

    // Which rate card entry was applied
    public Guid RateCardId { get; set; }

    // Which prefix matched on the rate card
    public int? MatchedPrefix { get; set; }

    // Call direction
    public CallChargeDirection Direction { get; set; }

    // Billing period this charge belongs to
    public DateTime BillingPeriodStart { get; set; }
    /// <summary>
    /// Start and end of the billing period that own this charge.
    /// </summary>
    public DateTime BillingPeriodEnd { get; set; }

    // Duration used for calculation
    public int BillableDurationSeconds { get; set; }

    // Rates at time of calculation
    [Column(TypeName = "decimal(18, 4)")]
    public decimal RatePerMinute { get; set; }

    /// <summary>
    /// Rate and connection charge are copied at rating time so later rate changes do not alter the
    /// charge.
    /// </summary>
    [Column(TypeName = "decimal(18, 4)")]
    public decimal ConnectionCharge { get; set; }

    // Invoicing fields
    public bool IsInvoiced { get; set; }
    /// <summary>
    /// IsInvoiced is a separate flag from InvoiceId, so the two must be updated together.
    /// </summary>
    public Guid? InvoiceId { get; set; }
    public DateTime? InvoicedAtUtc { get; set; }
    public bool IsDisputed { get; set; }
    public string? DisputeNotes { get; set; }

    /// <summary>
    /// Links this charge to the AccountTransaction it was aggregated into.
    /// </summary>
    public Guid? AccountTransactionId { get; set; }
    /// <summary>
    /// Null until aggregation; AggregatedAt records when it happened.
    /// </summary>
    public virtual AccountTransaction? AccountTransaction { get; set; }

    public DateTime? AggregatedAt { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
