using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.Platform.Directories;

/// <summary>
/// A calling point listed in a directory.
/// </summary>
public class DirectoryMembership
{
    public Guid Id { get; set; }
    public virtual Directory? Directory { get; set; }
    public virtual CallingPoint? CallingPoint { get; set; }
    public Guid DirectoryId { get; set; }
    public Guid CallingPointId { get; set; }
}
