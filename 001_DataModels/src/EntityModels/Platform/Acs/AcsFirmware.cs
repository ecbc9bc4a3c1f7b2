namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// Firmware for a maker and model within a version range.
/// </summary>
public class AcsFirmware
{
    public Guid Id { get; set; }
    public string Manufacturer { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public string MinSoftwareVersion { get; set; } = string.Empty;
    public string MaxSoftwareVersion { get; set; } = string.Empty;
}
