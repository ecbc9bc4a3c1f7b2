namespace DataModels.ApiModels.SoftPhone;

/// <summary>
/// Voicemail actions
/// </summary>
public enum VoicemailAction
{
    /// <summary>Mark as read</summary>
    MarkAsRead = 0,
    /// <summary>Mark as unread</summary>
    MarkAsUnread = 1,
    /// <summary>Delete voicemail</summary>
    Delete = 2,
    /// <summary>Save for later</summary>
    Save = 3,
    /// <summary>Download audio</summary>
    Download = 4
}
