using DataModels.Enums;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Commercial;

public class CallRateCardEntry
{
    public Guid Id { get; set; }
    public virtual RateCard? RateCard { get; set; }
    public Guid RateCardId { get; set; }
}
