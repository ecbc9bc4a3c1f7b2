using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.Acs;

public class AcsFirmware
{
    public Guid Id { get; set; }
    public string Manufacturer { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public string MinSoftwareVersion { get; set; } = string.Empty;
    public string MaxSoftwareVersion { get; set; } = string.Empty;
}
