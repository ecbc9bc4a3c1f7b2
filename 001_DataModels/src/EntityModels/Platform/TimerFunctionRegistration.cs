namespace DataModels.EntityModels.Platform;

/// <summary>
/// A timer-triggered function registration.
/// </summary>
public class TimerFunctionRegistration
{
    public Guid Id { get; set; }
}
