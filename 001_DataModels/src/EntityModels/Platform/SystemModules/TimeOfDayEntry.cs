namespace DataModels.EntityModels.Platform.SystemModules;

public class TimeOfDayEntry
{
    public Guid Id { get; set; }
    public List<DayOfWeek> DaysOfWeek { get; set; } = new();
    public virtual TimeOfDayModule TimeOfDayModule { get; set; } = null!;
    public TimeSpan TimeTo { get; set; }
    public TimeSpan TimeFrom { get; set; }
}
