using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.NetworkAppliances;

public class NetworkApplianceActivationToken
{
    public Guid Id { get; set; }
}
