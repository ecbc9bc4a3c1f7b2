using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// TR-069 ACS role.
/// </summary>
public class AcsServerRole : ServerRole
{
}
