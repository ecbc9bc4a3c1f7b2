using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// Custom parameter mappings for different device types and firmware versions
/// Allows dynamic configuration without hardcoding parameter paths
/// </summary>
public class AcsParameterMapping
{
    /// <summary>
    /// One row maps a friendly key to a device path for a single device profile. Nothing here stops
    /// the same key appearing twice for one profile.
    /// </summary>
    public Guid Id { get; set; }
    
    /// <summary>
    /// Device profile this mapping applies to
    /// </summary>
    [Required]
    public Guid AcsDeviceProfileId { get; set; }
    
    /// <summary>
    /// Friendly parameter name (e.g., "wifi.2g.ssid", "wan.pppoe.username")
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string ParameterKey { get; set; } = string.Empty;
    
    /// <summary>
    /// TR-069 parameter path (e.g., "Device.WiFi.Radio.1.SSID")
    /// </summary>
    [Required]
    [MaxLength(500)]
    public string Tr069Path { get; set; } = string.Empty;
    
    /// <summary>
    /// Parameter data type: string, int, boolean, etc.
    /// </summary>
    [MaxLength(50)]
    public string DataType { get; set; } = "string";
    
    /// <summary>
    /// Whether this parameter can be written/modified
    /// </summary>
    public bool IsWritable { get; set; } = true;
    
    /// <summary>
    /// Parameter category for UI grouping: wifi, wan, lan, voip, management, etc.
    /// </summary>
    [MaxLength(50)]
    public string? Category { get; set; }
    
    /// <summary>
    /// Display order in UI (lower numbers first)
    /// </summary>
    public int DisplayOrder { get; set; }
    
    // Navigation properties
    public virtual AcsDeviceProfile DeviceProfile { get; set; } = null!;
}
