/*
 * Call dispositions numbered 1 to 5 with Description labels, for example NoAnswer shows as "No
 * Answer".
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum CallDisposition
{
    [Description("Answered")]
    Answered = 1,

    [Description("Busy")]
    Busy = 2,

    [Description("No Answer")]
    NoAnswer = 3,

    [Description("Failed")]
    Failed = 4,

    [Description("Cancelled")]
    Cancelled = 5
}
