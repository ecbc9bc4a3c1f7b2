using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

public class UserDashboardPreference
{
    public Guid Id { get; set; }
    public string? UserId { get; set; }
    public DashboardType DashboardType { get; set; }
}
