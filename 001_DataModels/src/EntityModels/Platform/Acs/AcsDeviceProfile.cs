using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.Acs;

public class AcsDeviceProfile
{
    public Guid Id { get; set; }
}
