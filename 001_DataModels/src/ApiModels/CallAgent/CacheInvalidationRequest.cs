/*
 * Carries the target of a cache invalidation. Every selector is nullable, so a request may name a
 * phone system, an inbound number, an organisation, or none of them.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.CallAgent;

/// <summary>
/// Cache invalidation request
/// </summary>
public class CacheInvalidationRequest
{
    [JsonPropertyName("phoneSystemId")]
    public Guid? PhoneSystemId { get; set; }

    [JsonPropertyName("inboundNumber")]
    public string? InboundNumber { get; set; }

    [JsonPropertyName("organisationId")]
    public Guid? OrganisationId { get; set; }

    [JsonPropertyName("reason")]
    public string? Reason { get; set; }
}
