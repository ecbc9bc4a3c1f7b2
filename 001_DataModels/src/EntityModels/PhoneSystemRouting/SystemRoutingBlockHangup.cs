namespace DataModels.EntityModels.PhoneSystemRouting;

/// <summary>
/// Older hangup block that simply ends the call
/// </summary>
public class SystemRoutingBlockHangup : SystemRoutingBlock
{
    public override RoutingDecision HandleCall(DataModels.EntityModels.Platform.ActiveInboundCall call)
    {
        // This ends the call without the "hangup_reason" context that HangupBlock adds.
        return RoutingDecision.Terminal();
    }

    public override Dictionary<string, string> GetOutputLabels()
    {
        return new Dictionary<string, string>();
    }

    /// <summary>
    /// The type string differs from HangupBlock's "Hangup", so the two block kinds remain
    /// distinguishable.
    /// </summary>
    public override string GetRoutingBlockType() => "LegacyHangup";
}
