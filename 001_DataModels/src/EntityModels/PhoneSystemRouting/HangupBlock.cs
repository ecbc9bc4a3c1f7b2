namespace DataModels.EntityModels.PhoneSystemRouting;

/// <summary>
/// Block that terminates the call with an optional reason code
/// </summary>
public class HangupBlock : SystemRoutingBlock
{
    /// <summary>
    /// Call termination reason code for monitoring and metrics.
    /// </summary>
    public string? HangupReason { get; set; }

    public override RoutingDecision HandleCall(DataModels.EntityModels.Platform.ActiveInboundCall call)
    {
        // Terminate the call with optional reason context.
        return new RoutingDecision
        {
            IsComplete = true,
            Context = new Dictionary<string, object>
            {
                ["hangup_reason"] = HangupReason ?? "Normal"
            }
        };
    }

    public override Dictionary<string, string> GetOutputLabels()
    {
        return new Dictionary<string, string>(); // No outputs since call ends here
    }

    public override string GetRoutingBlockType() => "Hangup";

    public override bool CanHaveOutgoingConnections => false;

    public override List<string> ValidateConfiguration()
    {
        // Reason is optional, no extra validation needed
        return base.ValidateConfiguration();
    }
    
    /// <summary>
    /// Get the human-readable description of this hangup block.
    /// </summary>
    public string GetHangupDescription()
    {
        // An empty reason is treated as absent, but whitespace-only text is still shown as a
        // reason.
        if (!string.IsNullOrEmpty(HangupReason))
        {
            return $"Hang up call - Reason: {HangupReason}";
        }
        return "Hang up call";
    }
    
    /// <summary>
    /// Get a configuration summary for display in the designer.
    /// </summary>
    public string GetConfigurationSummary()
    {
        if (!string.IsNullOrEmpty(HangupReason))
        {
            return $"Hangup - {HangupReason}";
        }
        return "Hangup";
    }
}
