using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class MobileDevice
{
    public Guid Id { get; set; }
    public virtual ICollection<MobileDeviceLine> DeviceLines { get; set; } = new List<MobileDeviceLine>();
    public virtual ApplicationUser? User { get; set; }
    public string UserId { get; set; } = string.Empty;
}
