namespace DataModels.EntityModels.Platform;

/// <summary>
/// A carrier in a trunk group with its priority.
/// </summary>
public class TrunkGroupMember
{
    public Guid Id { get; set; }
    public virtual TrunkGroup? TrunkGroup { get; set; }
    public virtual VoiceCarrier? VoiceCarrier { get; set; }
    public Guid TrunkGroupId { get; set; }
    public int Priority { get; set; }
    public bool IsActive { get; set; }
    public Guid VoiceCarrierId { get; set; }
}
