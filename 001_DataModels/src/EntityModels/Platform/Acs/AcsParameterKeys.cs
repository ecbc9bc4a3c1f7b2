/*
 * Named string keys for device settings, in a dotted lowercase form such as "wifi.2g.ssid". That
 * is the same form as the ParameterKey examples on AcsParameterMapping, whose Tr069Path holds the
 * device-side path. Each constant is a single key. GetAll pairs each key with a display name and a
 * UI category. The constants carry no value types or defaults. A new constant shows up in GetAll
 * only if it is also added to that list.
 */
namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// Standard TR-069 parameter keys for the Parameters dictionary
/// </summary>
public static class AcsParameterKeys
{
    // WAN Settings
    public const string WanPppoeUsername = "wan.pppoe.username";
    /// <summary>
    /// The PPPoE keys share the "wan.pppoe." prefix. GetAll puts all of them in the "wan" category.
    /// </summary>
    public const string WanPppoePassword = "wan.pppoe.password";
    public const string WanPppoeServiceName = "wan.pppoe.service-name";
    public const string WanConnectionType = "wan.connection-type"; // DHCP, PPPoE, Static
    /// <summary>
    /// This key holds only a name. Nothing here fixes whether its value is a number or text. A
    /// mapping row's DataType, which defaults to "string", is where a value type is recorded.
    /// </summary>
    public const string WanVlanId = "wan.vlan-id";
    public const string WanMtu = "wan.mtu";
    public const string WanIpAddress = "wan.ip-address";
    /// <summary>
    /// The static addressing keys sit beside the connection-type key under the same "wan." prefix
    /// and the same "wan" category.
    /// </summary>
    public const string WanSubnetMask = "wan.subnet-mask";
    public const string WanDefaultGateway = "wan.default-gateway";

    // LAN Settings
    public const string LanIpAddress = "lan.ip-address";
    /// <summary>
    /// The LAN keys and the DHCP keys below all begin with "lan.". GetAll groups all six under
    /// "lan".
    /// </summary>
    public const string LanSubnetMask = "lan.subnet-mask";
    
    // DHCP Server
    public const string DhcpEnabled = "lan.dhcp.enabled";
    /// <summary>
    /// The DHCP keys nest one level deeper, under "lan.dhcp.", and still count as LAN settings in
    /// GetAll.
    /// </summary>
    public const string DhcpRangeStart = "lan.dhcp.range-start";
    public const string DhcpRangeEnd = "lan.dhcp.range-end";
    public const string DhcpLeaseTime = "lan.dhcp.lease-time";

    // DNS Settings
    public const string DnsPrimary = "dns.primary";
    /// <summary>
    /// The DNS keys use their own "dns." prefix, yet GetAll files them under "wan". Grouping by
    /// prefix and grouping by category therefore give different results for these two keys.
    /// </summary>
    public const string DnsSecondary = "dns.secondary";

    // WiFi 2.4 GHz
    public const string Wifi24Enabled = "wifi.2g.enabled";
    /// <summary>
    /// The 2.4 GHz and 5 GHz groups use the same five suffixes (enabled, ssid, password, channel,
    /// security) and differ only in the "2g" or "5g" segment.
    /// </summary>
    public const string Wifi24Ssid = "wifi.2g.ssid";
    public const string Wifi24Password = "wifi.2g.password";
    public const string Wifi24Channel = "wifi.2g.channel";
    public const string Wifi24Security = "wifi.2g.security";

    // WiFi 5 GHz
    public const string Wifi5Enabled = "wifi.5g.enabled";
    /// <summary>
    /// The 5 GHz keys mirror the 2.4 GHz keys one for one. A change to a suffix in one band has to
    /// be made in the other band to keep them parallel.
    /// </summary>
    public const string Wifi5Ssid = "wifi.5g.ssid";
    public const string Wifi5Password = "wifi.5g.password";
    public const string Wifi5Channel = "wifi.5g.channel";
    public const string Wifi5Security = "wifi.5g.security";

    // VoIP Settings
    public const string VoipSipRegistrar = "voip.sip.registrar";
    /// <summary>
    /// The registrar and proxy keys have no line number and sit at the "voip.sip." level. Each
    /// numbered line has its own four keys.
    /// </summary>
    public const string VoipSipProxy = "voip.sip.proxy";
    public const string VoipLine1Enabled = "voip.line1.enabled";
    public const string VoipLine1Username = "voip.line1.username";
    public const string VoipLine1Password = "voip.line1.password";
    public const string VoipLine1DisplayName = "voip.line1.display-name";
    public const string VoipLine2Enabled = "voip.line2.enabled";
    public const string VoipLine2Username = "voip.line2.username";
    public const string VoipLine2Password = "voip.line2.password";
    public const string VoipLine2DisplayName = "voip.line2.display-name";
    
    // Management & Security
    public const string ManagementAcsUrl = "mgmt.acs-url";
    /// <summary>
    /// The management keys use the "mgmt." prefix, but GetAll lists them in the "system" category.
    /// </summary>
    public const string ManagementPeriodicInformEnabled = "mgmt.periodic-inform.enabled";
    public const string ManagementPeriodicInformInterval = "mgmt.periodic-inform.interval";
    /// <summary>
    /// The three connection-request keys share the "mgmt.conn-request." prefix.
    /// </summary>
    public const string ManagementConnectionRequestAuth = "mgmt.conn-request.auth";
    public const string ManagementConnectionRequestUsername = "mgmt.conn-request.username";
    public const string ManagementConnectionRequestPassword = "mgmt.conn-request.password";
    public const string ManagementNatDetection = "mgmt.nat-detection";
    
    // System
    public const string SystemAdminPassword = "system.admin-password";
    /// <summary>
    /// The System keys share the "system." prefix and the "system" category with the management
    /// keys above.
    /// </summary>
    public const string SystemUserPassword = "system.user-password";
    public const string SystemNtpServer = "system.ntp-server";
    public const string SystemTimezone = "system.timezone";
    public const string SystemFirmwareUrl = "system.firmware-url";
    
    // USP MQTT Agent Settings
    public const string UspMqttBrokerAddress = "usp.mqtt.broker-address";
    /// <summary>
    /// All MQTT agent keys begin with "usp.mqtt." and appear in GetAll under the "usp" category.
    /// </summary>
    public const string UspMqttBrokerPort = "usp.mqtt.broker-port";
    public const string UspMqttTransportProtocol = "usp.mqtt.transport-protocol";
    public const string UspMqttUsername = "usp.mqtt.username";
    public const string UspMqttPassword = "usp.mqtt.password";
    public const string UspMqttKeepAlive = "usp.mqtt.keep-alive";
    public const string UspMqttPublishTopic = "usp.mqtt.publish-topic";
    public const string UspMqttSubscribeTopic = "usp.mqtt.subscribe-topic";
    public const string UspMqttClientId = "usp.mqtt.client-id";
    /// <summary>
    /// This is the last of the ten MQTT keys. GetAll lists them in this same declared order.
    /// </summary>
    public const string UspMqttTlsEnabled = "usp.mqtt.tls-enabled";
    
    // USP Subscription 1
    public const string UspSubscription1Enable = "usp.subscription.1.enable";
    /// <summary>
    /// The subscription keys put the subscription number in the path as "usp.subscription.N.".
    /// Subscriptions 1 and 2 use the same five suffixes.
    /// </summary>
    public const string UspSubscription1Id = "usp.subscription.1.id";
    public const string UspSubscription1NotifType = "usp.subscription.1.notif-type";
    public const string UspSubscription1ParamPaths = "usp.subscription.1.param-paths";
    public const string UspSubscription1ReportingInterval = "usp.subscription.1.reporting-interval";
    
    // USP Subscription 2
    public const string UspSubscription2Enable = "usp.subscription.2.enable";
    /// <summary>
    /// Only two subscriptions have keys. A third one would need its own five constants and five
    /// GetAll entries.
    /// </summary>
    public const string UspSubscription2Id = "usp.subscription.2.id";
    public const string UspSubscription2NotifType = "usp.subscription.2.notif-type";
    public const string UspSubscription2ParamPaths = "usp.subscription.2.param-paths";
    public const string UspSubscription2ReportingInterval = "usp.subscription.2.reporting-interval";

    /// <summary>
    /// Get all available parameter keys with their friendly names
    /// </summary>
    public static List<(string Key, string DisplayName, string Category)> GetAll()
    {
        // A new list is built on each call, so a caller can change its copy without affecting
        // others. The list has 69 entries, one for every constant above, in declaration order. The
        // tuple element names come from the return type, and only six category strings are used:
        // wan, lan, wifi, voice, system and usp.
        return new List<(string, string, string)>
        {
            (WanPppoeUsername, "WAN PPPoE Username", "wan"),
            (WanPppoePassword, "WAN PPPoE Password", "wan"),
            (WanPppoeServiceName, "WAN PPPoE Service Name", "wan"),
            (WanConnectionType, "WAN Connection Type", "wan"),
            (WanVlanId, "WAN VLAN ID", "wan"),
            (WanMtu, "WAN MTU", "wan"),
            (WanIpAddress, "WAN IP Address", "wan"),
            (WanSubnetMask, "WAN Subnet Mask", "wan"),
            (WanDefaultGateway, "WAN Default Gateway", "wan"),
            
            (LanIpAddress, "LAN IP Address", "lan"),
            (LanSubnetMask, "LAN Subnet Mask", "lan"),
            (DhcpEnabled, "DHCP Server Enabled", "lan"),
            (DhcpRangeStart, "DHCP Range Start", "lan"),
            (DhcpRangeEnd, "DHCP Range End", "lan"),
            (DhcpLeaseTime, "DHCP Lease Time", "lan"),
            
            (DnsPrimary, "Primary DNS Server", "wan"),
            (DnsSecondary, "Secondary DNS Server", "wan"),
            
            (Wifi24Enabled, "WiFi 2.4 GHz Enabled", "wifi"),
            (Wifi24Ssid, "WiFi 2.4 GHz SSID", "wifi"),
            (Wifi24Password, "WiFi 2.4 GHz Password", "wifi"),
            (Wifi24Channel, "WiFi 2.4 GHz Channel", "wifi"),
            (Wifi24Security, "WiFi 2.4 GHz Security Mode", "wifi"),
            
            (Wifi5Enabled, "WiFi 5 GHz Enabled", "wifi"),
            (Wifi5Ssid, "WiFi 5 GHz SSID", "wifi"),
            (Wifi5Password, "WiFi 5 GHz Password", "wifi"),
            (Wifi5Channel, "WiFi 5 GHz Channel", "wifi"),
            (Wifi5Security, "WiFi 5 GHz Security Mode", "wifi"),
            
            (VoipSipRegistrar, "VoIP SIP Registrar", "voice"),
            (VoipSipProxy, "VoIP SIP Proxy", "voice"),
            (VoipLine1Enabled, "VoIP Line 1 Enabled", "voice"),
            (VoipLine1Username, "VoIP Line 1 Username", "voice"),
            (VoipLine1Password, "VoIP Line 1 Password", "voice"),
            (VoipLine1DisplayName, "VoIP Line 1 Display Name", "voice"),
            (VoipLine2Enabled, "VoIP Line 2 Enabled", "voice"),
            (VoipLine2Username, "VoIP Line 2 Username", "voice"),
            (VoipLine2Password, "VoIP Line 2 Password", "voice"),
            (VoipLine2DisplayName, "VoIP Line 2 Display Name", "voice"),
            
            (ManagementAcsUrl, "ACS URL", "system"),
            (ManagementPeriodicInformEnabled, "Periodic Inform Enabled", "system"),
            (ManagementPeriodicInformInterval, "Periodic Inform Interval", "system"),
            (ManagementConnectionRequestAuth, "Connection Request Auth", "system"),
            (ManagementConnectionRequestUsername, "Connection Request Username", "system"),
            (ManagementConnectionRequestPassword, "Connection Request Password", "system"),
            (ManagementNatDetection, "NAT Detection", "system"),
            
            (SystemAdminPassword, "Admin Password", "system"),
            (SystemUserPassword, "User Password", "system"),
            (SystemNtpServer, "NTP Server", "system"),
            (SystemTimezone, "Timezone", "system"),
            (SystemFirmwareUrl, "Firmware URL", "system"),
            
            // USP MQTT Agent Settings
            (UspMqttBrokerAddress, "USP MQTT Broker Address", "usp"),
            (UspMqttBrokerPort, "USP MQTT Broker Port", "usp"),
            (UspMqttTransportProtocol, "USP MQTT Transport Protocol", "usp"),
            (UspMqttUsername, "USP MQTT Username", "usp"),
            (UspMqttPassword, "USP MQTT Password", "usp"),
            (UspMqttKeepAlive, "USP MQTT Keep Alive", "usp"),
            (UspMqttPublishTopic, "USP MQTT Publish Topic", "usp"),
            (UspMqttSubscribeTopic, "USP MQTT Subscribe Topic", "usp"),
            (UspMqttClientId, "USP MQTT Client ID", "usp"),
            (UspMqttTlsEnabled, "USP MQTT TLS Enabled", "usp"),
            
            // USP Subscription 1
            (UspSubscription1Enable, "USP Subscription 1 Enable", "usp"),
            (UspSubscription1Id, "USP Subscription 1 ID", "usp"),
            (UspSubscription1NotifType, "USP Subscription 1 Notification Type", "usp"),
            (UspSubscription1ParamPaths, "USP Subscription 1 Parameter Paths", "usp"),
            (UspSubscription1ReportingInterval, "USP Subscription 1 Reporting Interval", "usp"),
            
            // USP Subscription 2
            (UspSubscription2Enable, "USP Subscription 2 Enable", "usp"),
            (UspSubscription2Id, "USP Subscription 2 ID", "usp"),
            (UspSubscription2NotifType, "USP Subscription 2 Notification Type", "usp"),
            (UspSubscription2ParamPaths, "USP Subscription 2 Parameter Paths", "usp"),
            (UspSubscription2ReportingInterval, "USP Subscription 2 Reporting Interval", "usp"),
        };
    }
}
