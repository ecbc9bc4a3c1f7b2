/*
 * Audio playout kinds numbered 1 to 4, each with a Description display label.
 */
using System.ComponentModel;

namespace DataModels.EntityModels.Platform;

public enum AudioPlayoutType
{
    [Description("Prompt")]
    PROMPT = 1,

    [Description("Hold Music")]
    HOLD_MUSIC = 2,

    [Description("Announcement")]
    ANNOUNCEMENT = 3,

    [Description("Voicemail")]
    VOICEMAIL_GREETING = 4
}
