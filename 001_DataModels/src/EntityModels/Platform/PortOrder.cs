using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A request to port numbers in from a carrier.
/// </summary>
public class PortOrder
{
    public Guid Id { get; set; }
    public virtual Organisation? RequestedByOrganisation { get; set; }
    public virtual Carrier? Carrier { get; set; }
    public virtual CarrierApiIntegration? CarrierApiIntegration { get; set; }
    public Guid RequestedByOrganisationId { get; set; }
    public Guid CarrierId { get; set; }
    public Guid CarrierApiIntegrationId { get; set; }
}
