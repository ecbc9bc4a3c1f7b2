/*
 * Checks the NotificationType extension methods that read a display name, a category attribute,
 * scope and role rules from the enum's members. It also checks how those methods fall back for a
 * value that no member declares.
 */
using DataModels.Enums;

namespace Softphone.Tests.DataModels;

public class NotificationTypeTests
{
    [Fact]
    public void Extensions_ReadMetadataFromTheEnum()
    {
        var grouped = NotificationTypeExtensions.GetGroupedNotificationTypes();

        Assert.Equal("New Order Placed", NotificationType.NewOrderPlaced.GetDisplayName());
        Assert.Equal(NotificationCategory.Ordering, NotificationType.NewOrderPlaced.GetCategoryAttribute()!.Category);
        Assert.True(NotificationType.NewOrderAuthorisation.GetCategoryAttribute()!.IsOperational);
        Assert.Contains(NotificationType.OrderNoteAdded, grouped[NotificationCategory.Ordering]);
        Assert.False(NotificationType.NewOrderPlaced.IsOrgScopeOnly());
        Assert.Empty(NotificationType.NewOrderPlaced.GetRequiredRoles());
        Assert.True(NotificationType.NewOrderPlaced.IsVisibleToUser(Array.Empty<string>()));
    }

    [Fact]
    public void UndeclaredValue_HasNoMetadata()
    {
        // Any integer can be cast to the enum. For an undeclared value the category attribute is
        // null, the display name is the number's text, and org-scope-only is false.
        var unknown = (NotificationType)99999;

        Assert.Null(unknown.GetCategoryAttribute());
        Assert.Equal("99999", unknown.GetDisplayName());
        Assert.False(unknown.IsOrgScopeOnly());
    }
}
