namespace DataModels.EntityModels.Commercial;

/// <summary>
/// A named group of dialled prefixes that bundles and allowances price together.
/// </summary>
public class DestinationGroup
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public virtual ICollection<DestinationGroupMapping> Mappings { get; set; } = new List<DestinationGroupMapping>();
    public Guid? OrganisationId { get; set; }
}
