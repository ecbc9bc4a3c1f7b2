using DataModels.EntityModels.Platform;

namespace DataModels.EntityModels.PhoneSystemRouting;

/// <summary>
/// Block that hands the call to a script application; the script decides the output.
/// </summary>
public class ScriptAppBlock : SystemRoutingBlock
{
    public override RoutingDecision HandleCall(ActiveInboundCall call)
    {
        return RoutingDecision.ContinueTo("complete");
    }

    public override string GetRoutingBlockType() => "ScriptApp";
}
