/*
 * A routing block for a menu of keypad options held in an Ivr system module. GetRoutingOutputs
 * builds one output for each configured option, sorted by key, and then always appends a timeout
 * output and an invalid-input output. HandleCall ignores the call and always takes the "timeout"
 * output. Validation rejects a linked module whose input timeout is not positive.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.ApiModels;
using RoutingFlow = DataModels.ApiModels.RoutingFlow;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.PhoneSystemRouting;

public class IvrBlock : SystemRoutingBlock
{
    /// <summary>
    /// Get the IVR module from SystemModule (System Routing Block can contain an IVR Module).
    /// </summary>
    [NotMapped]
    public Ivr? IvrModule => SystemModule as Ivr;
    
    
    
    /// <summary>
    /// The "timeout" key returned here matches the timeout output that GetRoutingOutputs always
    /// adds.
    /// </summary>
    public override RoutingDecision HandleCall(ActiveInboundCall call)
    {
        // IVR typically waits for input - continue to timeout for simulation
        return RoutingDecision.ContinueTo("timeout");
    }

    public override List<RoutingFlow.RoutingOutput> GetRoutingOutputs()
    {
        var outputs = new List<RoutingFlow.RoutingOutput>();
        // One counter numbers options, timeout and invalid in turn, so the two fixed outputs
        // always come last. With options keyed 1 and 2, those get order 1 and 2, timeout gets 3
        // and invalid gets 4. With no options, timeout is 1 and invalid is 2.
        var order = 1;

        // Get actual IVR options from the linked IvrModule.
        if (IvrModule?.IvrOptions is { } ivrOptions && ivrOptions.Any())
        {
            // Sorting by Key puts keys 10 and 11, shown as * and #, after the digit keys.
            foreach (var ivrOption in ivrOptions.OrderBy(o => o.Key))
            {
                var displayKey = ivrOption.Key.ToString();
                // Only the shown name changes. The output key keeps the number, so key 10 named
                // "Sales" becomes key "option-10" with name "*: Sales".
                if (ivrOption.Key == 10) displayKey = "*";
                else if (ivrOption.Key == 11) displayKey = "#";
                
                outputs.Add(new RoutingFlow.RoutingOutput(
                    key: $"option-{ivrOption.Key}",
                    name: $"{displayKey}: {ivrOption.Name}",
                    order: order++,
                    style: "success",
                    isFixed: false,
                    isConnectionRequired: false));
            }
        }

        // Timeout and invalid outputs.
        outputs.Add(new RoutingFlow.RoutingOutput(
            key: "timeout",
            name: "Timeout (No Input)",
            order: order++,
            style: "warning",
            isFixed: false,
            isConnectionRequired: false));

        outputs.Add(new RoutingFlow.RoutingOutput(
            key: "invalid",
            name: "Invalid Input",
            order: order++,
            style: "danger",
            isFixed: false,
            isConnectionRequired: false));

        return outputs;
    }

    public override string GetRoutingBlockType() => "IVR";
    
    public override List<string> ValidateConfiguration()
    {
        var errors = base.ValidateConfiguration();
        
        // If no Ivr module is linked, the lifted comparison is false and no error is added. Only a
        // linked module with a timeout of 0 or less fails.
        if (IvrModule?.InputTimeoutSeconds <= 0)
            errors.Add("IVR timeout seconds must be greater than 0");
            
        return errors;
    }
}
