namespace DataModels.EntityModels.Platform.Directories;

/// <summary>
/// A contact stored in a directory.
/// </summary>
public class StaticContact
{
    public Guid Id { get; set; }
    public virtual Directory? Directory { get; set; }
    public Guid DirectoryId { get; set; }
}
