using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Platform.CallingPoints;

/// <summary>
/// A phone system user's extension, with its DDI, outbound number and voicemail box.
/// </summary>
public class Extension : CallingPoint
{
    public virtual PstnNumberAllocation? DDI { get; set; }
    public Guid? DDIId { get; set; }
    public virtual Voicemail? Voicemail { get; set; }
    public Guid? ExtensionVoicemailId { get; set; }
    public virtual PstnNumberAllocation? OutboundPresentationNumber { get; set; }
    public Guid? OutboundPresentationNumberId { get; set; }
}
