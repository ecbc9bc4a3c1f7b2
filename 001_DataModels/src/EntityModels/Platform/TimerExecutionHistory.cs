namespace DataModels.EntityModels.Platform;

/// <summary>
/// One run of a timer-triggered function.
/// </summary>
public class TimerExecutionHistory
{
    public Guid Id { get; set; }
}
