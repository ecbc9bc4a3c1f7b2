namespace DataModels.DTOs.Supervisor;

public enum EventSeverity
{
    /// <summary>
    /// The severities rise with the number, so ordered comparisons such as &gt;= Warning select the
    /// more serious events.
    /// </summary>
    Info = 0,
    Notice = 1,
    Warning = 2,

    /// <summary>Alarm, tamper, fire - anything the end user must acknowledge.</summary>
    Critical = 3
}
