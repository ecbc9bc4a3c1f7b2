namespace DataModels.EntityModels.PhoneSystemRouting;

using DataModels.EntityModels.Platform;

/// <summary>
/// Common contract implemented by every call-handling strategy directly driven
/// by InboundCallHandlingEngine.
/// </summary>
public interface IHandleCall
{
    /// <summary>
    /// Each strategy returns a RoutingDecision for the given active inbound call.
    /// </summary>
    RoutingDecision HandleCall(ActiveInboundCall call);
}
