using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.PhoneSystemRouting;

/// <summary>
/// Block that sends the call to "match" or "no-match" by its time-of-day module's windows.
/// </summary>
public class TimeOfDayBlock : SystemRoutingBlock
{
    [NotMapped]
    public TimeOfDayModule? TimeOfDayModule => SystemModule as TimeOfDayModule;

    public override RoutingDecision HandleCall(ActiveInboundCall call)
    {
        // Same clock as the module's call path (local time).
        var match = TimeOfDayModule?.Match(DateTime.Now) == true;
        return RoutingDecision.ContinueTo(match ? "match" : "no-match");
    }

    public override string GetRoutingBlockType() => "TimeOfDay";
}
