using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

public class VrfOrganisationAccess
{
    public Guid Id { get; set; }
    public List<VrfServiceTypeEnum> ServiceTypes { get; set; } = new();
}
