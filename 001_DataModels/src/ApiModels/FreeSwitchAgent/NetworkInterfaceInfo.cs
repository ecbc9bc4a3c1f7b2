/*
 * Describes one network interface: its name, addresses, hardware address, up state and byte
 * counters.
 */
using System.Collections.Generic;

namespace DataModels.ApiModels.FreeSwitchAgent
{
    /// <summary>
    /// Network interface information
    /// </summary>
    public class NetworkInterfaceInfo
    {
        public string InterfaceName { get; set; } = string.Empty;
        /// <summary>
        /// Starts empty; an interface may hold several addresses.
        /// </summary>
        public List<string> IpAddresses { get; set; } = new List<string>();
        public string MacAddress { get; set; } = string.Empty;
        public bool IsUp { get; set; }
        public long BytesSent { get; set; }
        public long BytesReceived { get; set; }
    }
}
