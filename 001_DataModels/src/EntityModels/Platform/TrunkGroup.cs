/*
 * Links a trunk group to an optional owning organisation, the organisations that use it as their
 * default, organisations permitted through join rows, its carrier members and customer trunks, and
 * the phone systems and single lines that send calls through it.
 */
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A group of voice carriers calls go out through, in priority order.
/// </summary>
public class TrunkGroup
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public Guid? OrganisationId { get; set; }
    public virtual ICollection<Organisation> OrganisationsUsingAsDefault { get; set; } = new List<Organisation>();
    public virtual ICollection<CustomerSipTrunk> CustomerTrunks { get; set; } = new List<CustomerSipTrunk>();
    /// <summary>
    /// The list has no order of its own; each TrunkGroupMember holds Priority and IsActive, so
    /// choosing a carrier means sorting by Priority.
    /// </summary>
    public virtual ICollection<TrunkGroupMember> Members { get; set; } = new List<TrunkGroupMember>();
    public virtual ICollection<OrganisationPermittedTrunkGroup> PermittedOrganisations { get; set; } = new List<OrganisationPermittedTrunkGroup>();
    public virtual ICollection<PhoneSystem> PhoneSystems { get; set; } = new List<PhoneSystem>();
    public virtual ICollection<SingleLine> SingleLines { get; set; } = new List<SingleLine>();
}
