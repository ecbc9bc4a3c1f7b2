using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

public class Vrf
{
    public Guid Id { get; set; }
    public List<VrfServiceTypeEnum> GloballyAvailableForServiceTypes { get; set; } = new();
}
