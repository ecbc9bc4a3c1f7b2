using DataModels.Enums;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// One invoice for an organisation and billing period, built from account transactions.
/// </summary>
public class Invoice
{
    public Guid Id { get; set; }
    public Guid OrganisationId { get; set; }

    /// <summary>Human-readable display number.</summary>
    [StringLength(50)]
    public string InvoiceNumber { get; set; } = string.Empty;

    /// <summary>Billing period covered by this invoice.</summary>
    public DateTime PeriodFrom { get; set; }
    public DateTime PeriodTo { get; set; }

    /// <summary>
    /// Total is expected to equal Subtotal plus VatAmount; none of them are computed here.
    /// </summary>
    [Column(TypeName = "decimal(18, 4)")]
    public decimal Subtotal { get; set; }

    [Column(TypeName = "decimal(18, 4)")]
    public decimal VatAmount { get; set; }

    /// <summary>The VAT rate (%) in effect for this invoice.</summary>
    public decimal VatRate { get; set; }

    [Column(TypeName = "decimal(18, 4)")]
    public decimal Total { get; set; }

    /// <summary>
    /// The billing currency of this invoice.
    /// </summary>
    public Currency Currency { get; set; }

    public DateTime GeneratedAt { get; set; } = DateTime.UtcNow;
    public DateTime? DueDate { get; set; }
    public DateTime? PaidAt { get; set; }

    /// <summary>
    /// New invoices start as Draft.
    /// </summary>
    public InvoiceStatus Status { get; set; } = InvoiceStatus.Draft;

    /// <summary>
    /// The unique reference in the external accounting/ERP system.
    /// </summary>
    [StringLength(100)]
    public string? ExternalSystemId { get; set; }

    /// <summary>
    /// A human-readable reference in the external system.
    /// </summary>
    [StringLength(100)]
    public string? ExternalSystemReference { get; set; }

    /// <summary>
    /// Indicates if this invoice has been pushed to an external accounting/ERP system.
    /// </summary>
    public bool PushedToExternalSystem { get; set; }
    
    /// <summary>
    /// Timestamp of when the invoice was pushed to the external system.
    /// </summary>
    public DateTime? PushedAt { get; set; }

    /// <summary>
    /// Location of the rendered PDF; null until one exists.
    /// </summary>
    [StringLength(500)]
    public string? PdfBlobPath { get; set; }
    
    public virtual ICollection<InvoiceLineItem> LineItems { get; set; } = [];
    
    public virtual ICollection<InvoiceDetailExport> DetailExports { get; set; } = [];
    
    public virtual ICollection<AccountTransaction> Transactions { get; set; } = [];
}
