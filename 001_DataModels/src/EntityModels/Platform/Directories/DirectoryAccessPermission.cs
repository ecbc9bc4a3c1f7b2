/*
 * Joins one directory to one extension; both keys are non-nullable, so every permission row must
 * name both.
 */
using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.Platform.Directories;

/// <summary>
/// Lets an extension use a directory.
/// </summary>
public class DirectoryAccessPermission
{
    public Guid Id { get; set; }
    public virtual Directory? Directory { get; set; }
    public virtual Extension? Extension { get; set; }
    public Guid DirectoryId { get; set; }
    public Guid ExtensionId { get; set; }
}
