using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

public class RadiusServerRole : ServerRole
{
    public virtual RadiusResponseProfile? ResponseProfile { get; set; }
    public Guid? ResponseProfileId { get; set; }
}
