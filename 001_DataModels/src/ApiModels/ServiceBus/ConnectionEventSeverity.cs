namespace DataModels.ApiModels.ServiceBus;

/// <summary>Severity of a recorded connection event. Maps 1:1 onto the
/// <c>connection_event.severity</c> check constraint.</summary>
public static class ConnectionEventSeverity
{
    /// <summary>
    /// These values must stay within the database check constraint. A new severity needs a
    /// constraint change first.
    /// </summary>
    public const string Info = "info";
    public const string Warning = "warning";
    public const string Error = "error";
}
