/*
 * Captures a sales lead for a brand and organisation. It holds a short reference, product, status,
 * the contact's details and a captured address. It can link to a carrier price book entry with
 * carrier order details and carry quoted monthly and setup prices. It also keeps JSON snapshots of
 * availability and chosen add-ons, notes, and audit and soft-delete fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Retail;

public class RetailLead
{
    public Guid Id { get; set; }

    [MaxLength(32)]
    public string Reference { get; set; } = string.Empty;

    public Guid RetailBrandId { get; set; }
    [ForeignKey("RetailBrandId")]
    public virtual RetailBrand RetailBrand { get; set; } = null!;

    /// <summary>
    /// The lead stores OrganisationId directly as well as RetailBrandId. RetailBrand carries its
    /// own OrganisationId, and this model does not tie the two together.
    /// </summary>
    public Guid OrganisationId { get; set; }
    [ForeignKey("OrganisationId")]
    public virtual Organisation Organisation { get; set; } = null!;

    /// <summary>
    /// Product has no initializer, so a new lead starts with the enum's zero value until one is
    /// assigned, while Status starts as New.
    /// </summary>
    public RetailProductType Product { get; set; }
    public RetailLeadStatus Status { get; set; } = RetailLeadStatus.New;

    // Lead contact
    [MaxLength(128)]
    public string CustomerName { get; set; } = string.Empty;

    [MaxLength(256)]
    public string CustomerEmail { get; set; } = string.Empty;

    /// <summary>Lead contact phone.</summary>
    [MaxLength(32)]
    public string? CustomerPhone { get; set; }

    [MaxLength(128)]
    public string? CompanyName { get; set; }

    // Address capture
    [MaxLength(16)]
    public string? Postcode { get; set; }

    [MaxLength(512)]
    public string? AddressText { get; set; }

    [MaxLength(24)]
    public string? Uprn { get; set; }

    [MaxLength(32)]
    public string? AddressKey { get; set; }

    // Carrier price reference
    public Guid? PriceBookEntryId { get; set; }

    /// <summary>
    /// Optional link; when PriceBookEntryId is null, no PriceBookEntry is attached and the
    /// navigation stays null.
    /// </summary>
    [ForeignKey("PriceBookEntryId")]
    public virtual PriceBookEntry? PriceBookEntry { get; set; }

    [MaxLength(128)]
    public string? CarrierProductReference { get; set; }

    [MaxLength(32)]
    public string? OrderType { get; set; }

    [MaxLength(32)]
    public string? RequestedNumber { get; set; }

    // Sales quote
    [Column(TypeName = "decimal(18, 2)")]
    public decimal? QuotedMonthlyPrice { get; set; }

    /// <summary>
    /// Both quote prices are nullable and map to decimal(18, 2) columns, which hold up to 16 digits
    /// before the point and 2 after, as in 12345.67.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal? QuotedSetupPrice { get; set; }

    // Serialized availability options
    public string? AvailabilitySnapshotJson { get; set; }

    // Serialized list of selected service/addon keys
    public string? SelectedAddonsJson { get; set; }

    /// <summary>
    /// Free-text notes capped at 1024 characters.
    /// </summary>
    [MaxLength(1024)]
    public string? Notes { get; set; }

    /// <summary>
    /// IsDeleted and DeletedAtUtc mark the lead as removed while keeping the row.
    /// </summary>
    public bool IsDeleted { get; set; }
    public string? CreatedByUserId { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ModifiedAtUtc { get; set; }
    public string? ModifiedByUserId { get; set; }
    public DateTime? DeletedAtUtc { get; set; }
}
