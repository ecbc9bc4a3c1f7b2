/*
 * Routes a call by time of day through a linked TimeOfDayModule, under its own block type name.
 */
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.PhoneSystemRouting;

/// <summary>
/// Older time-of-day block, kept for rows stored before TimeOfDayBlock.
/// </summary>
public class SystemRoutingBlockTimeOfDay : SystemRoutingBlock
{
    public override RoutingDecision HandleCall(ActiveInboundCall call)
    {
        // A missing or non-time-of-day module makes the comparison false, sending the call to
        // no-match.
        var match = (SystemModule as TimeOfDayModule)?.Match(DateTime.Now) == true;
        return RoutingDecision.ContinueTo(match ? "match" : "no-match");
    }

    public override string GetRoutingBlockType() => "LegacyTimeOfDay";
}
