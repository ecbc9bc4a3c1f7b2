/*
 * A calling point with a required domain and trunk group, plus an optional voicemail, closed-hours
 * announcement, DDI and outbound presentation number.
 */
using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A single phone line with its own DDI, voicemail and closed-hours announcement.
/// </summary>
public class SingleLine : CallingPoint
{
    public virtual TrunkGroup? TrunkGroup { get; set; }
    public virtual Voicemail? Voicemail { get; set; }
    public virtual Domain? Domain { get; set; }
    public virtual AudioPlayoutItem? ClosedHoursAnnouncement { get; set; }
    public virtual ICollection<AudioPlayoutItem> AudioLibrary { get; set; } = new List<AudioPlayoutItem>();
    public Guid DomainId { get; set; }
    public Guid? ClosedHoursAnnouncementId { get; set; }
    public Guid TrunkGroupId { get; set; }
    public Guid? VoicemailId { get; set; }
    /// <summary>
    /// DDI and OutboundPresentationNumber both point at PstnNumberAllocation and appear there as
    /// SingleLinesUsingAsDDI and SingleLinesUsingAsOutboundNumber, so one allocation can fill both
    /// roles on the same line.
    /// </summary>
    public virtual PstnNumberAllocation? DDI { get; set; }
    public virtual PstnNumberAllocation? OutboundPresentationNumber { get; set; }
    public Guid? DDIId { get; set; }
    public Guid? OutboundPresentationNumberId { get; set; }
}
