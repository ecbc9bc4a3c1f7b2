using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class TrunkGroup
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public Guid OrganisationId { get; set; }
    public string OrganisationsUsingAsDefault { get; set; } = string.Empty;
    public string CustomerTrunks { get; set; } = string.Empty;
    public string Members { get; set; } = string.Empty;
    public string PermittedOrganisations { get; set; } = string.Empty;
    public virtual ICollection<PhoneSystem> PhoneSystems { get; set; } = new List<PhoneSystem>();
    public virtual ICollection<SingleLine> SingleLines { get; set; } = new List<SingleLine>();
}
