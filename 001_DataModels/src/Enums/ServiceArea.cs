/*
 * Lists service areas numbered 1 to 7, each with a Description label. Zero, the value of an unset
 * field, is not a named member.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum ServiceArea
{
    [Description("Voice & Telephony")]
    VOICE = 1,
    
    [Description("Connectivity")]
    CONNECTIVITY = 2,
    
    [Description("Hosting & Domains")]
    HOSTING = 3,
    
    [Description("IOT Data SIMs")]
    IOT = 4,
    
    [Description("Refrigeration Monitoring")]
    REFRIGERATION_MONITORING = 5,

    [Description("Alarm Signalling")]
    ALARM_SIGNALLING = 6,

    [Description("Network Appliances")]
    NETWORK_APPLIANCES = 7
}
