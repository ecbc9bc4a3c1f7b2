using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.Directories;

public abstract class Directory
{
    public Guid Id { get; set; }
    public string Type { get; set; } = string.Empty;
    public virtual PhoneSystem? PhoneSystem { get; set; }
    public Guid PhoneSystemId { get; set; }
    public string Name { get; set; } = string.Empty;
    public virtual ICollection<StaticContact> StaticContacts { get; set; } = new List<StaticContact>();
    public virtual ICollection<DirectoryMembership> DirectoryMemberships { get; set; } = new List<DirectoryMembership>();
    public virtual ICollection<DirectoryAccessPermission> DirectoryAccessPermissions { get; set; } = new List<DirectoryAccessPermission>();
}
