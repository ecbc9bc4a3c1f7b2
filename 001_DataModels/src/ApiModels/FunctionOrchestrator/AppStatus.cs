/*
 * App lifecycle states, numbered 0 to 5 in declaration order.
 */
using System.Text.Json.Serialization;

namespace DataModels.ApiModels.FunctionOrchestrator;

public enum AppStatus
{
    Stopped,
    Starting,
    Running,
    Draining,
    Unhealthy,
    Failed
}
