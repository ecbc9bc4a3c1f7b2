/*
 * Carries one page of entries from a single directory, together with the directory's and phone
 * system's identity and a pagination block. Entries and Pagination both start as new objects, so
 * callers can read them without null checks.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.Directories;

/// <summary>
/// Result of directory entry query
/// </summary>
public class DirectoryEntriesResult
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
    
    [JsonPropertyName("entries")]
    public List<DirectoryEntryDto> Entries { get; set; } = new();
    
    [JsonPropertyName("pagination")]
    public PaginationInfo Pagination { get; set; } = new();
}
