/*
 * Defines the JSON contracts for connectivity usage messages: an abstract base with identity,
 * source, service and timing fields, and two concrete subclasses, one for state-change events and
 * one for session counter snapshots. Each subclass returns its own MessageType, which lets a
 * reader choose the concrete type. Enum fields travel as names through JsonStringEnumConverter,
 * and initializers fill in any field a payload leaves out.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Base for connectivity UDR messages emitted by connectivity-stack-poc and consumed
/// by the PortalApi ConnectivityStackUdrProcessor. Source publishes one of the concrete
/// types; the consumer dispatches on MessageType before deserializing to the concrete type.
/// </summary>
public abstract class ConnectivityMessage
{
    /// <summary>
    /// Abstract and get-only, so on a deserialized object the value always comes from the concrete
    /// class, whatever the payload holds.
    /// </summary>
    [JsonPropertyName("messageType")]
    public abstract string MessageType { get; }

    /// <summary>
    /// Each new instance gets a fresh GUID string. A payload that carries messageId overwrites it;
    /// if the field is missing, the receiver keeps a newly generated id instead of the sender's.
    /// </summary>
    [JsonPropertyName("messageId")]
    public string MessageId { get; set; } = Guid.NewGuid().ToString();

    [JsonPropertyName("schemaVersion")]
    public int SchemaVersion { get; set; } = 1;

    /// <summary>
    /// Set when the object is constructed, so a payload without createdAtUtc deserializes with the
    /// receiver's current time. EventTimeUtc has no initializer and becomes DateTime.MinValue
    /// instead.
    /// </summary>
    [JsonPropertyName("createdAtUtc")]
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    [JsonPropertyName("source")]
    public string Source { get; set; } = string.Empty;

    [JsonPropertyName("sourceInstance")]
    public string? SourceInstance { get; set; }

    [JsonPropertyName("serviceKey")]
    public string ServiceKey { get; set; } = string.Empty;

    /// <summary>
    /// Written as the member name string rather than a number, and a name the receiver's enum lacks
    /// throws during deserialization; UpdateType works the same way.
    /// </summary>
    [JsonPropertyName("serviceType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ConnectivityServiceType ServiceType { get; set; }

    [JsonPropertyName("serviceId")]
    public Guid ServiceId { get; set; }

    [JsonPropertyName("eventTimeUtc")]
    public DateTime EventTimeUtc { get; set; }
}

/// <summary>
/// State-change event: logon, logoff, lockout, unlock, ppp-auth-failure, dhcp-release, etc.
/// </summary>
public class ConnectionEventMessage : ConnectivityMessage
{
    public override string MessageType => "ConnectionEvent";

    [JsonPropertyName("eventType")]
    public string EventType { get; set; } = string.Empty;

    /// <summary>
    /// A free-form string, not an enum, so values other than the three listed are accepted without
    /// any check.
    /// </summary>
    [JsonPropertyName("severity")]
    public string Severity { get; set; } = "info"; // info | warning | error

    [JsonPropertyName("summary")]
    public string Summary { get; set; } = string.Empty;

    [JsonPropertyName("nasIdentifier")]
    public string? NasIdentifier { get; set; }

    [JsonPropertyName("nasIpAddress")]
    public string? NasIpAddress { get; set; }

    [JsonPropertyName("accountingSessionId")]
    public string? AccountingSessionId { get; set; }

    /// <summary>
    /// Nullable with no initializer, unlike the call messages' dictionaries: a payload without
    /// detail leaves it null, so readers must check for null.
    /// </summary>
    [JsonPropertyName("detail")]
    public Dictionary<string, string>? Detail { get; set; }
}

/// <summary>
/// Live session snapshot: bandwidth, IP allocation, byte/packet counters.
/// </summary>
public class SessionUpdateMessage : ConnectivityMessage
{
    public override string MessageType => "SessionUpdate";

    [JsonPropertyName("updateType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public SessionUpdateType UpdateType { get; set; }

    [JsonPropertyName("nasIdentifier")]
    public string? NasIdentifier { get; set; }

    [JsonPropertyName("nasIpAddress")]
    public string? NasIpAddress { get; set; }

    [JsonPropertyName("nasClientType")]
    public string? NasClientType { get; set; }

    /// <summary>
    /// Non-nullable here but nullable on ConnectionEventMessage, so a missing value becomes an
    /// empty string.
    /// </summary>
    [JsonPropertyName("accountingSessionId")]
    public string AccountingSessionId { get; set; } = string.Empty;

    [JsonPropertyName("sessionTimeSeconds")]
    public long? SessionTimeSeconds { get; set; }

    /// <summary>
    /// The counters are long?, so byte totals beyond int range still fit, and a counter that was
    /// not reported stays null instead of reading as zero.
    /// </summary>
    [JsonPropertyName("inputOctets")]
    public long? InputOctets { get; set; }

    [JsonPropertyName("outputOctets")]
    public long? OutputOctets { get; set; }

    [JsonPropertyName("inputPackets")]
    public long? InputPackets { get; set; }

    [JsonPropertyName("outputPackets")]
    public long? OutputPackets { get; set; }

    [JsonPropertyName("framedIpAddress")]
    public string? FramedIpAddress { get; set; }

    [JsonPropertyName("framedIpv6Prefix")]
    public string? FramedIpv6Prefix { get; set; }

    [JsonPropertyName("delegatedIpv6Prefix")]
    public string? DelegatedIpv6Prefix { get; set; }

    [JsonPropertyName("callingStationId")]
    public string? CallingStationId { get; set; }

    [JsonPropertyName("calledStationId")]
    public string? CalledStationId { get; set; }

    [JsonPropertyName("connectInfo")]
    public string? ConnectInfo { get; set; }

    [JsonPropertyName("terminateCause")]
    public int? TerminateCause { get; set; }

    [JsonPropertyName("imsi")]
    public string? Imsi { get; set; }

    [JsonPropertyName("mccMnc")]
    public string? MccMnc { get; set; }

    [JsonPropertyName("chargingId")]
    public long? ChargingId { get; set; }

    [JsonPropertyName("ratType")]
    public int? RatType { get; set; }

    [JsonPropertyName("imei")]
    public string? Imei { get; set; }

    [JsonPropertyName("attributes")]
    public Dictionary<string, string>? Attributes { get; set; }
}
