namespace DataModels.ApiModels.ServiceBus;

/// <summary>The set of event-type codes written to the <c>connection_event</c>
/// table. The field is a plain string at the database level so new types do
/// not need a schema change.</summary>
public static class ConnectionEventTypes
{
    /// <summary>
    /// Codes follow an "area.event" pattern and are stored verbatim. Renaming one orphans the rows
    /// already written under the old code.
    /// </summary>
    public const string AuthAccepted = "auth.accepted";
    public const string AuthRejected = "auth.rejected";
    public const string AuthFallbackServed = "auth.fallback-served";

    public const string SessionStarted = "session.started";
    public const string SessionStopped = "session.stopped";

    public const string CoaSent = "coa.sent";
    public const string DisconnectSent = "disconnect.sent";

    public const string LeaseIssued = "dhcp.lease-issued";
    public const string LeaseReleased = "dhcp.lease-released";
}
