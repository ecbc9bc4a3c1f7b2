using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Gives an organisation use of a VRF for some service types.
/// </summary>
public class VrfOrganisationAccess
{
    public Guid Id { get; set; }
    public List<VrfServiceTypeEnum> ServiceTypes { get; set; } = new();
}
