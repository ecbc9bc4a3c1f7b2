using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class PortOrder
{
    public Guid Id { get; set; }
    public string RequestedByOrganisation { get; set; } = string.Empty;
    public virtual Carrier? Carrier { get; set; }
    public virtual CarrierApiIntegration? CarrierApiIntegration { get; set; }
    public Guid RequestedByOrganisationId { get; set; }
    public Guid CarrierId { get; set; }
    public Guid CarrierApiIntegrationId { get; set; }
}
