using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class Sensor
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public virtual Site? Site { get; set; }
    public virtual Appliance? Appliance { get; set; }
    public string LastHeardByDevice { get; set; } = string.Empty;
    public string HardwareIdentifier { get; set; } = string.Empty;
    public Guid SiteId { get; set; }
    public virtual SensorType? SensorType { get; set; }
    public string DiscoveryState { get; set; } = string.Empty;
    public bool IsDeleted { get; set; }
    public Guid OrganisationId { get; set; }
    public Guid ApplianceId { get; set; }
    public Guid LastHeardByDeviceId { get; set; }
}
