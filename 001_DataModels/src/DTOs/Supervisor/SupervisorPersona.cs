namespace DataModels.DTOs.Supervisor;

/// <summary>
/// Who may see (and therefore who owns) a record.
/// </summary>
public enum SupervisorPersona
{
    /// <summary>
    /// None is 0 and is the default for an unset field. Both (3) numerically equals EndUser |
    /// Engineer, although the enum is not [Flags].
    /// </summary>
    None = 0,
    EndUser = 1,
    Engineer = 2,

    /// <summary>The default on read. NEVER write <c>Both</c> explicitly: each
    /// app reads only its own value, so the other app is blind and an
    /// unacknowledged alarm can fall through the door between them undetected.</summary>
    Both = 3
}
