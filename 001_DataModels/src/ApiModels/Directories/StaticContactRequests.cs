using System.Text.Json.Serialization;

namespace DataModels.ApiModels.Directories;

/// <summary>
/// Body of a request that adds a static contact to a directory.
/// </summary>
public class CreateStaticContactRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("number")]
    public string Number { get; set; } = string.Empty;
}

/// <summary>
/// Body of a request that changes a static contact of a directory.
/// </summary>
public class UpdateStaticContactRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("number")]
    public string Number { get; set; } = string.Empty;
}
