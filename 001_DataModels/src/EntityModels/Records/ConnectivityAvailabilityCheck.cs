using System;
using System.ComponentModel.DataAnnotations;
using DataModels.EntityModels.Commercial;
using DataModels.Enums;

namespace DataModels.EntityModels.Records;

#region ConnectivityAvailabilityCheck

/// <summary>
/// Audit record for a connectivity availability check (Ethernet, FTTC, etc.).
/// Records who made the request, which organisations were involved,
/// and links to individual carrier-level results.
/// </summary>
public abstract class ConnectivityAvailabilityCheck
{
    /// <summary>
    /// Abstract base; each concrete check type adds the request fields for its own service, and
    /// per-carrier outcomes live in ConnectivityAvailabilityResult rows.
    /// </summary>
    public Guid Id { get; set; }

    public Guid OrganisationId { get; set; }

    public string? RequestedByUserId { get; set; }

    public DateTime RequestedAtUtc { get; set; }

    /// <summary>"Ethernet", "Fttc", "Copper", etc.</summary>
    public string ServiceType { get; set; } = string.Empty;

    /// <summary>OrganisationId of the carrier with QuoteOrganisationRole that ran the query.</summary>
    public Guid? QuotingOrganisationId { get; set; }

    /// <summary>OrganisationId of the CustomerOrganisationRole customer the query was for.</summary>
    public Guid? CustomerOrganisationId { get; set; }

    /// <summary>
    /// Summary counts for the whole request; TotalResultsFound is the sum across carriers of
    /// ResultCount in the result rows.
    /// </summary>
    public int CarriersChecked { get; set; }
    public int TotalResultsFound { get; set; }
    /// <summary>
    /// Wall-clock time of the whole request across all carriers, in milliseconds.
    /// </summary>
    public int RequestDurationMs { get; set; }

    /// <summary>
    /// Protected so only the derived check types can be constructed.
    /// </summary>
    protected ConnectivityAvailabilityCheck() { }
}
#endregion

#region EthernetAvailabilityCheck

/// <summary>
/// Ethernet request parameters; the capacity options are stored as JSON rather than child rows.
/// </summary>
public class EthernetAvailabilityCheck : ConnectivityAvailabilityCheck
{
    public string AEndPostcode { get; set; } = string.Empty;
    public EthernetCircuitType CircuitType { get; set; }

    /// <summary>Same-site / B-end postcode — only for ELineOtherUk (point-to-point).</summary>
    public string? BEndPostcode { get; set; }

    public string? YourReference { get; set; }

    /// <summary>Offered contract terms in years.</summary>
    public int TermYears { get; set; }

    /// <summary>JSON-serialized list of bandwidth/delivery-type capacity options sent to carriers.</summary>
    public string CapacityOptionsJson { get; set; } = string.Empty;
}
#endregion

#region FttxAvailabilityCheck

/// <summary>
/// Fibre/copper request identified by address identifiers; any of them may be absent.
/// </summary>
public class FttxAvailabilityCheck : ConnectivityAvailabilityCheck
{
    public string? Uprn { get; set; }

    public string? Galk { get; set; }

    public string? FullAddress { get; set; }
}
#endregion

#region ConnectivityAvailabilityResult

/// <summary>
/// Per-carrier result of an Ethernet (or similar) availability check.
/// </summary>
public class ConnectivityAvailabilityResult
{
    /// <summary>
    /// One row per carrier queried within a single availability check.
    /// </summary>
    public Guid Id { get; set; }

    public Guid AvailabilityCheckId { get; set; }
    public virtual ConnectivityAvailabilityCheck AvailabilityCheck { get; set; } = null!;

    /// <summary>Carrier that produced this result.</summary>
    public Guid CarrierId { get; set; }

    /// <summary>
    /// Organisation that owns the carrier integration used for this query; null when none applies.
    /// </summary>
    public Guid? IntegrationOwnerOrganisationId { get; set; }

    public string CarrierName { get; set; } = string.Empty;

    public bool Success { get; set; }

    public string? ErrorMessage { get; set; }

    /// <summary>Number of results returned by the carrier.</summary>
    public int ResultCount { get; set; }

    /// <summary>
    /// Per-carrier latency in milliseconds, distinct from the check's overall RequestDurationMs.
    /// </summary>
    public int ResponseTimeMs { get; set; }

    public DateTime RespondedAtUtc { get; set; }

    // ── Pricing audit fields ───────────────────────────────────────────────

    /// <summary>QuotingOrg's buy NRC (raw, before markup applied). Null if not parsed.</summary>
    public decimal? QuotingOrgBuyNrc { get; set; }

    /// <summary>QuotingOrg's buy MRC (raw, before markup applied). Null if not parsed.</summary>
    public decimal? QuotingOrgBuyMrc { get; set; }

    /// <summary>Final sell NRC charged to the customer after all organisation markups.</summary>
    public decimal? CustomerSellNrc { get; set; }

    /// <summary>Final sell MRC charged to the customer after all organisation markups.</summary>
    public decimal? CustomerSellMrc { get; set; }

    /// <summary>
    /// JSON list of the organisation markups applied for this circuit. Each entry contains:
    /// OrganisationId, OrganisationName, MarkupAppliedType ("LineMarkup" or "PriceGroup"),
    /// MarkupPercent, MarkupAmountNrc, MarkupAmountMrc, BaseNrc, BaseMrc, SellNrc, SellMrc.
    /// Stored for auditing but not queried relationally.
    /// </summary>
    public string? MarkupChainJson { get; set; }

    /// <summary>
    /// Raw JSON payload of QuoteResult entities when Success = true.
    /// Kept so that full result data can be replayed if needed.
    /// </summary>
    public string ResultDataJson { get; set; } = string.Empty;
}
#endregion
