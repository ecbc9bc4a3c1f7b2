/*
 * Flat JSON record for one Wi-Fi client. Only the MAC address is non-nullable, so any unreported
 * metric comes out as JSON null rather than a misleading zero.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.ServiceBus;

public class WifiClientEntry
{
    /// <summary>
    /// Defaults to empty rather than null, so an unset address still serializes as a string.
    /// </summary>
    [JsonPropertyName("macAddress")]
    public string MacAddress { get; set; } = string.Empty;

    [JsonPropertyName("hostName")]
    public string? HostName { get; set; }

    [JsonPropertyName("ipAddress")]
    public string? IpAddress { get; set; }

    [JsonPropertyName("signalStrength")]
    public int? SignalStrength { get; set; }

    [JsonPropertyName("noise")]
    public int? Noise { get; set; }

    [JsonPropertyName("lastDataUplinkRate")]
    public long? LastDataUplinkRate { get; set; }

    [JsonPropertyName("lastDataDownlinkRate")]
    public long? LastDataDownlinkRate { get; set; }

    /// <summary>
    /// Counters use long, so totals above int's 2,147,483,647 limit still fit.
    /// </summary>
    [JsonPropertyName("bytesReceived")]
    public long? BytesReceived { get; set; }

    [JsonPropertyName("bytesSent")]
    public long? BytesSent { get; set; }

    [JsonPropertyName("packetsReceived")]
    public long? PacketsReceived { get; set; }

    [JsonPropertyName("packetsSent")]
    public long? PacketsSent { get; set; }

    [JsonPropertyName("frequencyBand")]
    public string? FrequencyBand { get; set; }

    /// <summary>
    /// Kept as raw text, and nothing here parses or checks its format.
    /// </summary>
    [JsonPropertyName("associationTime")]
    public string? AssociationTime { get; set; }
}
