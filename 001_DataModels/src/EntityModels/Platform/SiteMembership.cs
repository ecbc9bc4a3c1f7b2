namespace DataModels.EntityModels.Platform;

/// <summary>
/// A user's access to a site.
/// </summary>
public class SiteMembership
{
    public Guid Id { get; set; }
    public virtual Site? Site { get; set; }
    public virtual ApplicationUser? User { get; set; }
    public Guid? SiteId { get; set; }
    public string? UserId { get; set; }
}
