using System;
using DataModels.Enums;

namespace DataModels.Attributes;

/// <summary>
/// Decorates a NotificationType enum member with its parent category and whether
/// the notification is operational (non-opt-out-able).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class NotificationCategoryAttribute : Attribute
{
    /// <summary>
    /// The category is fixed when the attribute is built; it comes from the first constructor
    /// argument.
    /// </summary>
    public NotificationCategory Category { get; }
    /// <summary>
    /// This has a public setter, so the value can also be set as a named attribute argument,
    /// overriding the constructor parameter.
    /// </summary>
    public bool IsOperational { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Never null: the constructor replaces a null argument with an empty array.
    /// </summary>
    public string[] RequiredPermissions { get; }
    public bool OrgScopeOnly { get; set; }
    public string[]? RequiredRoles { get; set; }

    public NotificationCategoryAttribute(NotificationCategory category, string? description = null, bool isOperational = false, string[]? requiredPermissions = null)
    {
        Category = category;
        Description = description;
        IsOperational = isOperational;
        // This keeps RequiredPermissions non-null, so callers can enumerate it without a null
        // check.
        RequiredPermissions = requiredPermissions ?? Array.Empty<string>();
    }
}
