namespace Softphone.Desktop.ViewModels;

/// <summary>
/// The desktop preferences, stored as one object under the "app_settings" key of the storage
/// service. The settings page edits them; the app start, the call coordinator and the ringtone
/// read them.
/// </summary>
public class AppSettings
{
    public bool DesktopNotifications { get; set; } = true;
    public bool NotificationSound { get; set; } = true;
    public bool ShowInSystemTray { get; set; } = true;
    public bool StartAtLogin { get; set; }
    public bool KeepAppOnTop { get; set; }
    public bool PlayRingtone { get; set; } = true;

    public bool UseDefaultAudioDevice { get; set; } = true;
    public string? InputDeviceId { get; set; }
    public string? OutputDeviceId { get; set; }

    public bool EnableClickToDialServer { get; set; }
    public int ClickToDialPort { get; set; } = 8787;

    public bool IsLogStreamingEnabled { get; set; }

    /// <summary>Set once the user has answered "don't ask again" to the start-up prompts.</summary>
    public bool DontAskDefaultTelHandler { get; set; }
    public bool DontAskStartAtLogin { get; set; }
}
