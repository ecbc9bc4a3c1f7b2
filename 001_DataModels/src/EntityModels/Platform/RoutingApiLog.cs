namespace DataModels.EntityModels.Platform;

/// <summary>
/// One call of the routing API, for metrics by day and hour.
/// </summary>
public class RoutingApiLog
{
    public Guid Id { get; set; }
    public DateTime TimestampUtc { get; set; }
    public Guid ServerId { get; set; }
    public Guid? PhoneSystemId { get; set; }
    public DateOnly DateOnly { get; set; }
    public int HourOfDay { get; set; }
}
