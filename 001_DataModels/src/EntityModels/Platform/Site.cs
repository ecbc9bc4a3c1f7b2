/*
 * A site belongs to one end-user organisation and gathers its appliances, installer overlays,
 * supervisor devices, sensors and user memberships.
 */
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A physical site of an end-user organisation, with its devices and sensors.
/// </summary>
public class Site
{
    public Guid Id { get; set; }
    public virtual Organisation? Organisation { get; set; }
    /// <summary>
    /// Required, unlike the nullable SiteId on Sensor and SupervisorDevice, which lets those exist
    /// with no site.
    /// </summary>
    public Guid EndUserOrgId { get; set; }
    public bool IsDeleted { get; set; }
    public virtual ICollection<Appliance> Appliances { get; set; } = new List<Appliance>();
    /// <summary>
    /// Both coordinates are nullable, so a site may have no position.
    /// </summary>
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    public virtual ICollection<InstallerSiteOverlay> InstallerOverlays { get; set; } = new List<InstallerSiteOverlay>();
    public virtual ICollection<SupervisorDevice> SupervisorDevices { get; set; } = new List<SupervisorDevice>();
    public virtual ICollection<Sensor> Sensors { get; set; } = new List<Sensor>();
    public virtual ICollection<SiteMembership> Memberships { get; set; } = new List<SiteMembership>();
}
