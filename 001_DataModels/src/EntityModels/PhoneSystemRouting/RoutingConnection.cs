namespace DataModels.EntityModels.PhoneSystemRouting;

/// <summary>
/// Joins a named output of one routing block to the block the call goes to next.
/// </summary>
public class RoutingConnection
{
    public Guid Id { get; set; }

    public Guid SourceBlockId { get; set; }
    public virtual SystemRoutingBlock SourceBlock { get; set; } = null!;

    public Guid TargetBlockId { get; set; }
    public virtual SystemRoutingBlock TargetBlock { get; set; } = null!;

    /// <summary>
    /// Output key of the source block this connection leaves from.
    /// </summary>
    public string OutputKey { get; set; } = string.Empty;
}
