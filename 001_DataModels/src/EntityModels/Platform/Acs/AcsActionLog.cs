namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// An action the ACS ran on a device.
/// </summary>
public class AcsActionLog
{
    public Guid Id { get; set; }
    public virtual AcsDevice? AcsDevice { get; set; }
    public virtual AcsFirmware? Firmware { get; set; }
    public Guid AcsDeviceId { get; set; }
    public Guid? FirmwareId { get; set; }
}
