using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A routing domain (VRF) and the service types it is open to.
/// </summary>
public class Vrf
{
    public Guid Id { get; set; }
    public List<VrfServiceTypeEnum> GloballyAvailableForServiceTypes { get; set; } = new();
}
