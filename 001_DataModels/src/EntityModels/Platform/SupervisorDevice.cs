using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class SupervisorDevice
{
    public Guid Id { get; set; }
    public virtual Site? Site { get; set; }
    public string InstallerOrg { get; set; } = string.Empty;
    public string ArcOrg { get; set; } = string.Empty;
    public string CommissionedByUser { get; set; } = string.Empty;
    public Guid InstallerOrgId { get; set; }
    public Guid ArcOrgId { get; set; }
    public string Certificate { get; set; } = string.Empty;
    public string PrimarySim { get; set; } = string.Empty;
    public string SecondarySim { get; set; } = string.Empty;
    public int SerialNumber { get; set; }
    public Guid SiteId { get; set; }
    public string Status { get; set; } = string.Empty;
    public string ProvisioningState { get; set; } = string.Empty;
    public string UserAssignments { get; set; } = string.Empty;
    public virtual SignallingProfile? SignallingProfile { get; set; }
    public string PathStates { get; set; } = string.Empty;
    public Guid CommissionedByUserId { get; set; }
    public Guid PrimarySimId { get; set; }
    public Guid SecondarySimId { get; set; }
    public string Alerts { get; set; } = string.Empty;
    public Guid SignallingProfileId { get; set; }
    public string Paths { get; set; } = string.Empty;
}
