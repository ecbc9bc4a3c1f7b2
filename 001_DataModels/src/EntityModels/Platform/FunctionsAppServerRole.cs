using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Function app host role.
/// </summary>
public class FunctionsAppServerRole : ServerRole
{
}
