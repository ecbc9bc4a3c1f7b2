using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Lets an organisation use a trunk group.
/// </summary>
public class OrganisationPermittedTrunkGroup
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public virtual TrunkGroup? TrunkGroup { get; set; }
    public Guid? OrganisationId { get; set; }
    public Guid TrunkGroupId { get; set; }
}
