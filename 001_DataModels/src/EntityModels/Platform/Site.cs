using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class Site
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public Guid EndUserOrgId { get; set; }
    public bool IsDeleted { get; set; }
    public virtual ICollection<Appliance> Appliances { get; set; } = new List<Appliance>();
    public string Latitude { get; set; } = string.Empty;
    public string Longitude { get; set; } = string.Empty;
    public string InstallerOverlays { get; set; } = string.Empty;
    public virtual ICollection<SupervisorDevice> SupervisorDevices { get; set; } = new List<SupervisorDevice>();
    public virtual ICollection<Sensor> Sensors { get; set; } = new List<Sensor>();
    public string Memberships { get; set; } = string.Empty;
}
