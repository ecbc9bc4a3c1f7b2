using System.Text.Json.Serialization;

namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Sent by each Kamailio instance's registration reporter to the
/// <c>kamailio-registrations</c> Service Bus queue.
///
/// The payload is the instance's current complete view of <c>kama_location</c> —
/// the set of SIP endpoints (VitalPBX extensions and Vodafone trunks) currently
/// holding an active registration with this Kamailio.
///
/// StateConsolidator (running in DataServices) consumes the full stream from
/// every instance, diffs against the SQL Registrations table (via a snapshot
/// held in Table Storage), and writes the result into both Registrations and
/// ExtensionPresence.
/// </summary>
public class RegistrationReportMessage : CallAgentMessage
{
    /// <summary>
    /// Queue name shared by sender and consumer; changing it here alone splits them.
    /// </summary>
    public const string QueueName = "kamailio-registrations";

    public override string MessageType => "RegistrationReport";

    [JsonPropertyName("observedAtUtc")]
    public DateTime ObservedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// True when this report is a complete snapshot of the instance's local
    /// <c>kama_location</c>.
    /// </summary>
    [JsonPropertyName("isFullRefresh")]
    public bool IsFullRefresh { get; set; } = true;

    /// <summary>
    /// With a full refresh, an empty list means the instance currently holds no registrations.
    /// </summary>
    [JsonPropertyName("registrations")]
    public List<AorRegistrationReport> Registrations { get; set; } = new();
}

/// <summary>
/// One entry per registered AOR on this Kamailio instance. Multiple contacts
/// registered against the same AOR collapse into one entry carrying the count.
/// </summary>
public class AorRegistrationReport
{
    /// <summary>SIP username portion of the AOR (SQL <c>Extension.Number</c> for VitalPBX, trunk username for Vodafone).</summary>
    [JsonPropertyName("username")]
    public string Username { get; set; } = string.Empty;

    /// <summary>SIP domain (SQL <c>Organisation.SipDomain</c> / <c>Enterprise.SipDomain</c>).</summary>
    [JsonPropertyName("domain")]
    public string Domain { get; set; } = string.Empty;

    /// <summary>
    /// Number of live <c>location</c> rows matching this AOR on this Kamailio instance.
    /// </summary>
    [JsonPropertyName("contactCount")]
    public int ContactCount { get; set; }

    /// <summary>
    /// The longest-lived contact's expiry.
    /// </summary>
    [JsonPropertyName("expiresAtUtc")]
    public DateTime? ExpiresAtUtc { get; set; }

    /// <summary>
    /// Defaults to false when the field is absent from the payload.
    /// </summary>
    [JsonPropertyName("pushReachable")]
    public bool PushReachable { get; set; }
}
