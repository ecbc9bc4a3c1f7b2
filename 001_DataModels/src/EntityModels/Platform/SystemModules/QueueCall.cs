namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// A call waiting in a queue.
/// </summary>
public class QueueCall
{
    public Guid Id { get; set; }
}
