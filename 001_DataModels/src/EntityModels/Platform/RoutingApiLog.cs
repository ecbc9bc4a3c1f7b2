using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class RoutingApiLog
{
    public Guid Id { get; set; }
    public DateTime TimestampUtc { get; set; }
    public Guid ServerId { get; set; }
    public Guid PhoneSystemId { get; set; }
    public string DateOnly { get; set; } = string.Empty;
    public string HourOfDay { get; set; } = string.Empty;
}
