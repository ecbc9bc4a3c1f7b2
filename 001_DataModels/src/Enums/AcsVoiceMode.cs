/*
 * Acs voice modes whose Description labels differ from their names, for example Standalone shows
 * "Standalone SIP".
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum AcsVoiceMode
{
    [Description("Phone System Extension")]
    PhoneSystemExtension = 0,

    [Description("Standalone SIP")]
    Standalone = 1,

    [Description("Single Line SIP")]
    SingleLine = 2
}
