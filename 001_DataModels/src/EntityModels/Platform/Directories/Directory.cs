/*
 * Describes a named directory that may belong to a phone system and reaches the calling points
 * listed in it, and the extensions allowed to use it, through two join entities.
 */
using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Platform.Directories;

/// <summary>
/// A phone system directory (stored TPH by Type).
/// </summary>
public abstract class Directory
{
    public Guid Id { get; set; }
    public string Type { get; set; } = string.Empty;
    public virtual PhoneSystem? PhoneSystem { get; set; }
    /// <summary>
    /// Nullable, so a directory can exist without a phone system.
    /// </summary>
    public Guid? PhoneSystemId { get; set; }
    public string Name { get; set; } = string.Empty;
    public virtual ICollection<DirectoryMembership> DirectoryMemberships { get; set; } = new List<DirectoryMembership>();
    public virtual ICollection<DirectoryAccessPermission> DirectoryAccessPermissions { get; set; } = new List<DirectoryAccessPermission>();
}
