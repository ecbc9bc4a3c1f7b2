namespace DataModels.ApiModels.SoftPhone;

/// <summary>
/// Push notification types
/// </summary>
public enum PushNotificationType
{
    /// <summary>Incoming call notification</summary>
    IncomingCall = 0,
    /// <summary>New voicemail notification</summary>
    NewVoicemail = 1,
    /// <summary>Missed call notification</summary>
    MissedCall = 2,
    /// <summary>System alert notification</summary>
    SystemAlert = 3,
    /// <summary>Account update notification</summary>
    AccountUpdate = 4,
    /// <summary>Registration failed notification</summary>
    RegistrationFailed = 5
}
