using System.Text.Json.Serialization;

namespace DataModels.ApiModels.Directories;

/// <summary>
/// One entry of a directory as the API returns it: a static contact (Id) or an extension (ExtensionId).
/// </summary>
public class DirectoryEntryDto
{
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [JsonPropertyName("extensionId")]
    public Guid? ExtensionId { get; set; }

    [JsonPropertyName("entryType")]
    public string EntryType { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("number")]
    public string Number { get; set; } = string.Empty;
}
