using Microsoft.Extensions.Logging;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Helper class for managing notification behavior and preferences
/// </summary>
public class NotificationHelper
{
    /// <summary>
    /// Optional logger. Every log call uses ?., so a null logger is allowed.
    /// </summary>
    private readonly ILogger<NotificationHelper>? _logger;

    public NotificationHelper(ILogger<NotificationHelper>? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Checks if notifications should be shown based on user preferences
    /// </summary>
    public bool ShouldShowNotification()
    {
        // Errors fail open: on an exception the notification is still shown.
        try
        {
            // Check if push notifications are enabled
            var pushEnabled = Preferences.Get("Notifications_PushEnabled", true);
            // The switch defaults to true when it has never been set.
            if (!pushEnabled)
            {
                _logger?.LogDebug("Push notifications are disabled");
                return false;
            }

            // Check quiet hours
            if (IsInQuietHours())
            {
                _logger?.LogDebug("Currently in quiet hours - suppressing notification");
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error checking notification settings");
            return true; // Default to showing notifications on error
        }
    }

    /// <summary>
    /// Checks if a specific notification type should be shown
    /// </summary>
    public bool ShouldShowNotificationType(NotificationType type)
    {
        // The global switch and quiet hours are checked first. A per-type switch cannot override
        // them.
        if (!ShouldShowNotification())
            return false;

        try
        {
            // Each listed type defaults to on. Types not listed are always shown.
            return type switch
            {
                NotificationType.IncomingCall => Preferences.Get("Notifications_IncomingCall", true),
                NotificationType.Voicemail => Preferences.Get("Notifications_Voicemail", true),
                NotificationType.MissedCall => Preferences.Get("Notifications_MissedCall", true),
                _ => true
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error checking notification type {Type}", type);
            return true; // Default to showing notifications on error
        }
    }

    /// <summary>
    /// Checks if the current time is within quiet hours
    /// </summary>
    public bool IsInQuietHours()
    {
        try
        {
            // Defaults give a 22:00 to 08:00 window when the user has set nothing.
            var quietHoursStart = Preferences.Get("Notifications_QuietHoursStart", "22:00");
            var quietHoursEnd = Preferences.Get("Notifications_QuietHoursEnd", "08:00");

            // Unparseable values turn quiet hours off rather than suppressing notifications.
            if (!TimeSpan.TryParse(quietHoursStart, out var start) ||
                !TimeSpan.TryParse(quietHoursEnd, out var end))
            {
                _logger?.LogWarning("Invalid quiet hours format - start: {Start}, end: {End}", quietHoursStart, quietHoursEnd);
                return false;
            }

            // Uses device local time of day.
            var now = DateTime.Now.TimeOfDay;

            // Handle quiet hours that span midnight
            if (start > end)
            {
                // The window wraps past midnight. With 22:00 to 08:00, 23:30 and 07:59 are quiet,
                // and 08:00 is not.
                return now >= start || now < end;
            }
            else
            {
                // The end time is exclusive. Equal start and end give an empty window, so it is
                // never quiet.
                return now >= start && now < end;
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error checking quiet hours");
            return false;
        }
    }
}
