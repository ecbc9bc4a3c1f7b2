namespace DataModels.DTOs.Supervisor;

/// <summary>
/// The three monitored-building applications the Supervisor platform speaks to.
/// </summary>
/// <remarks>
/// This is deliberately a closed enum rather than a catalogued string: the set
/// of monitored buildings is a fixed platform set, not a configured one.
/// </remarks>
public enum ApplicationKind
{
    /// <summary>
    /// The values start at 1, so 0 means no application was set.
    /// </summary>
    Intruder = 1,
    Fire = 2,
    Refrigeration = 3,
}
