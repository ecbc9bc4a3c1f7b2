namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Type of RADIUS session accounting update.
/// </summary>
public enum SessionUpdateType
{
    /// <summary>
    /// Acct-Status-Type = Start (1)
    /// </summary>
    Start = 1,

    /// <summary>
    /// Acct-Status-Type = Interim-Update (3)
    /// </summary>
    Interim = 2,

    /// <summary>
    /// Acct-Status-Type = Stop (2)
    /// </summary>
    Stop = 3
}
