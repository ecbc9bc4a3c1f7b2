using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

public class NotificationSubscription
{
    public Guid Id { get; set; }
    public string? UserId { get; set; }
    public NotificationType NotificationType { get; set; }
}
