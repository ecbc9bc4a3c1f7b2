using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A role a server runs (stored TPH by Discriminator).
/// </summary>
public abstract class ServerRole
{
    public Guid Id { get; set; }
    public virtual Server? Server { get; set; }
    public Guid ServerId { get; set; }
}
