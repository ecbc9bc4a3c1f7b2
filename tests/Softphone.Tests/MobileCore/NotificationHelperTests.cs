using Microsoft.Maui.Devices;
using Softphone.Mobile.Core.Services;

namespace Softphone.Tests.MobileCore;

[Collection(DeviceCollection.Name)]
public sealed class NotificationHelperTests : IDisposable
{
    private readonly DeviceStandIn _device = new(DevicePlatform.iOS);

    public void Dispose() => _device.Dispose();

    /// <summary>Sets the quiet window to start and end the given number of hours from now.</summary>
    private void QuietHours(int startHoursFromNow, int endHoursFromNow)
    {
        static string At(int hours) => (DateTime.Now.TimeOfDay + TimeSpan.FromHours(24 + hours)).ToString(@"hh\:mm");
        _device.Preferences.Values["Notifications_QuietHoursStart"] = At(startHoursFromNow);
        _device.Preferences.Values["Notifications_QuietHoursEnd"] = At(endHoursFromNow);
    }

    [Theory]
    // Start after end on the clock is a window through midnight; which case that is depends on
    // the time the test runs, the expected answer does not.
    [InlineData(-1, 1, true)]    // now inside a two-hour window
    [InlineData(1, 2, false)]    // window an hour from now
    [InlineData(-1, -2, true)]   // 23-hour window that started an hour ago
    [InlineData(2, 1, true)]     // 23-hour window that ends in an hour
    [InlineData(1, -1, false)]   // 22-hour window, now in its two-hour gap
    public void QuietHoursSuppressNotifications(int start, int end, bool quiet)
    {
        QuietHours(start, end);
        var helper = new NotificationHelper();

        Assert.Equal(quiet, helper.IsInQuietHours());
        Assert.Equal(!quiet, helper.ShouldShowNotificationType(NotificationType.MissedCall));
    }

    [Fact]
    public void SwitchedOffTypeOrUnreadableWindowDecidesAlone()
    {
        _device.Preferences.Values["Notifications_QuietHoursStart"] = "late";
        _device.Preferences.Values["Notifications_Voicemail"] = false;
        var helper = new NotificationHelper();

        Assert.False(helper.IsInQuietHours());
        Assert.False(helper.ShouldShowNotificationType(NotificationType.Voicemail));
        Assert.True(helper.ShouldShowNotificationType(NotificationType.IncomingCall));
    }
}
