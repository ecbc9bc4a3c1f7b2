/*
 * Audio sources whose Description labels differ from their names, for example Upload shows
 * "Uploaded".
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum AudioType
{
    [Description("Uploaded")]
    Upload = 1,

    [Description("AI Generated")]
    AIGenerated = 2,

    [Description("System Default")]
    SystemDefault = 3
}
