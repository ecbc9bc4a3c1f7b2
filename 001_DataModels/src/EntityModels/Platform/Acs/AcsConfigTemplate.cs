namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// A configuration template for a device profile.
/// </summary>
public class AcsConfigTemplate
{
    public Guid Id { get; set; }
    public virtual AcsDeviceProfile? Profile { get; set; }
    public Guid ProfileId { get; set; }
    public virtual ICollection<AcsConfigTemplateEntry> Entries { get; set; } = new List<AcsConfigTemplateEntry>();
}
