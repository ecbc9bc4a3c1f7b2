using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.PhoneSystemRouting;

/// <summary>
/// Block that rings its ring group module's members; when nobody answers the call leaves by
/// "no-answer".
/// </summary>
public class RingGroupBlock : SystemRoutingBlock
{
    public override RoutingDecision HandleCall(ActiveInboundCall call)
    {
        return RoutingDecision.ContinueTo("no-answer");
    }

    public override Dictionary<string, string> GetOutputLabels()
    {
        return new Dictionary<string, string>
        {
            { "no-answer", "No Answer" }
        };
    }

    public override string GetRoutingBlockType() => "RingGroup";
}
