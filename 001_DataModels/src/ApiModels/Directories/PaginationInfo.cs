using System.Text.Json.Serialization;

namespace DataModels.ApiModels.Directories;

/// <summary>
/// Paging state of a page of directory entries.
/// </summary>
public class PaginationInfo
{
    [JsonPropertyName("totalPages")]
    public int TotalPages { get; set; }
}
