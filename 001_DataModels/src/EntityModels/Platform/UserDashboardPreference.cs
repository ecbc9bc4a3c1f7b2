using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A user's dashboard choice.
/// </summary>
public class UserDashboardPreference
{
    public Guid Id { get; set; }
    public string? UserId { get; set; }
    public DashboardType DashboardType { get; set; }
}
