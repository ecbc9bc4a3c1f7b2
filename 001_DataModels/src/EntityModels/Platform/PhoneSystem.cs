/*
 * Ties a phone system to one domain and one trunk group through required keys, and to its barring
 * rules and audio items through collections.
 */
namespace DataModels.EntityModels.Platform;

/// <summary>
/// A hosted phone system: its domain, trunk group, numbers and audio.
/// </summary>
public class PhoneSystem
{
    public Guid Id { get; set; }
    public virtual TrunkGroup? TrunkGroup { get; set; }
    public virtual ICollection<DestinationBarringRule> DestinationBarringRules { get; set; } = new List<DestinationBarringRule>();
    public virtual Domain? Domain { get; set; }
    public virtual ICollection<AudioLibraryItem> AudioLibrary { get; set; } = new List<AudioLibraryItem>();
    public virtual ICollection<AudioPlayoutItem> AudioPlayoutItems { get; set; } = new List<AudioPlayoutItem>();
    public Guid DomainId { get; set; }
    public Guid TrunkGroupId { get; set; }
    /// <summary>
    /// Optional default outbound number; the same link shows up on the allocation side as
    /// PstnNumberAllocation.PhoneSystemsUsingAsDefaultOutbound.
    /// </summary>
    public virtual PstnNumberAllocation? DefaultOutboundPresentationNumber { get; set; }
    public Guid? DefaultOutboundPresentationNumberId { get; set; }
}
