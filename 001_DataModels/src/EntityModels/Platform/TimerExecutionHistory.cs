namespace DataModels.EntityModels.Platform;

public class TimerExecutionHistory
{
    public Guid Id { get; set; }
}
