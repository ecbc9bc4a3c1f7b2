using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A user's subscription to one notification type.
/// </summary>
public class NotificationSubscription
{
    public Guid Id { get; set; }
    public string? UserId { get; set; }
    public NotificationType NotificationType { get; set; }
}
