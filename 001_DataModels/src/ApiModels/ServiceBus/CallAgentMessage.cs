/*
 * Base for serialized bus messages with camelCase JSON names. Each new instance gets a random GUID
 * id and the current UTC time, which deserialization or callers may overwrite.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.ServiceBus;

public abstract class CallAgentMessage
{
    [JsonPropertyName("messageId")]
    public string MessageId { get; set; } = Guid.NewGuid().ToString();

    [JsonPropertyName("createdAtUtc")]
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Each subclass supplies this value. It has no setter, so System.Text.Json writes it on
    /// serialization but skips it when reading.
    /// </summary>
    [JsonPropertyName("messageType")]
    public abstract string MessageType { get; }

    [JsonPropertyName("sourceAgentId")]
    public string SourceAgentId { get; set; } = string.Empty;

    [JsonPropertyName("schemaVersion")]
    public int SchemaVersion { get; set; } = 1;
}
