using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

/// <summary>
/// A versioned rate card that the commercial catalogue (and downstream registers/
/// invoices) read prices from. Source-of-truth, FRD Section 12-006.
/// </summary>
/// <remarks>
/// The binding (which orgs use which book) lives in <see cref="OrganisationPriceBook" />, since
/// <see cref="OrganisationId" /> is the owning/base org, not necessarily the only consuming org.
/// </remarks>
public class PriceBook : CustomerRateCard
{
    /// <summary>
    /// Not nullable, so every book has exactly one owner even when several organisations are
    /// assigned to it.
    /// </summary>
    public Guid OrganisationId { get; set; }

    public virtual Organisation? Organisation { get; set; }

    /// <summary>
    /// Explicit column — the product shape of this rate card (FRD 12-006 §12.6.2).
    /// </summary>
    public ProductArea ProductArea { get; set; }

    /// <summary>
    /// Defaults to true, so a newly constructed book is live unless the caller clears the flag.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Starts as an empty list, so entries can be added to a new book before it is saved without a
    /// null check.
    /// </summary>
    public virtual ICollection<PriceBookEntry> Entries { get; set; } =
        new List<PriceBookEntry>();

    public virtual ICollection<OrganisationPriceBook> OrganisationAssignments { get; set; } =
        new List<OrganisationPriceBook>();

    /// <remarks>
    /// Not persisted; the persisted per-org price-book binding is
    /// <see cref="OrganisationAssignments" />.
    /// </remarks>
    [NotMapped]
    public virtual ICollection<Organisation> Organisations { get; set; } =
        new List<Organisation>();
}

/// <summary>
/// Optional restriction narrowing a <see cref="PriceBookEntry" /> to specific organisations
/// — an account-specific override of the per-org base rate (FRD 4A-1).
/// </summary>
public class PriceBookEntryOrganisationRestriction
{
    public Guid Id { get; set; }

    public Guid PriceBookEntryId { get; set; }

    [ForeignKey(nameof(PriceBookEntryId))]
    public virtual PriceBookEntry? PriceBookEntry { get; set; }

    /// <summary>
    /// Each row narrows the entry to one organisation, so an entry narrowed to three organisations
    /// has three rows.
    /// </summary>
    public Guid OrganisationId { get; set; }

    [ForeignKey(nameof(OrganisationId))]
    public virtual Organisation? Organisation { get; set; }

    /// <summary>
    /// Set when the object is constructed, not when it is saved. A row loaded by EF Core gets its
    /// stored value instead.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
