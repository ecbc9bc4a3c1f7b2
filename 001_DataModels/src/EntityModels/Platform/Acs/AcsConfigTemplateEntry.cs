using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.Acs;

public class AcsConfigTemplateEntry
{
    public Guid Id { get; set; }
    public virtual AcsConfigTemplate? ConfigTemplate { get; set; }
    public virtual AcsParameterMapping? ParameterMapping { get; set; }
    public Guid? ParameterMappingId { get; set; }
    public Guid ConfigTemplateId { get; set; }
}
