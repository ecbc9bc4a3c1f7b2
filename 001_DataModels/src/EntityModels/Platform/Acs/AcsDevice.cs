/*
 * Entity row for a device, holding serial number and MAC address strings, tied to a maker, a
 * profile, an optional organisation and an optional CPE router.
 */
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// A TR-069 device seen by the ACS.
/// </summary>
public class AcsDevice
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public virtual AcsManufacturer? Manufacturer { get; set; }
    public virtual AcsDeviceProfile? Profile { get; set; }
    public virtual CpeRouter? CpeRouter { get; set; }
    public string SerialNumber { get; set; } = string.Empty;
    public string MacAddress { get; set; } = string.Empty;
    public Guid? OrganisationId { get; set; }
    /// <summary>
    /// Maker and profile keys are non-nullable Guids; organisation and router keys may be null.
    /// </summary>
    public Guid ManufacturerId { get; set; }
    public Guid ProfileId { get; set; }
    public Guid? CpeRouterId { get; set; }
}
