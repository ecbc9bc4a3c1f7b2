/*
 * Outcomes of an Acs action, from Pending at 0 through Acknowledged at 4, each with a matching
 * Description.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum AcsActionResult
{
    [Description("Pending")]
    Pending = 0,

    [Description("Success")]
    Success = 1,

    [Description("Failed")]
    Failed = 2,

    [Description("Timeout")]
    Timeout = 3,

    [Description("Acknowledged")]
    Acknowledged = 4
}
