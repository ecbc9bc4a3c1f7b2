namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// A window on given days; both ends inclusive, and TimeTo before TimeFrom wraps over midnight.
/// </summary>
public class TimeOfDayEntry
{
    public Guid Id { get; set; }
    public List<DayOfWeek> DaysOfWeek { get; set; } = new();
    public virtual TimeOfDayModule TimeOfDayModule { get; set; } = null!;
    public TimeSpan TimeTo { get; set; }
    public TimeSpan TimeFrom { get; set; }
}
