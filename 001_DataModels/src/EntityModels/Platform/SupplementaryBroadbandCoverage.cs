using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Broadband coverage added by hand to the carrier data.
/// </summary>
public class SupplementaryBroadbandCoverage
{
    public Guid Id { get; set; }
    public string CarrierCode { get; set; } = string.Empty;
    public string Uprn { get; set; } = string.Empty;
    public virtual Organisation? Organisation { get; set; }
    public Guid? OrganisationId { get; set; }
}
