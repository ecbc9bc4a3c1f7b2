namespace DataModels.EntityModels.Platform.SystemModules;

public class QueueCall
{
    public Guid Id { get; set; }
}
