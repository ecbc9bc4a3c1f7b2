using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.Directories;

public class DirectoryAccessPermission
{
    public Guid Id { get; set; }
    public virtual Directory? Directory { get; set; }
    public virtual Extension? Extension { get; set; }
    public Guid DirectoryId { get; set; }
    public Guid ExtensionId { get; set; }
}
