using System.Text.Json;
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.SoftPhone;

/// <summary>
/// Call control actions
/// </summary>
public enum CallAction
{
    /// <summary>Answer incoming call</summary>
    Answer = 0,
    /// <summary>End call</summary>
    Hangup = 1,
    /// <summary>Put call on hold</summary>
    Hold = 2,
    /// <summary>Resume from hold</summary>
    Unhold = 3,
    /// <summary>Mute local audio</summary>
    Mute = 4,
    /// <summary>Unmute local audio</summary>
    Unmute = 5,
    /// <summary>Transfer call</summary>
    Transfer = 6,
    /// <summary>Send DTMF tone</summary>
    SendDtmf = 7,
    /// <summary>Reject incoming call</summary>
    Reject = 8
}
