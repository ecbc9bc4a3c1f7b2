using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform.CallingPoints;

public class Extension : CallingPoint
{
    public string DDI { get; set; } = string.Empty;
    public Guid DDIId { get; set; }
    public virtual Voicemail? Voicemail { get; set; }
    public Guid? ExtensionVoicemailId { get; set; }
}
