/*
 * A sensor belongs to one appliance and records which supervisor device last heard it. Its site
 * and organisation are optional.
 */
using DataModels.Enums;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A sensor reporting through a supervisor device.
/// </summary>
public class Sensor
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    public virtual Site? Site { get; set; }
    public virtual Appliance? Appliance { get; set; }
    public virtual SupervisorDevice? LastHeardByDevice { get; set; }
    public string HardwareIdentifier { get; set; } = string.Empty;
    public Guid? SiteId { get; set; }
    /// <summary>
    /// Kind and discovery progress are separate enums, so each can change without the other.
    /// </summary>
    public SensorType SensorType { get; set; }
    public SensorDiscoveryState DiscoveryState { get; set; }
    /// <summary>
    /// Deletion is recorded as a flag on the sensor rather than by clearing its links.
    /// </summary>
    public bool IsDeleted { get; set; }
    public Guid? OrganisationId { get; set; }
    public Guid ApplianceId { get; set; }
    public Guid LastHeardByDeviceId { get; set; }
}
