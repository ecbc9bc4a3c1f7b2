using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Function app host role.
/// </summary>
public class FunctionsAppServerRole : ServerRole
{
    public string OrchestratorApiUrl { get; set; } = string.Empty;
    public bool UseHttps { get; set; }
    public int ApiPort { get; set; }
}
