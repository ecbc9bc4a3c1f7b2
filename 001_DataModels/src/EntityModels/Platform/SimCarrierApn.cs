namespace DataModels.EntityModels.Platform;

/// <summary>
/// Links an APN to a mobile carrier.
/// </summary>
public class SimCarrierApn
{
    public Guid Id { get; set; }
    public virtual MobileCarrier? MobileCarrier { get; set; }
    public virtual Apn? Apn { get; set; }
    public Guid MobileCarrierId { get; set; }
    public Guid ApnId { get; set; }
}
