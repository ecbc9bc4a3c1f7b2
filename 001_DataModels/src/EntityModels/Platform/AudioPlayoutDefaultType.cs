/*
 * Built-in audio prompts, numbered in blocks of ten per area: voicemail greetings 1 to 4, IVR 10
 * to 12, queue 20 to 22.
 */
using System.ComponentModel;

namespace DataModels.EntityModels.Platform;

public enum AudioPlayoutDefaultType
{
    /// <summary>
    /// Each Description attribute holds display text that System.ComponentModel reflection can read
    /// back, for example "Voicemail - Busy" for 3.
    /// </summary>
    [Description("Voicemail - Generic Greeting")]
    VOICEMAIL_GREETING_GENERIC = 1,

    [Description("Voicemail - Unavailable")]
    VOICEMAIL_GREETING_UNAVAILABLE = 2,

    [Description("Voicemail - Busy")]
    VOICEMAIL_GREETING_BUSY = 3,

    [Description("Voicemail - Extended Absence")]
    VOICEMAIL_GREETING_ABSENCE = 4,

    [Description("IVR - Invalid Input")]
    IVR_INVALID_INPUT = 10,

    [Description("IVR - Timeout")]
    IVR_TIMEOUT = 11,

    [Description("IVR - Goodbye")]
    IVR_GOODBYE = 12,

    [Description("Queue - Please Hold")]
    QUEUE_PLEASE_HOLD = 20,

    [Description("Queue - Position Announcement")]
    QUEUE_POSITION = 21,

    [Description("Queue - Callback Offer")]
    QUEUE_CALLBACK_OFFER = 22
}
