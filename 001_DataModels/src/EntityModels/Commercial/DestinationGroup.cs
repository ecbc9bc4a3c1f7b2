using DataModels.Enums;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Commercial;

public class DestinationGroup
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public string Mappings { get; set; } = string.Empty;
    public Guid OrganisationId { get; set; }
}
