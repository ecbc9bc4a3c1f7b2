using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

public abstract class ServerRole
{
    public Guid Id { get; set; }
    public virtual Server? Server { get; set; }
    public Guid ServerId { get; set; }
}
