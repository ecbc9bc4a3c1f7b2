namespace Softphone.Shared.Services.OperatorConsole;
public sealed class MonitorSessionCoordinator
{
    public bool TryClaimInboundCall(string callId, string? displayName, IReadOnlyDictionary<string, string>? headers) => false;
    public bool IsMonitorLeg(string callId) => false;
    public void End(string callId) { }
}
