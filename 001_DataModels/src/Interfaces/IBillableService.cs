using DataModels.Enums;
using DataModels.Models;

namespace DataModels.Interfaces;

/// <summary>
/// Shape shared by every entity that represents a billable platform service
/// (originally the wholesale <c>CarrierSupplySku</c>; now also retail/consumer
/// extensions such as <c>ConsumerTelephonySku</c>).
///
/// This interface is the integration seam that lets the shared billing engine
/// (<c>IBillingService.CreateBillingItemsForOrganisationAsync</c>) and
/// <c>AggregateAsync</c> generate and total charges without coupling the
/// billing layer to any one kind of service entity and its specific carrier /
/// switch / dialplan foreign keys.
///
/// All fields are plain scalars (no EF navigation properties) so a calling
/// service can project a heterogeneous list of source entities into these
/// lightweight views via LINQ <c>.Select</c> — EF translates each member to the
/// single generated scalar subquery (including the aggregate-reference
/// sub-selects) regardless of how many extension tables a given source entity
/// joins away at the database level.
///
/// Centralised here (rather than duplicated) so any future billable service
/// type reuses the same interface and billing machinery.
/// </summary>
public interface IBillableService
{
    /// <summary>Primary key of the billable service (e.g. a <c>caller_id</c> or <c>did_id</c>).</summary>
    Guid Id { get; }

    /// <summary>The platform tenant (organisation) responsible for the charge.</summary>
    Guid OrganisationId { get; }

    /// <summary>
    /// The billing class — e.g. <see cref="ServiceType.CallerId"/>,
    /// <see cref="ServiceType.DID"/>. Matches the PascalCase name a carrier's
    /// pricing SKU is looked up by and that appears in aggregate descriptions.
    /// </summary>
    ServiceType ServiceType { get; }

    /// <summary>
    /// Recurring monthly charge in plain currency units (provider currency),
    /// or <c>0</c> when not applicable. Sourced from the relevant carrier
    /// pricing rate by the calling service's LINQ projection.
    /// </summary>
    decimal RecurringCharge { get; }

    /// <summary>
    /// One-time setup / install fee in currency units, or <c>0</c> when not
    /// applicable. Sourced from the relevant pricing rate by the caller.
    /// </summary>
    decimal SetupFee { get; }

    /// <summary>
    /// Plain-language line title for a per-service (immediate) billing item,
    /// e.g. "Caller ID: +44 20 7946 0000".
    /// </summary>
    string GetBillingDescription();

    /// <summary>
    /// Grouping key (carrier + service class) for an aggregated billing item,
    /// e.g. "caller_id:33".
    /// </summary>
    string GetAggregationReference();

    /// <summary>
    /// Plain-language aggregate line title, e.g. "CARRIERCALLER_ID - 2 services".
    /// Callers pass the fully-formed string to
    /// <c>IBillingService.CreateAggregationEvent</c> so the canonical
    /// "{CarrierName}{ServiceType} - N services" convention is preserved in one
    /// place (the aggregate recalculation pass parses the suffix).
    /// </summary>
    string GetAggregationDescription();

    /// <summary>
    /// Context values fed to the org's <c>service_pricing_rules</c> script to
    /// personalise this service's monthly charge (and setup fee) on top of the
    /// stored carrier rate. Returning an empty <see cref="PricingCriteria"/>
    /// (the default) yields exactly the stored recurring / setup fee — the
    /// pre-rules behaviour. Entity-specific so new service types can surface
    /// whatever context they want rules to key on without changing the shared
    /// interface.
    /// </summary>
    PricingCriteria GetPricingCriteria();

    /// <summary>
    /// Canonical grouping key for an aggregated billing item for a given
    /// <paramref name="periodStart"/>. The default ignores
    /// <paramref name="periodStart"/> and uses
    /// <see cref="GetAggregationReference"/>; a service that can re-rate against
    /// the bill history (the AI token meter) overrides this so aggregation
    /// proration and historical repricing always agree on the key — they call
    /// this with the identical billing-period start instead of computing a
    /// (potentially divergent) wall-clock month reference of their own. Named
    /// "periodStart" (not a concrete month) so the same hook can later serve a
    /// rates-based data model where the period maps to a versioned rates table.
    /// Deliberately not the per-user AI entity's usage key for the same reason —
    /// one plan line re-rates all users.
    /// </summary>
    string GetAggregationReference(DateTime periodStart) => GetAggregationReference();
}
