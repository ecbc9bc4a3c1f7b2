namespace DataModels.EntityModels.PhoneSystemRouting;

/// <summary>
/// What a routing block decided for a call: follow one of its outputs (optionally after a delay),
/// or end routing here.
/// </summary>
public class RoutingDecision
{
    /// <summary>
    /// True when routing stops at this block.
    /// </summary>
    public bool IsComplete { get; set; }

    /// <summary>
    /// Output key to follow when routing continues.
    /// </summary>
    public string? OutputKey { get; set; }

    /// <summary>
    /// Time to wait before following the output.
    /// </summary>
    public TimeSpan? Delay { get; set; }

    public Dictionary<string, object> Context { get; set; } = new();

    public static RoutingDecision ContinueTo(string outputKey, TimeSpan? delay = null)
    {
        return new RoutingDecision { OutputKey = outputKey, Delay = delay };
    }

    public static RoutingDecision Terminal()
    {
        return new RoutingDecision { IsComplete = true };
    }
}
