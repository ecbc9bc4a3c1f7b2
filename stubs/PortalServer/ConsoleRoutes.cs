// Stands in for the portal back end (the product's own server, not in this repository): the
// operator console API (phone systems, context, live state, directory, call-control actions),
// its realtime feed (server-sent events) and the intake for the phone system's call events.
using System.Text.Json.Nodes;
using System.Threading.Channels;
using static PortalServer.JsonBody;

namespace PortalServer;

public sealed record ActionResult(bool Success, string? ErrorCode, string Message, Guid? SystemCallId = null, string? IdempotencyKey = null, Guid? MonitorSessionId = null);

public static class ConsoleRoutes
{
    private static readonly string[] OperatorActions = { "View", "Originate", "Transfer", "Pickup", "Hangup", "ExternalDial" };
    private static readonly string[] SupervisorActions = { "MonitorListen", "MonitorWhisper", "MonitorBarge" };
    private static readonly string[] MonitorModes = { "Listen", "Whisper", "Barge" };

    public static void Map(WebApplication app, PortalStore store, Func<HttpContext, Session?> caller, Func<HttpContext, Func<PortalUser, IResult>, IResult> withUser, string agentKey)
    {
        List<string> ActionsFor(PortalUser u) =>
            (u.Roles.Contains("operator") ? OperatorActions : Array.Empty<string>())
            .Concat(u.Roles.Contains("supervisor") ? SupervisorActions : Array.Empty<string>()).ToList();

        // A console user reaches the phone system of their own extension.
        List<PhoneSystem> SystemsFor(PortalUser u) =>
            ActionsFor(u).Count == 0 || store.ExtensionById(u.ExtensionId) is not { } ext
                ? new List<PhoneSystem>()
                : store.PhoneSystems.Where(p => p.Id == ext.PhoneSystemId).ToList();

        IResult WithConsole(HttpContext c, Guid phoneSystemId, Func<PortalUser, PhoneSystem, IResult> f) => withUser(c, user =>
            SystemsFor(user).FirstOrDefault(p => p.Id == phoneSystemId) is { } ps ? f(user, ps) : NotFound("That phone system is not available."));

        object CallView(LiveCall call, Extension e)
        {
            var isCallee = call.CalleeExtensionId == e.Id;
            return new
            {
                systemCallId = call.SystemCallId, direction = isCallee ? "Inbound" : "Outbound", state = call.State,
                peerNumber = isCallee ? call.CallerNumber : call.CalledNumber, peerName = isCallee ? call.CallerName : call.CalledName,
                startedAt = call.StartedAt, answeredAt = call.AnsweredAt
            };
        }

        object State(PhoneSystem ps)
        {
            var now = DateTime.UtcNow;
            return new
            {
                phoneSystemId = ps.Id, version = store.Version(ps.Id), generatedAt = now,
                extensions = store.Extensions.Where(e => e.PhoneSystemId == ps.Id).OrderBy(e => e.Number).Select(e => new
                {
                    id = e.Id, extensionNumber = e.Number, displayName = e.Name, registrationStatus = e.RegistrationStatus,
                    presenceStatus = e.PresenceStatus, callStatus = store.CallStatusFor(e),
                    currentCall = store.CallFor(e.Id) is { } call ? CallView(call, e) : null
                }),
                queues = store.Queues.Where(q => q.PhoneSystemId == ps.Id).Select(q =>
                {
                    var waiting = store.LiveCalls.Where(x => x.QueueId == q.Id && x.State == "Queued")
                        .OrderBy(x => x.QueuePosition ?? int.MaxValue).ThenBy(x => x.StartedAt).ToList();
                    return new
                    {
                        id = q.Id, name = q.Name, waitingCount = waiting.Count,
                        longestWaitSeconds = waiting.Count == 0 ? 0 : (int)(now - waiting.Min(x => x.StartedAt)).TotalSeconds,
                        waitingCallers = waiting.Select((x, i) => new
                        {
                            systemCallId = x.SystemCallId, position = i + 1, callerNumber = x.CallerNumber, callerName = x.CallerName,
                            waitingSince = x.StartedAt, waitSeconds = (int)(now - x.StartedAt).TotalSeconds
                        })
                    };
                })
            };
        }

        app.MapGet("/api/v1/console/phone-systems", (HttpContext c) => withUser(c, user =>
            Results.Ok(SystemsFor(user).Select(p => new { id = p.Id, name = p.Name, domain = p.Domain, organisationName = p.OrganisationName }))));

        app.MapGet("/api/v1/console/{phoneSystemId:guid}/context", (HttpContext c, Guid phoneSystemId) => WithConsole(c, phoneSystemId, (user, ps) =>
        {
            var ext = store.ExtensionById(user.ExtensionId);
            return Results.Ok(new
            {
                phoneSystemId = ps.Id, phoneSystemName = ps.Name, organisationName = ps.OrganisationName,
                @operator = new { userId = user.Id, name = user.Name, email = user.Email, extensionId = ext?.Id, extensionNumber = ext?.Number },
                allowedActions = ActionsFor(user), monitorDelivery = 0 /* Handset: the client reads the enum as a number */,
                queues = store.Queues.Where(q => q.PhoneSystemId == ps.Id).Select(q => new { id = q.Id, name = q.Name })
            });
        }));

        app.MapGet("/api/v1/console/{phoneSystemId:guid}/state", (HttpContext c, Guid phoneSystemId) =>
            WithConsole(c, phoneSystemId, (_, ps) => Results.Ok(State(ps))));

        // A blank query matches nothing.
        app.MapGet("/api/v1/console/{phoneSystemId:guid}/directory", (HttpContext c, Guid phoneSystemId) => WithConsole(c, phoneSystemId, (_, ps) =>
        {
            var q = c.Request.Query["q"].ToString().Trim();
            var digits = PortalStore.Digits(q);
            bool Match(string name, string number) => q.Length > 0
                && (name.Contains(q, StringComparison.OrdinalIgnoreCase) || (digits.Length > 0 && PortalStore.Digits(number).Contains(digits)));
            var entries = store.Extensions.Where(e => e.PhoneSystemId == ps.Id && Match(e.Name, e.Number)).Select(e => (object)new
                {
                    type = "Extension", id = e.Id, extensionId = (Guid?)e.Id, name = e.Name, destination = e.Number,
                    displayDetail = $"Ext {e.Number}", callStatus = store.CallStatusFor(e), registrationStatus = e.RegistrationStatus
                })
                .Concat(store.Directories.Where(d => d.PhoneSystemId == ps.Id).SelectMany(d => d.Contacts.Where(sc => Match(sc.Name, sc.Number)).Select(sc => (object)new
                {
                    type = "Contact", id = sc.Id, extensionId = (Guid?)null, name = sc.Name, destination = sc.Number,
                    displayDetail = d.Name, callStatus = (string?)null, registrationStatus = (string?)null
                })))
                .Take(50).ToList();
            return Results.Ok(new { query = q, entries, totalCount = entries.Count });
        }));

        app.MapPost("/api/v1/console/{phoneSystemId:guid}/actions/{action}", async (HttpContext c, Guid phoneSystemId, string action) =>
        {
            var body = await Body(c);
            long? changed = null;
            var result = WithConsole(c, phoneSystemId, (user, ps) =>
            {
                var key = Str(body, "idempotencyKey");
                var replayKey = $"{ps.Id:N}:{action.ToLowerInvariant()}:{key}";
                if (!string.IsNullOrEmpty(key) && store.ActionReplays.TryGetValue(replayKey, out var replay))
                {
                    return Results.Json(replay.Body, statusCode: replay.Status);
                }
                var (status, outcome) = Perform(store, user, ps, action.ToLowerInvariant(), body, ActionsFor(user));
                outcome = outcome with { IdempotencyKey = key };
                if (!string.IsNullOrEmpty(key)) store.ActionReplays[replayKey] = (status, outcome);
                if (outcome.Success) changed = store.Touch(ps.Id);
                return Results.Json(outcome, statusCode: status);
            });
            if (changed is { } v) store.Publish(phoneSystemId, v);
            return result;
        });

        // The realtime feed: a server-sent event "state" with the new version each time the phone
        // system's live state changes (and once on connect); a comment line every 15 s keeps it open.
        app.MapGet("/api/v1/console/{phoneSystemId:guid}/events", async (HttpContext c, Guid phoneSystemId) =>
        {
            long version = 0;
            var check = WithConsole(c, phoneSystemId, (_, ps) =>
            {
                version = store.Version(ps.Id);
                return Results.Empty;
            });
            if (check != Results.Empty) return check;

            var ct = c.RequestAborted;
            var channel = Channel.CreateUnbounded<long>();
            void OnChanged(Guid id, long v)
            {
                if (id == phoneSystemId) channel.Writer.TryWrite(v);
            }
            async Task Send(long v)
            {
                await c.Response.WriteAsync($"event: state\ndata: {{\"phoneSystemId\":\"{phoneSystemId}\",\"version\":{v}}}\n\n", ct);
                await c.Response.Body.FlushAsync(ct);
            }

            c.Response.Headers.ContentType = "text/event-stream";
            c.Response.Headers.CacheControl = "no-cache";
            store.StateChanged += OnChanged;
            try
            {
                await Send(version);
                while (!ct.IsCancellationRequested)
                {
                    var ready = channel.Reader.WaitToReadAsync(ct).AsTask();
                    if (await Task.WhenAny(ready, Task.Delay(TimeSpan.FromSeconds(15), ct)) == ready && await ready)
                    {
                        while (channel.Reader.TryRead(out var v)) await Send(v);
                    }
                    else
                    {
                        await c.Response.WriteAsync(": keep-alive\n\n", ct);
                        await c.Response.Body.FlushAsync(ct);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // The client went away.
            }
            finally
            {
                store.StateChanged -= OnChanged;
            }
            return Results.Empty;
        });

        // Call events from the phone system (the shape of DataModels' CallEventMessage). Sent by the
        // call agent with the X-Agent-Key header (Portal:AgentKey), or by a signed-in admin.
        app.MapPost("/api/v1/call-events", async (HttpContext c) =>
        {
            var body = await Body(c);
            var s = caller(c);
            var allowed = c.Request.Headers["X-Agent-Key"] == agentKey;
            long version;
            Guid phoneSystemId;
            object reply;
            lock (store.Gate)
            {
                allowed |= s != null && store.UserById(s.UserId)?.Roles.Contains("admin") == true;
                if (!allowed) return Unauthorized(c);
                var (error, ps, call) = Apply(store, body);
                if (error != null) return error;
                phoneSystemId = ps!.Id;
                version = store.Touch(ps.Id);
                reply = new { systemCallId = GuidOf(body, "systemCallId"), state = call?.State ?? "Ended", version };
            }
            store.Publish(phoneSystemId, version);
            return Results.Json(reply, statusCode: 202);
        });
    }

    private static bool ValidNumber(string destination) =>
        destination.Length is > 0 and <= 20 && destination.All(ch => char.IsDigit(ch) || ch is '+' or ' ' or '-' or '*' or '#') && PortalStore.Digits(destination).Length >= 2;

    private static (int, ActionResult) Perform(PortalStore store, PortalUser user, PhoneSystem ps, string action, JsonObject body, List<string> allowed)
    {
        var now = DateTime.UtcNow;
        var op = store.ExtensionById(user.ExtensionId);
        var callId = GuidOf(body, "systemCallId");
        var call = store.LiveCalls.FirstOrDefault(x => x.SystemCallId == callId && x.PhoneSystemId == ps.Id);
        var destination = Str(body, "destination")?.Trim() ?? "";
        var target = store.ExtensionByNumber(ps.Id, destination);

        (int, ActionResult) Fail(int status, string code, string message) => (status, new ActionResult(false, code, message));
        (int, ActionResult) Forbidden() => Fail(403, "forbidden", "You do not have permission to do that.");
        (int, ActionResult)? CheckDestination()
        {
            if (!ValidNumber(destination)) return Fail(400, "invalid_destination", "That is not a number that can be dialled.");
            if (target is null && !allowed.Contains("ExternalDial")) return Forbidden();
            if (target is { RegistrationStatus: "Unregistered" }) return Fail(400, "invalid_destination", $"Extension {target.Number} is offline.");
            return null;
        }

        switch (action)
        {
            case "originate":
            {
                if (!allowed.Contains("Originate")) return Forbidden();
                if (CheckDestination() is { } bad) return bad;
                if (op is null) return Fail(409, "execution_failed", "You have no extension to call from.");
                if (target?.Id == op.Id) return Fail(400, "invalid_destination", "You cannot call your own extension.");
                var created = new LiveCall
                {
                    SystemCallId = Guid.NewGuid(), PhoneSystemId = ps.Id, Direction = "Outbound",
                    CallerNumber = op.Number, CallerName = op.Name, CallerExtensionId = op.Id,
                    CalledNumber = target?.Number ?? destination, CalledName = target?.Name ?? store.NameFor(ps.Id, destination),
                    CalleeExtensionId = target?.Id, State = "Ringing", StartedAt = now
                };
                store.LiveCalls.Add(created);
                return (200, new ActionResult(true, null, $"Calling {created.CalledName ?? created.CalledNumber}.", created.SystemCallId));
            }
            case "hangup":
                if (!allowed.Contains("Hangup")) return Forbidden();
                if (call is null) return Fail(409, "call_not_found", "That call is no longer active.");
                store.EndCall(call, now);
                return (200, new ActionResult(true, null, "Call ended.", call.SystemCallId));
            case "transfer":
            {
                if (!allowed.Contains("Transfer")) return Forbidden();
                if (call is null) return Fail(409, "call_not_found", "That call is no longer active.");
                if (CheckDestination() is { } bad) return bad;
                if (target != null && (target.Id == call.CallerExtensionId || target.Id == call.CalleeExtensionId)) return Fail(400, "invalid_destination", "That extension is already on the call.");
                if (op != null && call.CallerExtensionId == op.Id)
                {
                    // The operator placed the call: the far end stays and becomes the caller.
                    (call.CallerNumber, call.CalledNumber) = (call.CalledNumber, call.CallerNumber);
                    (call.CallerName, call.CalledName) = (call.CalledName, call.CallerName);
                    (call.CallerExtensionId, call.CalleeExtensionId) = (call.CalleeExtensionId, call.CallerExtensionId);
                }
                store.MoveCall(call, destination, target, now);
                return (200, new ActionResult(true, null, $"Transferred to {target?.Name ?? destination}.", call.SystemCallId));
            }
            case "pickup":
                if (!allowed.Contains("Pickup")) return Forbidden();
                if (call is null) return Fail(409, "call_not_found", "That call is no longer active.");
                if (op is null) return Fail(409, "execution_failed", "You have no extension to answer on.");
                if (!(call.State == "Queued" || (call.State == "Ringing" && call.CalleeExtensionId != null)) || call.CallerExtensionId == op.Id)
                {
                    return Fail(409, "state_unavailable", "That call is not ringing.");
                }
                call.CalleeExtensionId = op.Id;
                call.CalledNumber = op.Number;
                call.CalledName = op.Name;
                call.QueueId = null;
                call.QueuePosition = null;
                call.State = "Connected";
                call.AnsweredAt = now;
                return (200, new ActionResult(true, null, "Call picked up.", call.SystemCallId));
            case "monitor":
            {
                var modeNode = Field(body, "mode");
                var mode = modeNode is JsonValue v && v.TryGetValue<int>(out var i) && i >= 0 && i < MonitorModes.Length
                    ? MonitorModes[i]
                    : MonitorModes.FirstOrDefault(m => string.Equals(m, modeNode?.ToString(), StringComparison.OrdinalIgnoreCase));
                if (mode is null) return Fail(400, "invalid_mode", "The monitor mode must be Listen, Whisper or Barge.");
                if (!allowed.Contains("Monitor" + mode)) return Forbidden();
                if (call is null) return Fail(409, "call_not_found", "That call is no longer active.");
                if (call.State != "Connected") return Fail(409, "state_unavailable", "Only a connected call can be monitored.");
                return (200, new ActionResult(true, null, $"{mode} started.", call.SystemCallId, MonitorSessionId: Guid.NewGuid()));
            }
            default:
                return Fail(404, "unknown_action", $"There is no console action '{action}'.");
        }
    }

    private static readonly Dictionary<string, int> EventTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["CallStarted"] = 1, ["CallRinging"] = 2, ["CallAnswered"] = 3, ["CallHeld"] = 4, ["CallResumed"] = 5,
        ["CallTransferred"] = 6, ["CallEnded"] = 7, ["EnteredQueue"] = 10, ["LeftQueue"] = 11, ["QueuePositionChanged"] = 12,
        ["EnteredIvr"] = 20, ["IvrInput"] = 21, ["BridgeAttempt"] = 30, ["BridgeSuccess"] = 31, ["BridgeFailed"] = 32
    };

    /// <summary>Applies one call event to the live calls; returns an error result, or the phone system and the call after the event.</summary>
    private static (IResult?, PhoneSystem?, LiveCall?) Apply(PortalStore store, JsonObject body)
    {
        var now = DateTime.UtcNow;
        var ps = store.PhoneSystems.FirstOrDefault(p => p.Id == GuidOf(body, "phoneSystemId"));
        if (ps is null) return (Invalid("phoneSystemId", "No such phone system."), null, null);
        if (GuidOf(body, "systemCallId") is not { } id) return (Invalid("systemCallId", "The system call id is required."), null, null);
        var typeText = Str(body, "eventType") ?? "";
        var type = int.TryParse(typeText, out var t) ? t : EventTypes.GetValueOrDefault(typeText);
        if (!EventTypes.ContainsValue(type)) return (Invalid("eventType", "Unknown event type."), null, null);

        var directionText = Str(body, "direction") ?? "";
        var outbound = directionText == "2" || directionText.Equals("Outbound", StringComparison.OrdinalIgnoreCase);
        var ext = store.ExtensionById(GuidOf(body, "extensionId")) ?? store.ExtensionByNumber(ps.Id, Str(body, "extensionNumber"));
        var data = Field(body, "eventData") as JsonObject ?? new JsonObject();
        var call = store.LiveCalls.FirstOrDefault(x => x.SystemCallId == id);

        if (call is null && type is 1 or 2 or 10 or 30)
        {
            var callerNumber = Str(body, "callerNumber") ?? "";
            var calledNumber = Str(body, "calledNumber") ?? "";
            call = new LiveCall
            {
                SystemCallId = id, PhoneSystemId = ps.Id, Direction = outbound ? "Outbound" : "Inbound", StartedAt = now,
                CallerNumber = callerNumber, CallerName = Str(data, "callerName") ?? store.NameFor(ps.Id, callerNumber),
                CalledNumber = calledNumber, CalledName = Str(data, "calledName") ?? store.NameFor(ps.Id, calledNumber)
            };
            store.LiveCalls.Add(call);
        }
        if (call is null) return (Results.Json(new { error = "call_not_found", message = "No live call with that id." }, statusCode: 404), null, null);

        switch (type)
        {
            case 1 or 2 or 30:
                if (ext != null)
                {
                    if (outbound) call.CallerExtensionId = ext.Id;
                    else call.CalleeExtensionId = ext.Id;
                }
                if (call.State != "Connected") call.State = "Ringing";
                break;
            case 10:
                call.QueueId = GuidOf(body, "queueId") ?? store.Queues.FirstOrDefault(q => q.PhoneSystemId == ps.Id)?.Id;
                call.QueuePosition = IntOf(body, "queuePosition");
                call.CalleeExtensionId = null;
                call.State = "Queued";
                break;
            case 12:
                call.QueuePosition = IntOf(body, "queuePosition");
                break;
            case 11:
                call.QueueId = null;
                call.QueuePosition = null;
                if (call.State == "Queued") call.State = "Ringing";
                break;
            case 3 or 31:
                if (ext != null && !outbound) call.CalleeExtensionId = ext.Id;
                call.QueueId = null;
                call.State = "Connected";
                call.AnsweredAt ??= now;
                break;
            case 4:
                call.State = "Held";
                break;
            case 5:
                call.State = "Connected";
                break;
            case 6:
                store.MoveCall(call, ext?.Number ?? Str(body, "calledNumber") ?? "", ext, now);
                break;
            case 32:
                if (call.AnsweredAt is null) call.CalleeExtensionId = null;
                break;
            case 7:
                store.EndCall(call, now);
                return (null, ps, null);
        }
        return (null, ps, call);
    }
}
