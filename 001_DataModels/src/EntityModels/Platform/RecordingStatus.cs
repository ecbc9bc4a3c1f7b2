/*
 * Recording states numbered 1 to 5, each with a Description display label such as "Recording
 * Archived".
 */
using System.ComponentModel;

namespace DataModels.EntityModels.Platform;

public enum RecordingStatus
{
    /// <summary>
    /// Zero matches no member, so an unset value has no label.
    /// </summary>
    [Description("Recording Available")]
    Available = 1,

    [Description("Recording Processing")]
    Processing = 2,

    [Description("Recording Archived")]
    Archived = 3,

    [Description("Recording Deleted")]
    Deleted = 4,

    [Description("Recording Failed")]
    Failed = 5
}
