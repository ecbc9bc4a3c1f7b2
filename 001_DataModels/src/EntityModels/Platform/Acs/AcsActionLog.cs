using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.Acs;

public class AcsActionLog
{
    public Guid Id { get; set; }
    public virtual AcsDevice? AcsDevice { get; set; }
    public string Firmware { get; set; } = string.Empty;
    public Guid AcsDeviceId { get; set; }
    public Guid FirmwareId { get; set; }
}
