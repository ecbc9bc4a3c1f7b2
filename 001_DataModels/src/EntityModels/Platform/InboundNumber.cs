namespace DataModels.EntityModels.Platform;

/// <summary>
/// A number calls arrive on.
/// </summary>
public class InboundNumber
{
    public Guid Id { get; set; }
}
