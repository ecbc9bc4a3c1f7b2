/*
 * Defines the JSON shape of a list of directories an extension can reach. Each entry pairs a
 * directory with its phone system and the extension it was resolved for. The JsonPropertyName
 * attributes fix the camel-case keys whatever the serializer's naming policy.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.Directories;

/// <summary>
/// Response containing directories accessible to an extension
/// </summary>
public class DirectoriesResponse
{
    /// <summary>
    /// Starts as an empty list, so a new response, or one whose JSON lacks this key, holds an empty
    /// list rather than null.
    /// </summary>
    [JsonPropertyName("directories")]
    public List<DirectoryAccessInfo> Directories { get; set; } = [];
}

/// <summary>
/// Information about a directory accessible to an extension
/// </summary>
public class DirectoryAccessInfo
{
    [JsonPropertyName("directoryId")]
    public Guid DirectoryId { get; set; }
    
    [JsonPropertyName("directoryName")]
    public string DirectoryName { get; set; } = string.Empty;
    
    [JsonPropertyName("directoryType")]
    public string DirectoryType { get; set; } = string.Empty;
    
    [JsonPropertyName("phoneSystemId")]
    public Guid PhoneSystemId { get; set; }
    
    [JsonPropertyName("phoneSystemName")]
    public string PhoneSystemName { get; set; } = string.Empty;
    
    [JsonPropertyName("extensionId")]
    public Guid ExtensionId { get; set; }
    
    [JsonPropertyName("extensionNumber")]
    public string ExtensionNumber { get; set; } = string.Empty;
    
    [JsonPropertyName("extensionName")]
    public string ExtensionName { get; set; } = string.Empty;
}
