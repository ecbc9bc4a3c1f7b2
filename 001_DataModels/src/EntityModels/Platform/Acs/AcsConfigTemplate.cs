namespace DataModels.EntityModels.Platform.Acs;

public class AcsConfigTemplate
{
    public Guid Id { get; set; }
    public virtual AcsDeviceProfile? Profile { get; set; }
    public Guid ProfileId { get; set; }
    public virtual ICollection<AcsConfigTemplateEntry> Entries { get; set; } = new List<AcsConfigTemplateEntry>();
}
