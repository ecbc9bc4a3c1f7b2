// Stands in for the portal back end (the product's own server, not in this repository): the
// REST paths and verbs the softphone's clients call, served on 127.0.0.1 from in-memory data.
// Start: dotnet run --project stubs/PortalServer -- --urls http://127.0.0.1:5080
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using PortalServer;
using static PortalServer.JsonBody;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
builder.Services.AddSingleton<PortalStore>();
builder.Services.AddSingleton<PortalAuth>();
builder.Services.AddSingleton<MediaSigner>();

var app = builder.Build();
var store = app.Services.GetRequiredService<PortalStore>();
var auth = app.Services.GetRequiredService<PortalAuth>();
var signer = app.Services.GetRequiredService<MediaSigner>();
var config = app.Configuration;
var turnSecret = config["Turn:Secret"] ?? Media.NewSecret();
var agentKey = config["Portal:AgentKey"] ?? "local-agent-key";

// ----------------------------------------------------------------------
// Helpers
// ----------------------------------------------------------------------

string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";

Session? Caller(HttpContext c)
{
    var header = c.Request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.FromAccessToken(header[7..].Trim()) : null;
}

// Runs f for the extension the bearer token speaks for (an extension token, or a signed-in user's own extension).
IResult WithExt(HttpContext c, Func<Extension, IResult> f)
{
    var s = Caller(c);
    if (s is null) return Unauthorized(c);
    lock (store.Gate)
    {
        var ext = store.ExtensionById(s.ExtensionId ?? store.UserById(s.UserId)?.ExtensionId);
        return ext is null
            ? Results.Json(new { error = "no_extension", message = "This sign-in has no extension." }, statusCode: 403)
            : f(ext);
    }
}

// Runs f for a signed-in portal user.
IResult WithUser(HttpContext c, Func<PortalUser, IResult> f)
{
    var s = Caller(c);
    if (s is null) return Unauthorized(c);
    lock (store.Gate)
    {
        var user = store.UserById(s.UserId);
        return user is null ? Results.Json(new { error = "user_required", message = "Sign in to the portal." }, statusCode: 403) : f(user);
    }
}

static DateTime? DateOf(string? value) =>
    DateTime.TryParse(value, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var d) ? d : null;

static object Pagination(int page, int pageSize, int total)
{
    var pages = (int)Math.Ceiling(total / (double)pageSize);
    return new { page, pageSize, totalCount = total, totalPages = pages, hasNext = page < pages, hasPrevious = page > 1 };
}

object CallSummary(CallRecord r) => new
{
    callId = r.CallId, systemCallId = r.CallId, direction = r.Direction,
    fromNumber = r.FromNumber, fromDisplayName = r.FromName, toNumber = r.ToNumber, toDisplayName = r.ToName,
    startTime = r.StartTime, answeredTime = r.AnsweredTime, endTime = r.EndTime, durationSeconds = r.DurationSeconds,
    disposition = r.Disposition, isMissed = r.Disposition == "Missed", hasRecording = r.RecordingId.HasValue, hasTranscript = r.HasTranscript
};

object AudioDto(HttpContext c, AudioItem a) => new
{
    id = a.Id, name = a.Name, source = a.Source, script = a.Script, artistId = a.ArtistId, fileName = a.FileName,
    durationSeconds = store.MediaFiles[a.MediaId].DurationSeconds, createdAt = a.CreatedAt,
    contentType = store.MediaFiles[a.MediaId].ContentType, playUrl = signer.Url(Base(c), a.MediaId, TimeSpan.FromHours(1))
};

object VoicemailDto(HttpContext c, VoicemailItem i) => new
{
    id = i.Id, voicemailId = i.BoxId, callerId = i.CallerId, callerName = i.CallerName, recordedAt = i.RecordedAt,
    durationSeconds = store.MediaFiles[i.AudioId].DurationSeconds, isRead = i.IsRead, listenedAt = i.ListenedAt,
    transcription = i.Transcription, audioUrl = $"{Base(c)}/api/v1/voice/voicemail/items/{i.Id}/audio"
};

object SettingsDto(HttpContext c, VoicemailBox b)
{
    var greeting = store.AudioLibrary.FirstOrDefault(a => a.Id == b.GreetingAudioId);
    return new
    {
        voicemailId = b.Id, extensionId = b.ExtensionId, isEnabled = true, transcribeVoicemails = b.TranscribeVoicemails,
        notificationEmail = b.NotificationEmail, answerTimeoutSeconds = b.AnswerTimeoutSeconds, greetingAudioId = b.GreetingAudioId,
        audioPrompt = greeting is null ? null : new
        {
            id = greeting.Id, title = greeting.Name, durationSeconds = store.MediaFiles[greeting.MediaId].DurationSeconds,
            audioUrl = signer.Url(Base(c), greeting.MediaId, TimeSpan.FromHours(1))
        }
    };
}

// Boxes an extension may open: its own, and any shared with a portal user who has this extension.
List<VoicemailBox> BoxesFor(Extension ext)
{
    var userIds = store.Users.Where(u => u.ExtensionId == ext.Id).Select(u => u.Id).ToHashSet();
    return store.VoicemailBoxes.Where(b => b.ExtensionId == ext.Id || b.Users.Any(u => userIds.Contains(u.UserId))).ToList();
}

VoicemailItem? ItemFor(Extension ext, Guid itemId)
{
    var boxes = BoxesFor(ext).Select(b => b.Id).ToHashSet();
    return store.VoicemailItems.FirstOrDefault(i => i.Id == itemId && boxes.Contains(i.BoxId));
}

object ExtensionSession(Session s, Extension ext)
{
    var ps = store.PhoneSystemOf(ext);
    return new
    {
        accessToken = s.AccessToken, refreshToken = s.RefreshToken, tokenType = "Bearer", expiresIn = auth.AccessLifetimeSeconds,
        expiresAt = s.ExpiresAt, extensionId = ext.Id, extensionNumber = ext.Number, extensionName = ext.Name,
        phoneSystemId = ps.Id, phoneSystemName = ps.Name, organisationName = ps.OrganisationName
    };
}

app.MapGet("/health", () => Results.Text("ok"));

// The app's update feed (the desktop's Updates:FeedUrl): Velopack's static layout, releases.{channel}.json
// and the packages it lists, served as files from the folder Updates:Directory (default: updates/ beside the server).
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(config["Updates:Directory"] ?? Path.Combine(AppContext.BaseDirectory, "updates")),
    RequestPath = "/updates", ServeUnknownFileTypes = true,
});

// ----------------------------------------------------------------------
// Extension sign-in (SIP credentials) and refresh: the token manager's calls
// ----------------------------------------------------------------------

app.MapPost("/api/v1/auth/token", async (HttpContext c) =>
{
    var body = await Body(c);
    var authName = Str(body, "authName") ?? Str(body, "username");
    var domain = Str(body, "domain");
    var password = Str(body, "password");
    if (string.IsNullOrWhiteSpace(authName)) return Invalid("authName", "The auth name is required.");
    if (string.IsNullOrWhiteSpace(password)) return Invalid("password", "The password is required.");
    lock (store.Gate)
    {
        var ext = store.Extensions.FirstOrDefault(e => e.AuthName == authName.Trim() && e.Password == password
            && (string.IsNullOrWhiteSpace(domain) || string.Equals(store.PhoneSystemOf(e).Domain, domain.Trim(), StringComparison.OrdinalIgnoreCase)));
        if (ext is null) return Results.Json(new { error = "invalid_credentials", message = "The auth name, domain or password is wrong." }, statusCode: 401);
        return Results.Ok(ExtensionSession(auth.Issue(null, ext.Id, "extension"), ext));
    }
});

app.MapPost("/api/v1/auth/refresh", async (HttpContext c) =>
{
    var session = auth.Refresh(Str(await Body(c), "refreshToken"));
    if (session?.ExtensionId is null) return Results.Json(new { error = "invalid_grant", message = "The refresh token is not valid." }, statusCode: 401);
    lock (store.Gate) return Results.Ok(ExtensionSession(session, store.ExtensionById(session.ExtensionId)!));
});

app.MapPost("/api/v1/auth/logout", async (HttpContext c) =>
{
    auth.Revoke(Str(await Body(c), "refreshToken"));
    return Results.NoContent();
});

// ----------------------------------------------------------------------
// Portal sign-in provider (OAuth 2.0 authorization code + PKCE, OpenID Connect)
// ----------------------------------------------------------------------

app.MapGet("/.well-known/openid-configuration", (HttpContext c) => Results.Ok(new
{
    issuer = Base(c),
    authorization_endpoint = $"{Base(c)}/connect/authorize",
    token_endpoint = $"{Base(c)}/connect/token",
    userinfo_endpoint = $"{Base(c)}/connect/userinfo",
    revocation_endpoint = $"{Base(c)}/connect/revocation",
    response_types_supported = new[] { "code" },
    grant_types_supported = new[] { "authorization_code", "refresh_token" },
    code_challenge_methods_supported = new[] { "S256", "plain" },
    scopes_supported = new[] { "openid", "email", "profile", "roles", "offline_access" },
    id_token_signing_alg_values_supported = new[] { "HS256" }
}));

// The stand-in provider has no login page: the browser counts as signed in as the user named by
// login_hint, or else as Auth:DefaultUser (operator@example.test), and is sent straight back
// with a code.
app.MapGet("/connect/authorize", (HttpContext c) =>
{
    var q = c.Request.Query;
    string clientId = q["client_id"].ToString(), redirectUri = q["redirect_uri"].ToString(), state = q["state"].ToString();
    if (clientId != PortalAuth.DesktopClientId) return Results.BadRequest(new { error = "invalid_client", error_description = "Unknown client_id." });
    if (!PortalAuth.DesktopRedirectUris.Contains(redirectUri)) return Results.BadRequest(new { error = "invalid_request", error_description = "redirect_uri is not registered for this client." });

    string Back(params (string Key, string Value)[] values)
    {
        var pairs = values.Where(v => !string.IsNullOrEmpty(v.Value)).Select(v => $"{v.Key}={Uri.EscapeDataString(v.Value)}");
        return redirectUri + (redirectUri.Contains('?') ? "&" : "?") + string.Join("&", pairs);
    }

    if (q["response_type"] != "code") return Results.Redirect(Back(("error", "unsupported_response_type"), ("state", state)));
    var email = string.IsNullOrWhiteSpace(q["login_hint"]) ? config["Auth:DefaultUser"] ?? "operator@example.test" : q["login_hint"].ToString();
    PortalUser? user;
    lock (store.Gate) user = store.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
    if (user is null) return Results.Redirect(Back(("error", "access_denied"), ("state", state)));
    var method = q["code_challenge_method"].ToString();
    var code = auth.NewCode(user.Id, clientId, redirectUri, q["scope"].ToString(), q["nonce"].FirstOrDefault(),
        q["code_challenge"].FirstOrDefault(), string.IsNullOrEmpty(method) ? "plain" : method);
    return Results.Redirect(Back(("code", code.Code), ("state", state)));
});

app.MapPost("/connect/token", async (HttpContext c) =>
{
    if (!c.Request.HasFormContentType) return Results.BadRequest(new { error = "invalid_request", error_description = "Send the form as application/x-www-form-urlencoded." });
    var form = await c.Request.ReadFormAsync();
    var clientId = form["client_id"].ToString();
    if (clientId != PortalAuth.DesktopClientId) return Results.Json(new { error = "invalid_client" }, statusCode: 401);

    PortalUser? User(Guid? id) { lock (store.Gate) return store.UserById(id); }
    object Tokens(Session s, PortalUser user, string? nonce) => new
    {
        access_token = s.AccessToken, token_type = "Bearer", expires_in = auth.AccessLifetimeSeconds,
        refresh_token = s.RefreshToken, scope = s.Scope, id_token = auth.IdToken(Base(c), user, clientId, nonce)
    };

    switch (form["grant_type"].ToString())
    {
        case "authorization_code":
        {
            var code = auth.RedeemCode(form["code"], clientId, form["redirect_uri"], form["code_verifier"]);
            var user = User(code?.UserId);
            if (code is null || user is null) return Results.BadRequest(new { error = "invalid_grant", error_description = "The code is invalid, used, expired or does not match." });
            return Results.Ok(Tokens(auth.Issue(user.Id, null, code.Scope), user, code.Nonce));
        }
        case "refresh_token":
        {
            var session = auth.Refresh(form["refresh_token"]);
            var user = User(session?.UserId);
            if (session is null || user is null) return Results.BadRequest(new { error = "invalid_grant", error_description = "The refresh token is invalid or expired." });
            return Results.Ok(Tokens(session, user, null));
        }
        default:
            return Results.BadRequest(new { error = "unsupported_grant_type" });
    }
});

object Profile(PortalUser u)
{
    var ext = store.ExtensionById(u.ExtensionId);
    return new
    {
        sub = u.Id.ToString(), id = u.Id, email = u.Email, name = u.Name, role = u.Roles, roles = u.Roles,
        extensionId = ext?.Id, extensionNumber = ext?.Number, phoneSystemId = ext?.PhoneSystemId
    };
}

app.MapGet("/connect/userinfo", (HttpContext c) => WithUser(c, u => Results.Ok(Profile(u))));

app.MapPost("/connect/revocation", async (HttpContext c) =>
{
    if (c.Request.HasFormContentType) auth.Revoke((await c.Request.ReadFormAsync())["token"]);
    return Results.Ok();
});

// ----------------------------------------------------------------------
// Extensions, call history (detail, transcript, recording)
// ----------------------------------------------------------------------

app.MapGet("/api/v1/extensions/me", (HttpContext c) => WithExt(c, ext =>
{
    var ps = store.PhoneSystemOf(ext);
    var box = store.VoicemailBoxes.FirstOrDefault(b => b.ExtensionId == ext.Id);
    return Results.Ok(new
    {
        extensions = new[]
        {
            new
            {
                extensionId = ext.Id, id = ext.Id, number = ext.Number, extensionNumber = ext.Number, name = ext.Name, email = ext.Email,
                phoneSystemId = ps.Id, phoneSystemName = ps.Name, domain = ps.Domain, voicemailId = box?.Id,
                registrationStatus = ext.RegistrationStatus
            }
        }
    });
}));

app.MapGet("/api/v1/voice/callhistory/history", (HttpContext c) => WithExt(c, ext =>
{
    var q = c.Request.Query;
    var page = int.TryParse(q["page"], out var p) ? p : 1;
    var pageSize = int.TryParse(q["pageSize"], out var ps) ? ps : 50;
    if (page < 1) return Invalid("page", "Page must be 1 or more.");
    if (pageSize < 1 || pageSize > 100) return Invalid("pageSize", "Page size must be between 1 and 100.");
    var start = DateOf(q["startDate"]);
    var end = DateOf(q["endDate"]);
    var direction = q["direction"].ToString();
    var calls = store.Calls.Where(r => r.ExtensionId == ext.Id
            && (start is null || r.StartTime >= start) && (end is null || r.StartTime <= end)
            && (direction.Length == 0 || string.Equals(r.Direction, direction, StringComparison.OrdinalIgnoreCase)))
        .OrderByDescending(r => r.StartTime).ToList();
    return Results.Ok(new
    {
        calls = calls.Skip((page - 1) * pageSize).Take(pageSize).Select(CallSummary),
        totalCount = calls.Count,
        pagination = Pagination(page, pageSize, calls.Count)
    });
}));

CallRecord? CallOf(Extension ext, Guid callId) => store.Calls.FirstOrDefault(x => x.CallId == callId && x.ExtensionId == ext.Id);

app.MapGet("/api/v1/voice/callhistory/{callId:guid}", (HttpContext c, Guid callId) => WithExt(c, ext =>
{
    var r = CallOf(ext, callId);
    if (r is null) return NotFound("No such call in this extension's history.");
    var recording = r.RecordingId is { } rid ? store.MediaFiles[rid] : null;
    return Results.Ok(new
    {
        callId = r.CallId, systemCallId = r.CallId, extensionId = ext.Id, extensionNumber = ext.Number,
        direction = r.Direction, fromNumber = r.FromNumber, fromDisplayName = r.FromName, toNumber = r.ToNumber, toDisplayName = r.ToName,
        startTime = r.StartTime, answeredTime = r.AnsweredTime, endTime = r.EndTime, durationSeconds = r.DurationSeconds,
        disposition = r.Disposition, isMissed = r.Disposition == "Missed", notes = r.Notes,
        hasRecording = recording != null, hasTranscript = r.HasTranscript, transcriptSummary = r.TranscriptSummary, sentiment = r.Sentiment,
        recording = recording is null ? null : new { recordingId = recording.Id, durationSeconds = recording.DurationSeconds, contentType = recording.ContentType }
    });
}));

app.MapGet("/api/v1/voice/callhistory/{callId:guid}/transcript", (HttpContext c, Guid callId) => WithExt(c, ext =>
{
    var r = CallOf(ext, callId);
    if (r is null) return NotFound("No such call in this extension's history.");
    if (!r.HasTranscript) return NotFound("This call has no transcript.");
    var withUtterances = !string.Equals(c.Request.Query["includeUtterances"], "false", StringComparison.OrdinalIgnoreCase);
    return Results.Ok(new
    {
        // Field names as the softphone's CallTranscriptDto reads them.
        systemCallId = r.CallId, callId = r.CallId, status = "Completed", languageCode = "en-GB",
        summary = r.TranscriptSummary, sentiment = r.Sentiment, confidenceScore = (double?)null,
        fullTranscript = string.Join("\n", r.Utterances.Select(u => $"{u.Speaker}: {u.Text}")),
        segments = withUtterances ? r.Utterances.Select(u => new { speaker = u.Speaker, text = u.Text, startTime = u.StartSeconds, endTime = u.EndSeconds, confidence = (double?)null }) : null
    });
}));

app.MapGet("/api/v1/voice/callhistory/{callId:guid}/recording/info", (HttpContext c, Guid callId) => WithExt(c, ext =>
{
    var r = CallOf(ext, callId);
    if (r?.RecordingId is not { } rid) return NotFound("This call has no recording.");
    var media = store.MediaFiles[rid];
    return Results.Ok(new
    {
        recordingId = rid, callId = r.CallId, url = signer.Url(Base(c), rid, TimeSpan.FromMinutes(15)), contentType = media.ContentType,
        durationSeconds = media.DurationSeconds, fileSizeBytes = (long)media.Bytes.Length, hasTranscription = r.HasTranscript
    });
}));

// Answers with a redirect to a short-lived signed link, as the client expects.
app.MapGet("/api/v1/voice/callhistory/{callId:guid}/recording", (HttpContext c, Guid callId) => WithExt(c, ext =>
{
    var r = CallOf(ext, callId);
    return r?.RecordingId is { } rid ? Results.Redirect(signer.Url(Base(c), rid, TimeSpan.FromMinutes(15))) : NotFound("This call has no recording.");
}));

app.MapGet("/media/{id:guid}", (HttpContext c, Guid id) =>
{
    if (!long.TryParse(c.Request.Query["exp"], out var exp) || !signer.Verify(id, exp, c.Request.Query["sig"])) return Results.Json(new { error = "link_expired_or_invalid" }, statusCode: 403);
    lock (store.Gate)
    {
        return store.MediaFiles.TryGetValue(id, out var m) ? Results.Bytes(m.Bytes, m.ContentType, enableRangeProcessing: true) : NotFound("No such media.");
    }
});

// ----------------------------------------------------------------------
// Contacts, directories and shared address books
// ----------------------------------------------------------------------

List<object> ContactsFor(Extension ext, string? query)
{
    var contacts = store.Extensions.Where(e => e.PhoneSystemId == ext.PhoneSystemId)
        .Select(e => (Id: e.Id, Name: e.Name, Number: e.Number, Email: e.Email, Type: "Extension", Reference: e.Number))
        .Concat(store.Directories.Where(d => d.PhoneSystemId == ext.PhoneSystemId && d.Type == "Internal")
            .SelectMany(d => d.Contacts.Select(sc => (Id: sc.Id, Name: sc.Name, Number: sc.Number, Email: sc.Email, Type: "Contact", Reference: d.Name))));
    if (query != null)
    {
        var digits = PortalStore.Digits(query);
        contacts = contacts.Where(x => x.Name.Contains(query, StringComparison.OrdinalIgnoreCase)
            || (x.Email?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false)
            || (digits.Length > 0 && PortalStore.Digits(x.Number).Contains(digits)));
    }
    return contacts.OrderBy(x => x.Name).Select(x => (object)new
    {
        id = x.Id, displayName = x.Name, number = x.Number, email = x.Email, type = x.Type, reference = x.Reference, phoneSystemId = ext.PhoneSystemId
    }).ToList();
}

app.MapGet("/api/v1/contacts", (HttpContext c) => WithExt(c, ext =>
{
    var list = ContactsFor(ext, null);
    return Results.Ok(new { contacts = list, totalCount = list.Count });
}));

// A blank search matches nothing.
app.MapGet("/api/v1/contacts/search", (HttpContext c) => WithExt(c, ext =>
{
    var q = c.Request.Query["q"].ToString().Trim();
    var list = q.Length == 0 ? new List<object>() : ContactsFor(ext, q);
    return Results.Ok(new { contacts = list, totalCount = list.Count });
}));

app.MapGet("/api/directories", (HttpContext c) => WithExt(c, ext =>
{
    var ps = store.PhoneSystemOf(ext);
    return Results.Ok(new
    {
        directories = store.Directories.Where(d => d.PhoneSystemId == ps.Id).Select(d => new
        {
            directoryId = d.Id, directoryName = d.Name, directoryType = d.Type, phoneSystemId = ps.Id, phoneSystemName = ps.Name,
            extensionId = ext.Id, extensionNumber = ext.Number, extensionName = ext.Name
        })
    });
}));

object EntryDto(StaticContact sc) => new { id = sc.Id, extensionId = (Guid?)null, entryType = "StaticContact", name = sc.Name, number = sc.Number, email = sc.Email, updatedAt = sc.UpdatedAt };

AddressBook? DirectoryFor(Extension ext, Guid id) => store.Directories.FirstOrDefault(d => d.Id == id && d.PhoneSystemId == ext.PhoneSystemId);

app.MapGet("/api/directories/{directoryId:guid}/entries", (HttpContext c, Guid directoryId) => WithExt(c, ext =>
{
    var dir = DirectoryFor(ext, directoryId);
    if (dir is null) return NotFound("No such directory for this extension.");
    var q = c.Request.Query;
    var sortBy = q["sortBy"].ToString() is { Length: > 0 } sb ? sb.ToLowerInvariant() : "name";
    var sortOrder = q["sortOrder"].ToString() is { Length: > 0 } so ? so.ToLowerInvariant() : "asc";
    var page = int.TryParse(q["page"], out var p) ? p : 1;
    var pageSize = int.TryParse(q["pageSize"], out var size) ? size : 50;
    if (sortBy is not ("name" or "number")) return Invalid("sortBy", "Sort by 'name' or 'number'.");
    if (sortOrder is not ("asc" or "desc")) return Invalid("sortOrder", "Sort order is 'asc' or 'desc'.");
    if (page < 1) return Invalid("page", "Page must be 1 or more.");
    if (pageSize < 1 || pageSize > 100) return Invalid("pageSize", "Page size must be between 1 and 100.");

    var rows = dir.Type == "Internal"
        ? dir.Contacts.Select(sc => (Name: sc.Name, Number: sc.Number, Dto: EntryDto(sc)))
        : store.Extensions.Where(e => e.PhoneSystemId == dir.PhoneSystemId).Select(e => (Name: e.Name, Number: e.Number,
            Dto: (object)new { id = (Guid?)null, extensionId = (Guid?)e.Id, entryType = "Extension", name = e.Name, number = e.Number, email = e.Email, updatedAt = (DateTime?)null }));
    var search = q["search"].ToString().Trim();
    if (search.Length > 0)
    {
        rows = rows.Where(r => r.Name.Contains(search, StringComparison.OrdinalIgnoreCase) || r.Number.Contains(search));
    }
    var sorted = (sortBy == "number" ? rows.OrderBy(r => r.Number) : rows.OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase)).ToList();
    if (sortOrder == "desc") sorted.Reverse();
    var ps = store.PhoneSystemOf(ext);
    return Results.Ok(new
    {
        directoryId = dir.Id, directoryName = dir.Name, directoryType = dir.Type, phoneSystemId = ps.Id, phoneSystemName = ps.Name,
        entries = sorted.Skip((page - 1) * pageSize).Take(pageSize).Select(r => r.Dto),
        pagination = Pagination(page, pageSize, sorted.Count)
    });
}));

IResult? CheckContact(JsonObject body)
{
    if (string.IsNullOrWhiteSpace(Str(body, "name"))) return Invalid("name", "A name is required.");
    var number = Str(body, "number");
    if (string.IsNullOrWhiteSpace(number) || PortalStore.Digits(number).Length < 3) return Invalid("number", "A phone number of at least 3 digits is required.");
    return null;
}

app.MapPost("/api/directories/{directoryId:guid}/contacts", async (HttpContext c, Guid directoryId) =>
{
    var body = await Body(c);
    return WithExt(c, ext =>
    {
        var dir = DirectoryFor(ext, directoryId);
        if (dir is null || dir.Type != "Internal") return NotFound("No such address book for this extension.");
        if (CheckContact(body) is { } bad) return bad;
        var now = DateTime.UtcNow;
        var sc = new StaticContact { Id = Guid.NewGuid(), Name = Str(body, "name")!.Trim(), Number = Str(body, "number")!.Trim(), Email = Str(body, "email"), CreatedAt = now, UpdatedAt = now };
        dir.Contacts.Add(sc);
        return Results.Json(EntryDto(sc), statusCode: 201);
    });
});

app.MapPut("/api/directories/{directoryId:guid}/contacts/{contactId:guid}", async (HttpContext c, Guid directoryId, Guid contactId) =>
{
    var body = await Body(c);
    return WithExt(c, ext =>
    {
        var sc = DirectoryFor(ext, directoryId)?.Contacts.FirstOrDefault(x => x.Id == contactId);
        if (sc is null) return NotFound("No such contact.");
        if (CheckContact(body) is { } bad) return bad;
        sc.Name = Str(body, "name")!.Trim();
        sc.Number = Str(body, "number")!.Trim();
        if (Has(body, "email")) sc.Email = Str(body, "email");
        sc.UpdatedAt = DateTime.UtcNow;
        return Results.Ok(EntryDto(sc));
    });
});

app.MapDelete("/api/directories/{directoryId:guid}/contacts/{contactId:guid}", (HttpContext c, Guid directoryId, Guid contactId) => WithExt(c, ext =>
{
    var dir = DirectoryFor(ext, directoryId);
    return dir != null && dir.Contacts.RemoveAll(x => x.Id == contactId) > 0 ? Results.NoContent() : NotFound("No such contact.");
}));

// ----------------------------------------------------------------------
// Voicemail: boxes, items, read state, delete, audio, users, settings and greeting
// ----------------------------------------------------------------------

app.MapGet("/api/v1/voice/voicemail/boxes", (HttpContext c) => WithExt(c, ext => Results.Ok(BoxesFor(ext).Select(b =>
{
    var items = store.VoicemailItems.Where(i => i.BoxId == b.Id).ToList();
    var owner = store.ExtensionById(b.ExtensionId)!;
    return new
    {
        voicemailId = b.Id, id = b.Id, name = b.Name, extensionId = owner.Id, extensionNumber = owner.Number,
        totalCount = items.Count, unreadCount = items.Count(i => !i.IsRead), isOwner = owner.Id == ext.Id
    };
}))));

app.MapGet("/api/v1/voice/voicemail/boxes/{boxId:guid}/items", (HttpContext c, Guid boxId) => WithExt(c, ext =>
{
    if (BoxesFor(ext).All(b => b.Id != boxId)) return NotFound("No such voicemail box.");
    var pageSize = int.TryParse(c.Request.Query["pageSize"], out var s) ? s : 50;
    var page = int.TryParse(c.Request.Query["page"], out var p) ? p : 1;
    if (pageSize < 1 || pageSize > 200) return Invalid("pageSize", "Page size must be between 1 and 200.");
    if (page < 1) return Invalid("page", "Page must be 1 or more.");
    var items = store.VoicemailItems.Where(i => i.BoxId == boxId).OrderByDescending(i => i.RecordedAt).ToList();
    return Results.Ok(new
    {
        items = items.Skip((page - 1) * pageSize).Take(pageSize).Select(i => VoicemailDto(c, i)),
        totalCount = items.Count, unreadCount = items.Count(i => !i.IsRead), page, pageSize
    });
}));

app.MapGet("/api/v1/voice/voicemail/items/{itemId:guid}", (HttpContext c, Guid itemId) => WithExt(c, ext =>
    ItemFor(ext, itemId) is { } item ? Results.Ok(VoicemailDto(c, item)) : NotFound("No such voicemail.")));

app.MapPost("/api/v1/voice/voicemail/items/{itemId:guid}/mark-listened", (HttpContext c, Guid itemId) => WithExt(c, ext =>
{
    if (ItemFor(ext, itemId) is not { } item) return NotFound("No such voicemail.");
    item.IsRead = true;
    item.ListenedAt ??= DateTime.UtcNow;
    return Results.NoContent();
}));

app.MapPost("/api/v1/voice/voicemail/items/{itemId:guid}/mark-unread", (HttpContext c, Guid itemId) => WithExt(c, ext =>
{
    if (ItemFor(ext, itemId) is not { } item) return NotFound("No such voicemail.");
    item.IsRead = false;
    item.ListenedAt = null;
    return Results.NoContent();
}));

app.MapDelete("/api/v1/voice/voicemail/items/{itemId:guid}", (HttpContext c, Guid itemId) => WithExt(c, ext =>
{
    if (ItemFor(ext, itemId) is not { } item) return NotFound("No such voicemail.");
    store.VoicemailItems.Remove(item);
    store.MediaFiles.Remove(item.AudioId);
    return Results.NoContent();
}));

// Needs the bearer token: the voicemail audio is not a signed link.
app.MapGet("/api/v1/voice/voicemail/items/{itemId:guid}/audio", (HttpContext c, Guid itemId) => WithExt(c, ext =>
{
    if (ItemFor(ext, itemId) is not { } item) return NotFound("No such voicemail.");
    var media = store.MediaFiles[item.AudioId];
    return Results.Bytes(media.Bytes, media.ContentType, $"voicemail-{item.Id:N}.wav", enableRangeProcessing: true);
}));

app.MapGet("/api/v1/voice/voicemail/boxes/{boxId:guid}/users", (HttpContext c, Guid boxId) => WithExt(c, ext =>
{
    var box = BoxesFor(ext).FirstOrDefault(b => b.Id == boxId);
    if (box is null) return NotFound("No such voicemail box.");
    return Results.Ok(box.Users.Select(a =>
    {
        var u = store.Users.First(x => x.Id == a.UserId);
        return new { userId = u.Id, email = u.Email, displayName = u.Name, accessLevel = a.AccessLevel, grantedAt = a.GrantedAt };
    }));
}));

app.MapPost("/api/v1/voice/voicemail/boxes/{boxId:guid}/users", async (HttpContext c, Guid boxId) =>
{
    var body = await Body(c);
    return WithExt(c, ext =>
    {
        var box = store.VoicemailBoxes.FirstOrDefault(b => b.Id == boxId && b.ExtensionId == ext.Id);
        if (box is null) return NotFound("Only the box's own extension can share it.");
        var key = Str(body, "userId") ?? Str(body, "targetUserId") ?? Str(body, "email");
        var user = store.Users.FirstOrDefault(u => u.Id.ToString() == key || string.Equals(u.Email, key, StringComparison.OrdinalIgnoreCase));
        if (user is null) return Invalid("userId", "No such portal user.");
        box.Users.RemoveAll(a => a.UserId == user.Id);
        box.Users.Add((user.Id, Str(body, "accessLevel") ?? "Read", DateTime.UtcNow));
        return Results.NoContent();
    });
});

app.MapDelete("/api/v1/voice/voicemail/boxes/{boxId:guid}/users/{targetUserId}", (HttpContext c, Guid boxId, string targetUserId) => WithExt(c, ext =>
{
    var box = store.VoicemailBoxes.FirstOrDefault(b => b.Id == boxId && b.ExtensionId == ext.Id);
    if (box is null) return NotFound("Only the box's own extension can change its sharing.");
    return box.Users.RemoveAll(a => a.UserId.ToString() == targetUserId) > 0 ? Results.NoContent() : NotFound("That user has no access.");
}));

app.MapGet("/api/v1/voice/extensions/voicemail", (HttpContext c) => WithExt(c, ext =>
    store.VoicemailBoxes.FirstOrDefault(b => b.ExtensionId == ext.Id) is { } box ? Results.Ok(SettingsDto(c, box)) : NotFound("Voicemail is not enabled for this extension.")));

// PATCH: only the fields sent are changed; "greetingAudioId": null goes back to the built-in greeting.
app.MapPatch("/api/v1/voice/extensions/voicemail", async (HttpContext c) =>
{
    var body = await Body(c);
    return WithExt(c, ext =>
    {
        var box = store.VoicemailBoxes.FirstOrDefault(b => b.ExtensionId == ext.Id);
        if (box is null) return NotFound("Voicemail is not enabled for this extension.");
        var timeout = IntOf(body, "answerTimeoutSeconds");
        if (Has(body, "answerTimeoutSeconds") && (timeout is null || timeout < 5 || timeout > 300)) return Invalid("answerTimeoutSeconds", "The answer timeout must be between 5 and 300 seconds.");
        var email = Str(body, "notificationEmail")?.Trim();
        if (!string.IsNullOrEmpty(email) && !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Invalid("notificationEmail", "The notification email is not a valid address.");
        var greeting = GuidOf(body, "greetingAudioId");
        if (greeting is { } g && g != Guid.Empty && store.AudioLibrary.All(a => a.Id != g || a.PhoneSystemId != ext.PhoneSystemId)) return Invalid("greetingAudioId", "No such audio in the library.");

        if (timeout is { } t) box.AnswerTimeoutSeconds = t;
        if (Has(body, "notificationEmail")) box.NotificationEmail = email ?? "";
        if (BoolOf(body, "transcribeVoicemails") is { } transcribe) box.TranscribeVoicemails = transcribe;
        if (Has(body, "greetingAudioId")) box.GreetingAudioId = greeting == Guid.Empty ? null : greeting;
        return Results.Ok(SettingsDto(c, box));
    });
});

// ----------------------------------------------------------------------
// Audio library and the text-to-speech stand-in
// ----------------------------------------------------------------------

app.MapGet("/api/v1/voice/audio/library", (HttpContext c) => WithExt(c, ext =>
{
    var items = store.AudioLibrary.Where(a => a.PhoneSystemId == ext.PhoneSystemId).OrderByDescending(a => a.CreatedAt).Select(a => AudioDto(c, a)).ToList();
    return Results.Ok(new { totalCount = items.Count, items });
}));

app.MapGet("/api/v1/voice/audio/artists", (HttpContext c) => WithExt(c, _ => Results.Ok(new
{
    totalCount = store.Artists.Count,
    artists = store.Artists.Select(a => new { id = a.Id, name = a.Name, displayName = a.DisplayName, language = a.Language, gender = a.Gender })
})));

IResult? CheckScript(JsonObject body, out VoiceArtist? artist)
{
    var id = GuidOf(body, "artistId");
    artist = store.Artists.FirstOrDefault(a => a.Id == id);
    if (string.IsNullOrWhiteSpace(Str(body, "simpleScript"))) return Invalid("simpleScript", "The script is empty.");
    if (Str(body, "simpleScript")!.Length > 2000) return Invalid("simpleScript", "The script is longer than 2000 characters.");
    return artist is null ? Invalid("artistId", "No such voice.") : null;
}

app.MapPost("/api/v1/voice/audio/preview", async (HttpContext c) =>
{
    var body = await Body(c);
    return WithExt(c, _ => CheckScript(body, out var artist) ?? Results.Bytes(Media.Speak(Str(body, "simpleScript")!, artist!.Pitch), "audio/wav"));
});

app.MapPost("/api/v1/voice/audio/save", async (HttpContext c) =>
{
    var body = await Body(c);
    return WithExt(c, ext =>
    {
        if (string.IsNullOrWhiteSpace(Str(body, "name"))) return Invalid("name", "A name is required.");
        if (CheckScript(body, out var artist) is { } bad) return bad;
        var script = Str(body, "simpleScript")!;
        var item = store.AddAudio(ext.PhoneSystemId, Str(body, "name")!.Trim(), "TextToSpeech", script, artist!.Id, null, Media.Speak(script, artist.Pitch), DateTime.UtcNow);
        return Results.Json(AudioDto(c, item), statusCode: 201);
    });
});

app.MapPost("/api/v1/voice/audio/upload", async (HttpContext c) =>
{
    if (!c.Request.HasFormContentType) return Invalid("file", "Send the audio as multipart/form-data.");
    var form = await c.Request.ReadFormAsync();
    var file = form.Files["file"];
    var name = form["name"].ToString().Trim();
    byte[] bytes = Array.Empty<byte>();
    if (file != null)
    {
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        bytes = ms.ToArray();
    }
    return WithExt(c, ext =>
    {
        if (name.Length == 0) return Invalid("name", "A name is required.");
        if (file is null || bytes.Length == 0) return Invalid("file", "The audio file is empty.");
        var contentType = string.IsNullOrEmpty(file.ContentType) || file.ContentType == "application/octet-stream"
            ? (file.FileName.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) ? "audio/mpeg" : file.FileName.EndsWith(".m4a", StringComparison.OrdinalIgnoreCase) ? "audio/mp4" : "audio/wav")
            : file.ContentType;
        var item = store.AddAudio(ext.PhoneSystemId, name, "Upload", null, null, file.FileName, bytes, DateTime.UtcNow, contentType);
        return Results.Json(AudioDto(c, item), statusCode: 201);
    });
});

app.MapDelete("/api/v1/voice/audio/{audioId:guid}", (HttpContext c, Guid audioId) => WithExt(c, ext =>
{
    var item = store.AudioLibrary.FirstOrDefault(a => a.Id == audioId && a.PhoneSystemId == ext.PhoneSystemId);
    if (item is null) return NotFound("No such audio.");
    store.AudioLibrary.Remove(item);
    store.MediaFiles.Remove(item.MediaId);
    // A box greeting that used this audio falls back to the built-in greeting.
    foreach (var box in store.VoicemailBoxes.Where(b => b.GreetingAudioId == audioId)) box.GreetingAudioId = null;
    return Results.NoContent();
}));

// ----------------------------------------------------------------------
// Devices (push registration)
// ----------------------------------------------------------------------

app.MapPost("/api/v1/devices/register", async (HttpContext c) =>
{
    var body = await Body(c);
    return WithExt(c, ext =>
    {
        var id = Guid.NewGuid();
        body["deviceId"] = id.ToString();
        body["extensionId"] = ext.Id.ToString();
        body["registeredAt"] = DateTime.UtcNow;
        store.Devices[id] = body;
        return Results.Ok(new { success = true, deviceId = id, message = "Device registered." });
    });
});

app.MapPut("/api/v1/devices/{deviceId:guid}/token", async (HttpContext c, Guid deviceId) =>
{
    var body = await Body(c);
    return WithExt(c, ext =>
    {
        if (!store.Devices.TryGetValue(deviceId, out var device) || Str(device, "extensionId") != ext.Id.ToString()) return NotFound("No such device.");
        foreach (var (key, value) in body) device[key] = value?.DeepClone();
        device["updatedAt"] = DateTime.UtcNow;
        return Results.Ok(new { success = true, deviceId, message = "Token updated." });
    });
});

app.MapDelete("/api/v1/devices/{deviceId:guid}", (HttpContext c, Guid deviceId) => WithExt(c, ext =>
    store.Devices.TryGetValue(deviceId, out var d) && Str(d, "extensionId") == ext.Id.ToString() && store.Devices.Remove(deviceId)
        ? Results.NoContent() : NotFound("No such device.")));

app.MapGet("/api/v1/devices", (HttpContext c) => WithExt(c, ext =>
{
    var devices = store.Devices.Values.Where(d => Str(d, "extensionId") == ext.Id.ToString()).Select(d => d.DeepClone()).ToList();
    return Results.Ok(new { devices, totalCount = devices.Count });
}));

app.MapGet("/api/v1/devices/{deviceId:guid}", (HttpContext c, Guid deviceId) => WithExt(c, ext =>
    store.Devices.TryGetValue(deviceId, out var d) && Str(d, "extensionId") == ext.Id.ToString() ? Results.Ok(d.DeepClone()) : NotFound("No such device.")));

// ----------------------------------------------------------------------
// CRM: status, connect (authorize URL + CRM sign-in stand-in), test, disconnect, contacts, activities
// ----------------------------------------------------------------------

string[] crmProviders = { "hubspot", "zoho" };

object CrmContactDto(HttpContext c, string provider, CrmRecord r) => new
{
    id = r.Id, provider, firstName = r.FirstName, lastName = r.LastName, displayName = $"{r.FirstName} {r.LastName}",
    email = r.Email, phone = r.Phone, company = r.Company, crmUrl = $"{Base(c)}/crm-provider/{provider}/contacts/{r.Id}"
};

app.MapGet("/api/crm/config", (HttpContext c) => WithExt(c, ext =>
    store.CrmConnections.TryGetValue(ext.Id, out var conn)
        ? Results.Ok(new { isConnected = true, provider = conn.Provider, crmUserEmail = conn.CrmUserEmail, connectedAt = (DateTime?)conn.ConnectedAt })
        : Results.Ok(new { isConnected = false, provider = (string?)null, crmUserEmail = (string?)null, connectedAt = (DateTime?)null })));

app.MapGet("/api/crm/oauth/authorize-url", (HttpContext c) => WithExt(c, ext =>
{
    var provider = c.Request.Query["provider"].ToString().ToLowerInvariant();
    if (!crmProviders.Contains(provider)) return Invalid("provider", "The CRM provider must be 'hubspot' or 'zoho'.");
    var state = Media.NewSecret(16);
    store.CrmPendingStates[state] = (ext.Id, provider);
    var redirect = Uri.EscapeDataString($"{Base(c)}/api/crm/oauth/callback");
    return Results.Ok(new { authUrl = $"{Base(c)}/crm-provider/{provider}/oauth/authorize?client_id=portal&response_type=code&state={state}&redirect_uri={redirect}", state, provider });
}));

// The CRM's own sign-in page, stood in for: it consents at once and sends the browser back with a code.
app.MapGet("/crm-provider/{provider}/oauth/authorize", (HttpContext c, string provider) =>
{
    var redirect = c.Request.Query["redirect_uri"].ToString();
    if (!crmProviders.Contains(provider) || !redirect.StartsWith(Base(c) + "/api/crm/oauth/callback")) return Results.BadRequest("Unknown provider or redirect.");
    return Results.Redirect($"{redirect}?code=crm_{Media.NewSecret(12)}&state={Uri.EscapeDataString(c.Request.Query["state"].ToString())}");
});

app.MapGet("/api/crm/oauth/callback", (HttpContext c) =>
{
    var state = c.Request.Query["state"].ToString();
    lock (store.Gate)
    {
        if (string.IsNullOrEmpty(c.Request.Query["code"]) || !store.CrmPendingStates.Remove(state, out var pending))
        {
            return Results.Content("<html><body>CRM sign-in failed: the link is invalid or was already used.</body></html>", "text/html", statusCode: 400);
        }
        var ext = store.ExtensionById(pending.ExtensionId)!;
        store.CrmConnections[ext.Id] = new CrmConnection
        {
            Provider = pending.Provider, CrmUserEmail = ext.Email ?? $"{ext.Number}@{pending.Provider}.example.test",
            ConnectedAt = DateTime.UtcNow, AccessToken = Media.NewSecret()
        };
        return Results.Content($"<html><body>Connected to {pending.Provider}. You can close this window.</body></html>", "text/html");
    }
});

// The CRM's record page that "Open in CRM" leads to.
app.MapGet("/crm-provider/{provider}/contacts/{id}", (string provider, string id) =>
{
    CrmRecord? r;
    lock (store.Gate) r = store.CrmRecords.FirstOrDefault(x => x.Id == id);
    return r is null || !crmProviders.Contains(provider)
        ? Results.Content("<html><body>Record not found.</body></html>", "text/html", statusCode: 404)
        : Results.Content($"<html><head><title>{r.FirstName} {r.LastName}</title></head><body><h1>{r.FirstName} {r.LastName}</h1><p>{r.Company}</p><p>{r.Phone}</p><p>{r.Email}</p></body></html>", "text/html");
});

IResult WithCrm(HttpContext c, Func<Extension, CrmConnection, IResult> f) => WithExt(c, ext =>
    store.CrmConnections.TryGetValue(ext.Id, out var conn)
        ? f(ext, conn)
        : Results.Json(new { success = false, error = "crm_not_connected", message = "No CRM is connected for this extension." }, statusCode: 400));

app.MapDelete("/api/crm/disconnect", (HttpContext c) => WithExt(c, ext =>
{
    store.CrmConnections.Remove(ext.Id);
    return Results.NoContent();
}));

app.MapPost("/api/crm/test-connection", (HttpContext c) => WithCrm(c, (ext, conn) =>
    Results.Ok(new { success = true, provider = conn.Provider, crmUserEmail = conn.CrmUserEmail, message = $"Connected to {conn.Provider}." })));

// phone= matches on the number (national and international forms alike); query= on name, email or company.
app.MapGet("/api/crm/contacts/search", (HttpContext c) => WithCrm(c, (ext, conn) =>
{
    var phone = c.Request.Query["phone"].ToString();
    var query = c.Request.Query["query"].ToString().Trim();
    IEnumerable<CrmRecord> found = Array.Empty<CrmRecord>();
    if (!string.IsNullOrWhiteSpace(phone))
    {
        found = store.CrmRecords.Where(r => PortalStore.SameNumber(r.Phone, phone));
    }
    else if (query.Length > 0)
    {
        found = store.CrmRecords.Where(r => $"{r.FirstName} {r.LastName}".Contains(query, StringComparison.OrdinalIgnoreCase)
            || (r.Email?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false) || (r.Company?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false));
    }
    return Results.Ok(found.Select(r => CrmContactDto(c, conn.Provider, r)).ToList());
}));

app.MapPost("/api/crm/activities", async (HttpContext c) =>
{
    var body = await Body(c);
    return WithCrm(c, (ext, conn) =>
    {
        var activityId = $"act-{store.CrmActivities.Count + 1:D5}";
        body["activityId"] = activityId;
        body["extensionId"] = ext.Id.ToString();
        body["provider"] = conn.Provider;
        body["loggedAt"] = DateTime.UtcNow;
        store.CrmActivities.Add(body);
        return Results.Json(new { activityId, success = true }, statusCode: 201);
    });
});

// ----------------------------------------------------------------------
// Provisioning tokens (inspect, redeem)
// ----------------------------------------------------------------------

app.MapGet("/api/voice/provisioning/tokens/{token}", (string token) =>
{
    lock (store.Gate)
    {
        var t = store.ProvisioningTokens.FirstOrDefault(x => x.Token == token);
        if (t is null) return NotFound("No such provisioning token.");
        var ext = store.ExtensionById(t.ExtensionId)!;
        var ps = store.PhoneSystemOf(ext);
        var expired = t.ExpiresAt <= DateTime.UtcNow;
        return Results.Ok(new
        {
            valid = !expired && t.RedeemedAt is null, expired, alreadyRedeemed = t.RedeemedAt.HasValue, expiresAt = t.ExpiresAt,
            metadata = new { accountName = $"{ext.Name} ({ext.Number})", callingPointType = "Extension", server = ps.Domain, organisationName = ps.OrganisationName, phoneSystemName = ps.Name }
        });
    }
});

app.MapPost("/api/voice/provisioning/tokens/{token}/redeem", async (HttpContext c, string token) =>
{
    var body = await Body(c);
    lock (store.Gate)
    {
        var t = store.ProvisioningTokens.FirstOrDefault(x => x.Token == token);
        if (t is null) return NotFound("No such provisioning token.");
        if (t.ExpiresAt <= DateTime.UtcNow) return Results.Json(new { success = false, error = "This provisioning link has expired." }, statusCode: 410);
        if (t.RedeemedAt.HasValue) return Results.Json(new { success = false, error = "This provisioning link has already been used." }, statusCode: 409);
        if (string.IsNullOrWhiteSpace(Str(body, "deviceId"))) return Results.Json(new { success = false, error = "The device id is required." }, statusCode: 400);
        t.RedeemedAt = DateTime.UtcNow;
        t.RedeemedByDevice = Str(body, "deviceId");
        var ext = store.ExtensionById(t.ExtensionId)!;
        var ps = store.PhoneSystemOf(ext);
        return Results.Ok(new
        {
            success = true, error = (string?)null,
            account = new
            {
                accountName = $"{ext.Name} ({ext.Number})", displayName = ext.Name, username = ext.AuthName, password = ext.Password,
                domain = ps.Domain, server = ps.Domain, port = 5060, transport = "wss", extensionNumber = ext.Number, extensionId = ext.Id
            },
            tenant = new { organisationName = ps.OrganisationName, phoneSystemId = ps.Id, phoneSystemName = ps.Name, portalBaseUrl = Base(c) }
        });
    }
});

// ----------------------------------------------------------------------
// SIP domain lookup and TURN credentials
// ----------------------------------------------------------------------

string TurnKey(string domain) => signer.Sign("turn:" + domain.ToLowerInvariant());

app.MapGet("/api/v1/voice/sip-domain-lookup", (HttpContext c) =>
{
    var domain = c.Request.Query["domain"].ToString().Trim();
    if (domain.Length == 0) return Invalid("domain", "A domain is required.");
    PhoneSystem? ps;
    lock (store.Gate) ps = store.PhoneSystems.FirstOrDefault(p => string.Equals(p.Domain, domain, StringComparison.OrdinalIgnoreCase));
    if (ps is null)
    {
        return Results.Ok(new { domain, isOnNet = false, matchedDomainName = (string?)null, endpoints = Array.Empty<object>(), pushGateways = Array.Empty<object>(), mediaServices = (object?)null });
    }
    var stun = (config["Turn:Stun"] ?? "stun:127.0.0.1:3478").Split(',', StringSplitOptions.RemoveEmptyEntries);
    return Results.Ok(new
    {
        domain, isOnNet = true, matchedDomainName = ps.Domain, phoneSystemId = ps.Id, phoneSystemName = ps.Name, portalBaseUrl = Base(c),
        endpoints = new[]
        {
            new { host = config["Sip:WssHost"] ?? "127.0.0.1", port = int.TryParse(config["Sip:WssPort"], out var port) ? port : 8089, path = config["Sip:WssPath"] ?? "/ws", transport = "wss", priority = 1 }
        },
        pushGateways = Array.Empty<object>(),
        mediaServices = new
        {
            stun,
            turnCredentialEndpoint = $"{Base(c)}/api/v1/voice/turn/credentials?domain={Uri.EscapeDataString(ps.Domain)}&key={TurnKey(ps.Domain)}"
        }
    });
});

// Time-limited TURN credentials in the shared-secret form TURN servers check (username
// "expiry:domain", password = base64 HMAC-SHA1 of the username with Turn:Secret).
app.MapGet("/api/v1/voice/turn/credentials", (HttpContext c) =>
{
    var domain = c.Request.Query["domain"].ToString();
    if (domain.Length == 0 || c.Request.Query["key"] != TurnKey(domain)) return Unauthorized(c);
    var ttl = int.TryParse(config["Turn:TtlSeconds"], out var t) ? t : 3600;
    var expires = DateTimeOffset.UtcNow.AddSeconds(ttl);
    var username = $"{expires.ToUnixTimeSeconds()}:{domain}";
    var password = Convert.ToBase64String(System.Security.Cryptography.HMACSHA1.HashData(System.Text.Encoding.UTF8.GetBytes(turnSecret), System.Text.Encoding.UTF8.GetBytes(username)));
    var urls = (config["Turn:Urls"] ?? "turn:127.0.0.1:3478?transport=udp,turn:127.0.0.1:3478?transport=tcp").Split(',', StringSplitOptions.RemoveEmptyEntries);
    return Results.Ok(new { urls, username, password, ttlSeconds = ttl, expiresAt = expires.UtcDateTime });
});

// ----------------------------------------------------------------------
// Remote log intake
// ----------------------------------------------------------------------

app.MapPost("/api/v1/logs/sessions", async (HttpContext c) =>
{
    var body = await Body(c);
    lock (store.Gate)
    {
        string code;
        do code = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(4)); while (store.LogSessions.ContainsKey(code));
        store.LogSessions[code] = new LogSession { ReferenceCode = code, CreatedAt = DateTime.UtcNow, Device = body };
        return Results.Json(new { referenceCode = code }, statusCode: 201);
    }
});

// Takes {"entries":[...]} or a bare array; each entry is kept as sent with a receivedAt stamp.
app.MapPost("/api/v1/logs/{referenceCode}", async (HttpContext c, string referenceCode) =>
{
    JsonNode? node;
    try
    {
        node = await JsonNode.ParseAsync(c.Request.Body);
    }
    catch (JsonException)
    {
        return Invalid("entries", "The body is not JSON.");
    }
    var entries = node is JsonArray a ? a : node is JsonObject o && Field(o, "entries") is JsonArray e ? e : null;
    if (entries is null) return Invalid("entries", "Send an array of log entries.");
    lock (store.Gate)
    {
        if (!store.LogSessions.TryGetValue(referenceCode, out var session)) return NotFound("No such log session.");
        var accepted = 0;
        foreach (var entry in entries.OfType<JsonObject>())
        {
            if (string.IsNullOrEmpty(Str(entry, "message"))) continue;
            var copy = (JsonObject)entry.DeepClone();
            copy["receivedAt"] = DateTime.UtcNow;
            session.Entries.Add(copy);
            accepted++;
        }
        return Results.Json(new { accepted }, statusCode: 202);
    }
});

app.MapGet("/api/v1/logs/{referenceCode}", (string referenceCode) =>
{
    lock (store.Gate)
    {
        return store.LogSessions.TryGetValue(referenceCode, out var s)
            ? Results.Ok(new { referenceCode, createdAt = s.CreatedAt, device = s.Device?.DeepClone(), entries = s.Entries.Select(x => x.DeepClone()).ToList() })
            : NotFound("No such log session.");
    }
});

ConsoleRoutes.Map(app, store, Caller, WithUser, agentKey);

app.Run();
