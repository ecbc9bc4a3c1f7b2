/*
 * String names for monitor messages, each spelled exactly as its constant name.
 */
namespace DataModels.ApiModels.CallMonitoring;

public static class MonitorMessageTypes
{
    public const string StartMonitor = "StartMonitor";
    public const string StopMonitor = "StopMonitor";
    public const string StatusUpdate = "StatusUpdate";
    public const string Error = "Error";
}
