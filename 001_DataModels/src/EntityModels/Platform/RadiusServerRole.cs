/*
 * Adds an optional RADIUS response profile to the server role, the same profile type a
 * RadiusClient links to.
 */
using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// RADIUS server role.
/// </summary>
public class RadiusServerRole : ServerRole
{
    public virtual RadiusResponseProfile? ResponseProfile { get; set; }
    public Guid? ResponseProfileId { get; set; }
}
