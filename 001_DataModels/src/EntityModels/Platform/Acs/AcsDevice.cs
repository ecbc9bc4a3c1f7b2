using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.Acs;

public class AcsDevice
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public string Manufacturer { get; set; } = string.Empty;
    public string Profile { get; set; } = string.Empty;
    public virtual CpeRouter? CpeRouter { get; set; }
    public int SerialNumber { get; set; }
    public string MacAddress { get; set; } = string.Empty;
    public Guid OrganisationId { get; set; }
    public Guid ManufacturerId { get; set; }
    public Guid ProfileId { get; set; }
    public Guid CpeRouterId { get; set; }
}
