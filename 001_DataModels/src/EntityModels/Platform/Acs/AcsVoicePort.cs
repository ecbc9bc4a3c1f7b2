using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using DataModels.Enums;

namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// Represents a voice/FXS port on a VoIP ATA device
/// </summary>
public class AcsVoicePort
{
    public Guid Id { get; set; }
    
    /// <summary>
    /// Foreign key to the ACS device
    /// </summary>
    [Required]
    public Guid AcsDeviceId { get; set; }
    
    /// <summary>
    /// This has no default, so a new port takes the enum's zero value.
    /// </summary>
    public AcsVoiceMode Mode { get; set; }
    
    /// <summary>
    /// FXS port number (1-4 typically)
    /// </summary>
    public int PortNumber { get; set; } = 1;
    
    /// <summary>
    /// Whether this voice line is enabled
    /// </summary>
    public bool Enabled { get; set; } = true;
    
    /// <summary>
    /// Link to the CallingPoint (Extension or ExternalNumber)
    /// </summary>
    public Guid? CallingPointId { get; set; }
    
    // Navigation properties
    public virtual CallingPoints.CallingPoint? CallingPoint { get; set; }
    
    /// <summary>
    /// SIP Registrar hostname/IP (shared across all ports on device)
    /// </summary>
    [MaxLength(200)]
    public string? SipRegistrar { get; set; }
    
    /// <summary>
    /// SIP Username (SIP ID)
    /// </summary>
    [MaxLength(100)]
    public string? SipUsername { get; set; }
    
    /// <summary>
    /// SIP Password
    /// </summary>
    [MaxLength(100)]
    public string? SipPassword { get; set; }
    
    /// <summary>
    /// SIP Authentication Username (if different from SipUsername)
    /// </summary>
    [MaxLength(100)]
    public string? SipAuthUsername { get; set; }
    
    /// <summary>
    /// SIP Port (usually 5060)
    /// </summary>
    public int? SipPort { get; set; }
    
    // Navigation property
    public virtual AcsDevice? Device { get; set; }
}
