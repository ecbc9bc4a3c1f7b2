namespace DataModels.EntityModels.Platform;

public class TimerFunctionRegistration
{
    public Guid Id { get; set; }
}
