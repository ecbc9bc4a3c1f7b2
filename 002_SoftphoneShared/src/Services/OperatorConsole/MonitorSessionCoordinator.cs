using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using DataModels.ApiModels.OperatorConsole;

namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>
/// Ties a console monitor request (Listen / Whisper / Barge) to the call the phone system then
/// places to this softphone for it. The leg is recognised by the <c>X-Landavia-Monitor</c> header
/// naming the monitor session; a leg with the header but no known session id is taken when just
/// one monitor is awaiting its leg. A claimed leg is answered without ringing and ended with the
/// session.
/// </summary>
public sealed class MonitorSessionCoordinator
{
    public const string MonitorHeader = "X-Landavia-Monitor";

    /// <summary>How long a requested monitor waits for its leg before it counts as failed.</summary>
    private static readonly TimeSpan LegTimeout = TimeSpan.FromSeconds(30);
    private static readonly Regex GuidPattern = new("[0-9a-fA-F]{8}-?[0-9a-fA-F]{4}-?[0-9a-fA-F]{4}-?[0-9a-fA-F]{4}-?[0-9a-fA-F]{12}");

    private readonly ILogger<MonitorSessionCoordinator>? _logger;
    private readonly List<MonitorSession> _sessions = new();

    public MonitorSessionCoordinator(ILogger<MonitorSessionCoordinator>? logger = null)
    {
        _logger = logger;
    }

    /// <summary>Ends a leg's SIP call (set by the app to the call lifecycle's hang-up).</summary>
    public Func<string, Task>? HangUpLeg { get; set; }

    /// <summary>Raised when a session starts, gets its leg, changes mode or ends.</summary>
    public event EventHandler? SessionsChanged;

    /// <summary>The session awaiting or holding a leg, if any.</summary>
    public MonitorSession? Current
    {
        get
        {
            lock (_sessions)
            {
                ExpireAwaiting();
                return _sessions.LastOrDefault(s => s.State is MonitorSessionState.AwaitingLeg or MonitorSessionState.Active);
            }
        }
    }

    /// <summary>
    /// Records a monitor the portal accepted; its leg is expected shortly.
    /// </summary>
    public MonitorSession Begin(Guid monitorSessionId, Guid systemCallId, ConsoleMonitorMode mode)
    {
        var session = new MonitorSession(monitorSessionId, systemCallId, mode, DateTime.UtcNow);
        lock (_sessions)
        {
            _sessions.Add(session);
        }
        SessionsChanged?.Invoke(this, EventArgs.Empty);
        return session;
    }

    /// <summary>
    /// The mode of the current session changed on the portal (under a new session id).
    /// </summary>
    public void ChangeMode(Guid monitorSessionId, ConsoleMonitorMode mode)
    {
        lock (_sessions)
        {
            if (Current is not { } session)
            {
                return;
            }
            session.MonitorSessionId = monitorSessionId;
            session.Mode = mode;
        }
        SessionsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Claims an inbound call as the leg of an awaited monitor. True means the caller answers it
    /// with no ringing UI.
    /// </summary>
    public bool TryClaimInboundCall(string callId, string? displayName, IReadOnlyDictionary<string, string>? customHeaders)
    {
        if (customHeaders is null || !customHeaders.TryGetValue(MonitorHeader, out var value))
        {
            return false;
        }

        MonitorSession? claimed;
        lock (_sessions)
        {
            ExpireAwaiting();
            var awaiting = _sessions.Where(s => s.State == MonitorSessionState.AwaitingLeg).ToList();
            var ids = GuidPattern.Matches(value).Select(m => Guid.TryParse(m.Value, out var g) ? g : Guid.Empty).ToHashSet();
            claimed = awaiting.FirstOrDefault(s => ids.Contains(s.MonitorSessionId));
            if (claimed is not null)
            {
                claimed.ClaimBasis = MonitorClaimBasis.Header;
            }
            else if (awaiting.Count == 1)
            {
                claimed = awaiting[0];
                claimed.ClaimBasis = MonitorClaimBasis.Correlation;
            }
            if (claimed is null)
            {
                return false;
            }
            claimed.CallId = callId;
            claimed.State = MonitorSessionState.Active;
        }

        _logger?.LogInformation("Call {CallId} ({DisplayName}) claimed as monitor leg of {SessionId} by {Basis}",
            callId, displayName, claimed.MonitorSessionId, claimed.ClaimBasis);
        SessionsChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public bool IsMonitorLeg(string callId)
    {
        lock (_sessions)
        {
            return _sessions.Any(s => s.CallId == callId && s.State == MonitorSessionState.Active);
        }
    }

    /// <summary>
    /// The leg's call ended: its session is over.
    /// </summary>
    public void End(string callId)
    {
        bool ended;
        lock (_sessions)
        {
            ended = _sessions.RemoveAll(s => s.CallId == callId) > 0;
        }
        if (ended)
        {
            SessionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Stops the current monitor: hangs up its leg, or forgets it while the leg has not come.
    /// </summary>
    public async Task StopAsync()
    {
        List<MonitorSession> stopping;
        lock (_sessions)
        {
            stopping = _sessions.ToList();
            _sessions.Clear();
        }
        foreach (var session in stopping.Where(s => s.State == MonitorSessionState.Active && s.CallId is not null))
        {
            if (HangUpLeg is { } hangUp)
            {
                await hangUp(session.CallId!);
            }
        }
        if (stopping.Count > 0)
        {
            SessionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void ExpireAwaiting()
    {
        var now = DateTime.UtcNow;
        foreach (var session in _sessions.Where(s => s.State == MonitorSessionState.AwaitingLeg && now - s.RequestedAt > LegTimeout))
        {
            session.State = MonitorSessionState.Failed;
        }
        _sessions.RemoveAll(s => s.State == MonitorSessionState.Failed);
    }
}

/// <summary>One monitor request and the leg that carries it.</summary>
public sealed class MonitorSession
{
    public MonitorSession(Guid monitorSessionId, Guid systemCallId, ConsoleMonitorMode mode, DateTime requestedAt)
    {
        MonitorSessionId = monitorSessionId;
        SystemCallId = systemCallId;
        Mode = mode;
        RequestedAt = requestedAt;
    }

    public Guid MonitorSessionId { get; internal set; }
    public Guid SystemCallId { get; }
    public ConsoleMonitorMode Mode { get; internal set; }
    public DateTime RequestedAt { get; }
    public MonitorSessionState State { get; internal set; } = MonitorSessionState.AwaitingLeg;
    public MonitorClaimBasis? ClaimBasis { get; internal set; }
    /// <summary>The SIP call id of the leg once claimed.</summary>
    public string? CallId { get; internal set; }
}
