/*
 * Holds two enums with Description labels. ServerRoleType is numbered 1 to 9, and its first three
 * values line up with ServerRole's SIP, MEDIA and HYPERVISOR. ServerType repeats ServerRole's
 * Kamailio 1 and FreeSWITCH 2, then adds ApiServer as 3.
 */
using System.ComponentModel;

namespace DataModels.Enums
{
    public enum ServerRoleType
    {
        // Core Services
        [Description("Voice SIP Edge")]
        VOICE_SIP = 1,
        
        [Description("Voice Media Processing")]
        VOICE_MEDIA = 2,
        
        [Description("Cloud Hypervisor")]
        CLOUD_HYPERVISOR = 3,
        
        [Description("Hosting DNS")]
        HOSTING_DNS = 4,
        
        [Description("Functions Orchestrator")]
        FUNCTIONS_APP = 5,
        
        // Supporting Services
        [Description("ACS (TR-069) Server")]
        ACS_SERVER = 6,
        
        [Description("RADIUS AAA Server")]
        RADIUS_SERVER = 7,
        
        [Description("DHCP Server")]
        DHCP_SERVER = 8,
        
        [Description("MQTT Broker")]
        MQTT_BROKER = 9,
    }

    /// <summary>
    /// Neither enum in this file has a zero member, so a default-initialised value of either type
    /// matches no named member.
    /// </summary>
    public enum ServerType
    {
        [Description("Kamailio")]
        Kamailio = 1,

        [Description("FreeSWITCH")]
        FreeSWITCH = 2,
        
        [Description("API Server")]
        ApiServer = 3
    }
}
