using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A request to port numbers in from a carrier.
/// </summary>
public class PortOrder
{
    public Guid Id { get; set; }
    public virtual Carrier? Carrier { get; set; }
    public Guid CarrierId { get; set; }
    public string? CarrierOrderId { get; set; }
    public string MainBillingNo { get; set; } = string.Empty;
    public Guid? OrganisationId { get; set; }
    public string Status { get; set; } = string.Empty;
    public virtual Organisation? Organisation { get; set; }
}
