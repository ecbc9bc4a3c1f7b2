/*
 * Lower-case status strings for a monitor session; the ended state uses an underscore, call_ended.
 */
namespace DataModels.ApiModels.CallMonitoring;

public static class MonitorStatus
{
    public const string Connecting = "connecting";
    public const string Active = "active";
    public const string Stopped = "stopped";
    public const string Error = "error";
    public const string CallEnded = "call_ended";
}
