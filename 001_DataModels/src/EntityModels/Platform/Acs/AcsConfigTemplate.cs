using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.Acs;

public class AcsConfigTemplate
{
    public Guid Id { get; set; }
    public virtual AcsDeviceProfile? Profile { get; set; }
    public Guid ProfileId { get; set; }
    public virtual ICollection<AcsConfigTemplateEntry> Entries { get; set; } = new List<AcsConfigTemplateEntry>();
}
