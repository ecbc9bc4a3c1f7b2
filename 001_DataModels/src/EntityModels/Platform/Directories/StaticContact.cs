namespace DataModels.EntityModels.Platform.Directories;

/// <summary>
/// A contact stored in a directory.
/// </summary>
public class StaticContact
{
    public Guid Id { get; set; }
    public virtual InternalDirectory? Directory { get; set; }
    public Guid DirectoryId { get; set; }
}
