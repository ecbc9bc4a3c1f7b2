using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace DataModels.Enums
{
	/// <summary>
	/// Reflection-backed helpers over NotificationType members; all metadata comes from attributes
	/// on the enum fields, so a member without NotificationCategoryAttribute has no category, no
	/// roles and is never org-scope only.
	/// </summary>
	public static class NotificationTypeExtensions
	{
		/// <summary>
		/// Gets the category attribute for a notification type.
		/// </summary>
		public static Attributes.NotificationCategoryAttribute? GetCategoryAttribute(this NotificationType type)
		{
			// GetField returns null for a value that is not a declared member (a cast integer or a
			// combined value), so such values fall through to the defaults below.
			var field = type.GetType().GetField(type.ToString());
			if (field == null) return null;

			return field.GetCustomAttribute<Attributes.NotificationCategoryAttribute>();
		}

		/// <summary>
		/// Gets whether this notification type is org-scope only (cannot be global).
		/// </summary>
		public static bool IsOrgScopeOnly(this NotificationType type)
		{
			// A missing category attribute counts as not org-scope only.
			return type.GetCategoryAttribute()?.OrgScopeOnly ?? false;
		}

		/// <summary>
		/// Gets the display name for a notification type.
		/// </summary>
		public static string GetDisplayName(this NotificationType type)
		{
			// An undeclared value or a member without a DisplayAttribute falls back to the enum
			// member name.
			var field = type.GetType().GetField(type.ToString());
			if (field == null) return type.ToString();

			var displayAttr = field.GetCustomAttribute<DisplayAttribute>();
			return displayAttr?.Name ?? type.ToString();
		}

		/// <summary>
		/// Gets the required roles for a notification type.
		/// Returns an empty array if no role restrictions are specified.
		/// </summary>
		public static string[] GetRequiredRoles(this NotificationType type)
		{
			// Missing attribute or null RequiredRoles both mean no restriction.
			return type.GetCategoryAttribute()?.RequiredRoles ?? Array.Empty<string>();
		}

		/// <summary>
		/// Checks if a notification type is visible to a user based on their roles.
		/// </summary>
		/// <param name="type">The notification type to check</param>
		/// <param name="userRoles">The user's roles</param>
		/// <returns>True if the user should see this notification type</returns>
		public static bool IsVisibleToUser(this NotificationType type, IEnumerable<string> userRoles)
		{
			// Role match is any-of and uses the default string comparison of userRoles, so it is
			// case-sensitive unless the caller passes a case-insensitive set.
			var requiredRoles = type.GetRequiredRoles();

			// No role restrictions - visible to all
			if (requiredRoles.Length == 0)
				return true;

			// Check if user has any of the required roles
			return requiredRoles.Any(r => userRoles.Contains(r));
		}

		/// <summary>
		/// Gets notification types grouped by category, optionally filtered by user roles.
		/// </summary>
		/// <param name="userRoles">Optional user roles for filtering</param>
		/// <returns>Dictionary of category to notification types</returns>
		public static Dictionary<NotificationCategory, List<NotificationType>> GetGroupedNotificationTypes(IEnumerable<string>? userRoles = null)
		{
			// Types without a category attribute are left out entirely; a null userRoles skips
			// role filtering, while an empty list hides every role-restricted type.
			var result = new Dictionary<NotificationCategory, List<NotificationType>>();

			foreach (NotificationType type in Enum.GetValues<NotificationType>())
			{
				var category = type.GetCategoryAttribute();
				if (category == null) continue;

				// Filter by user roles if provided
				if (userRoles != null && !type.IsVisibleToUser(userRoles))
					continue;

				// Within each category, types keep the order returned by Enum.GetValues, which is
				// ascending by underlying value.
				if (!result.ContainsKey(category.Category))
					result[category.Category] = new List<NotificationType>();

				result[category.Category].Add(type);
			}

			return result;
		}
	}
}
