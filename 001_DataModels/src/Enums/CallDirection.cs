/*
 * Call directions numbered 1 to 3, including Internal, each with a Description label.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum CallDirection
{
    [Description("Inbound")]
    Inbound = 1,

    [Description("Outbound")]
    Outbound = 2,

    [Description("Internal")]
    Internal = 3
}
