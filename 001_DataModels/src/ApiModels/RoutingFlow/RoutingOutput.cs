namespace DataModels.ApiModels.RoutingFlow;

/// <summary>
/// One output of a routing block or system module as the routing designer shows it: its key, label,
/// place in the list and style.
/// </summary>
public class RoutingOutput
{
    public RoutingOutput(string key, string name, int order, string style, bool isFixed, bool isConnectionRequired)
    {
        Key = key;
        Name = name;
        Order = order;
        Style = style;
        IsFixed = isFixed;
        IsConnectionRequired = isConnectionRequired;
    }

    public string Key { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
    public string Style { get; set; }
    public bool IsFixed { get; set; }
    public bool IsConnectionRequired { get; set; }
}
