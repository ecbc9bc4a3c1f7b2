/*
 * Holds one charge or credit posted to an organisation's account for a billing period, optionally
 * tied to an asset or a service addon. It can link to an Invoice, whose Transactions collection
 * lists it, and it can point to another AccountTransaction that it credits or that credits it.
 * CallCharge rows point to it through their AccountTransactionId.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

public class AccountTransaction
{
    public Guid Id { get; set; }
    
    public Guid OrganisationId { get; set; }
    
    public TransactionType TransactionType { get; set; }
    
    public TransactionStatus Status { get; set; }
    public string AssetType { get; set; }
    public Guid? AssetId { get; set; }
    
    public Guid? ServiceAddonId { get; set; }

    public DateTime PeriodFrom { get; set; }
    public DateTime PeriodTo { get; set; }
    
    /// <summary>
    /// BilledDays, TotalDaysInMonth and IsProrated are stored as given, and this class never
    /// derives Amount from them.
    /// </summary>
    public int BilledDays { get; set; }
    public int TotalDaysInMonth { get; set; }
    public bool IsProrated { get; set; }

    /// <summary>
    /// decimal(18, 4) keeps four decimal places and at most 14 digits before the point. UnitPrice
    /// and UpstreamCost use the same precision.
    /// </summary>
    [Column(TypeName = "decimal(18, 4)")]
    public decimal Amount { get; set; }

    [Column(TypeName = "decimal(18, 4)")]
    public decimal? UnitPrice { get; set; }
    
    [Column(TypeName = "decimal(18, 4)")]
    public decimal? UpstreamCost { get; set; }
    
    /// <summary>
    /// Defaults to the UTC time the object is constructed, not the time the row is inserted.
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    
    public string AggregationReference { get; set; } = string.Empty;
    public string AggregationDescription { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 1. Unlike the money fields it has no column type attribute, so its stored
    /// precision comes from the model configuration.
    /// </summary>
    public decimal Quantity { get; set; } = 1.0M;
    
    public string Description { get; set; } = string.Empty;
    public string CustomRef1 { get; set; } = string.Empty;
    public string CustomRef2 { get; set; } = string.Empty;

    // Invoicing fields
    public Guid? InvoiceId { get; set; }
    public virtual Invoice? Invoice { get; set; }
    public DateTime? InvoicedAt { get; set; }

    /// <summary>
    /// CreditedTransaction and CreditTransaction are two separate self-references, and this class
    /// does not keep them in step, so setting one side leaves the other unchanged.
    /// </summary>
    public Guid? CreditedTransactionId { get; set; }
    public virtual AccountTransaction? CreditedTransaction { get; set; }
    public Guid? CreditTransactionId { get; set; }
    public virtual AccountTransaction? CreditTransaction { get; set; }

    public bool IndirectAsset { get; set; }
}
