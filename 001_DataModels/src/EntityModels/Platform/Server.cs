using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A server in a datacentre and the roles it runs.
/// </summary>
public class Server
{
    public Guid Id { get; set; }
    public virtual Datacentre? Datacentre { get; set; }
    public Guid DatacentreId { get; set; }
    public virtual ICollection<ServerRole> Roles { get; set; } = new List<ServerRole>();
}
