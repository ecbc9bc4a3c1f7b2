using System.ComponentModel.DataAnnotations;

namespace DataModels.ApiModels.Directories;

/// <summary>
/// Query parameters for retrieving directory entries with search, sort, and pagination
/// </summary>
public class DirectoryEntryQuery
{
    /// <summary>
    /// Search term to filter entries by name or number (optional)
    /// </summary>
    public string? Search { get; set; }
    
    /// <summary>
    /// Field to sort by: 'name' or 'number' (default: 'name')
    /// </summary>
    [StringLength(20)]
    public string SortBy { get; set; } = "name";
    
    /// <summary>
    /// Sort order: 'asc' or 'desc' (default: 'asc')
    /// </summary>
    [StringLength(4)]
    public string SortOrder { get; set; } = "asc";
    
    /// <summary>
    /// Page number for pagination (default: 1)
    /// </summary>
    [Range(1, int.MaxValue)]
    public int Page { get; set; } = 1;
    
    /// <summary>
    /// Number of entries per page (default: 50, max: 100)
    /// </summary>
    [Range(1, 100)]
    public int PageSize { get; set; } = 50;
}
