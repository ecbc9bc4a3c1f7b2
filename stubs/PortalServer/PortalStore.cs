// Stands in for the portal back end (the product's own server, not in this repository):
// the in-memory data it keeps, the seed it starts with, and the rules that change it.
using System.Text.Json.Nodes;

namespace PortalServer;

public sealed class PhoneSystem
{
    public Guid Id { get; init; }
    public string Name { get; init; } = "";
    public string Domain { get; init; } = "";
    public string OrganisationName { get; init; } = "";
}

public sealed class Extension
{
    public Guid Id { get; init; }
    public Guid PhoneSystemId { get; init; }
    public string Number { get; init; } = "";
    public string Name { get; set; } = "";
    public string AuthName { get; init; } = "";
    public string Password { get; set; } = "";
    public string? Email { get; set; }
    public string RegistrationStatus { get; set; } = "Registered";
    public string PresenceStatus { get; set; } = "Available";
}

public sealed class PortalUser
{
    public Guid Id { get; init; }
    public string Email { get; init; } = "";
    public string Name { get; init; } = "";
    public string Password { get; init; } = "";
    public Guid? ExtensionId { get; init; }
    public List<string> Roles { get; init; } = new();
}

public sealed class Queue
{
    public Guid Id { get; init; }
    public Guid PhoneSystemId { get; init; }
    public string Name { get; init; } = "";
}

public sealed class Utterance
{
    public string Speaker { get; init; } = "";
    public string Text { get; init; } = "";
    public double StartSeconds { get; init; }
    public double EndSeconds { get; init; }
}

public sealed class CallRecord
{
    public Guid CallId { get; init; }
    public Guid ExtensionId { get; init; }
    public string Direction { get; init; } = "Inbound";
    public string FromNumber { get; init; } = "";
    public string? FromName { get; init; }
    public string ToNumber { get; init; } = "";
    public string? ToName { get; init; }
    public DateTime StartTime { get; init; }
    public DateTime? AnsweredTime { get; init; }
    public DateTime EndTime { get; init; }
    public string Disposition { get; init; } = "Answered";
    public string? Notes { get; init; }
    public Guid? RecordingId { get; set; }
    public string? TranscriptSummary { get; set; }
    public string? Sentiment { get; set; }
    public List<Utterance> Utterances { get; set; } = new();
    public int DurationSeconds => AnsweredTime is { } a ? (int)Math.Max(0, (EndTime - a).TotalSeconds) : 0;
    public bool HasTranscript => Utterances.Count > 0 || TranscriptSummary != null;
}

public sealed class MediaFile
{
    public Guid Id { get; init; }
    public string ContentType { get; init; } = "audio/wav";
    public byte[] Bytes { get; init; } = Array.Empty<byte>();
    public int DurationSeconds => Media.DurationSeconds(Bytes);
}

public sealed class VoicemailBox
{
    public Guid Id { get; init; }
    public Guid ExtensionId { get; init; }
    public string Name { get; init; } = "";
    public bool TranscribeVoicemails { get; set; } = true;
    public string NotificationEmail { get; set; } = "";
    public int AnswerTimeoutSeconds { get; set; } = 30;
    public Guid? GreetingAudioId { get; set; }
    public List<(Guid UserId, string AccessLevel, DateTime GrantedAt)> Users { get; } = new();
}

public sealed class VoicemailItem
{
    public Guid Id { get; init; }
    public Guid BoxId { get; init; }
    public string CallerId { get; init; } = "";
    public string? CallerName { get; init; }
    public DateTime RecordedAt { get; init; }
    public bool IsRead { get; set; }
    public DateTime? ListenedAt { get; set; }
    public string? Transcription { get; init; }
    public Guid AudioId { get; init; }
}

public sealed class AudioItem
{
    public Guid Id { get; init; }
    public Guid PhoneSystemId { get; init; }
    public string Name { get; init; } = "";
    public string Source { get; init; } = "Upload";
    public string? Script { get; init; }
    public Guid? ArtistId { get; init; }
    public string? FileName { get; init; }
    public DateTime CreatedAt { get; init; }
    public Guid MediaId { get; init; }
}

public sealed record VoiceArtist(Guid Id, string Name, string DisplayName, string Language, string Gender, double Pitch);

public sealed class AddressBook
{
    public Guid Id { get; init; }
    public Guid PhoneSystemId { get; init; }
    public string Name { get; init; } = "";
    public string Type { get; init; } = "Internal";
    public List<StaticContact> Contacts { get; } = new();
}

public sealed class StaticContact
{
    public Guid Id { get; init; }
    public string Name { get; set; } = "";
    public string Number { get; set; } = "";
    public string? Email { get; set; }
    public DateTime CreatedAt { get; init; }
    public DateTime UpdatedAt { get; set; }
}

public sealed class CrmConnection
{
    public string Provider { get; init; } = "";
    public string CrmUserEmail { get; init; } = "";
    public DateTime ConnectedAt { get; init; }
    public string AccessToken { get; init; } = "";
}

public sealed record CrmRecord(string Id, string FirstName, string LastName, string? Email, string Phone, string? Company);

public sealed class ProvisioningToken
{
    public string Token { get; init; } = "";
    public Guid ExtensionId { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime ExpiresAt { get; init; }
    public DateTime? RedeemedAt { get; set; }
    public string? RedeemedByDevice { get; set; }
}

public sealed class LiveCall
{
    public Guid SystemCallId { get; init; }
    public Guid PhoneSystemId { get; init; }
    public string Direction { get; set; } = "Inbound";
    public string CallerNumber { get; set; } = "";
    public string? CallerName { get; set; }
    public string CalledNumber { get; set; } = "";
    public string? CalledName { get; set; }
    public Guid? CallerExtensionId { get; set; }
    public Guid? CalleeExtensionId { get; set; }
    public Guid? QueueId { get; set; }
    public int? QueuePosition { get; set; }
    public string State { get; set; } = "Ringing";
    public DateTime StartedAt { get; init; }
    public DateTime? AnsweredAt { get; set; }
}

public sealed class LogSession
{
    public string ReferenceCode { get; init; } = "";
    public DateTime CreatedAt { get; init; }
    public JsonObject? Device { get; init; }
    public List<JsonObject> Entries { get; } = new();
}

public sealed class PortalStore
{
    public readonly object Gate = new();

    public List<PhoneSystem> PhoneSystems { get; } = new();
    public List<Extension> Extensions { get; } = new();
    public List<PortalUser> Users { get; } = new();
    public List<Queue> Queues { get; } = new();
    public List<CallRecord> Calls { get; } = new();
    public Dictionary<Guid, MediaFile> MediaFiles { get; } = new();
    public List<VoicemailBox> VoicemailBoxes { get; } = new();
    public List<VoicemailItem> VoicemailItems { get; } = new();
    public List<AudioItem> AudioLibrary { get; } = new();
    public List<VoiceArtist> Artists { get; } = new();
    public List<AddressBook> Directories { get; } = new();
    public Dictionary<Guid, CrmConnection> CrmConnections { get; } = new();
    public List<CrmRecord> CrmRecords { get; } = new();
    public List<JsonObject> CrmActivities { get; } = new();
    public Dictionary<string, (Guid ExtensionId, string Provider)> CrmPendingStates { get; } = new();
    public Dictionary<Guid, JsonObject> Devices { get; } = new();
    public List<ProvisioningToken> ProvisioningTokens { get; } = new();
    public List<LiveCall> LiveCalls { get; } = new();
    public Dictionary<string, (int Status, object Body)> ActionReplays { get; } = new();
    public Dictionary<string, LogSession> LogSessions { get; } = new();
    public Dictionary<Guid, long> StateVersions { get; } = new();

    /// <summary>Raised after a phone system's live state changed (feeds the console event stream).</summary>
    public event Action<Guid, long>? StateChanged;

    public PortalStore(IConfiguration config) => Seed(config);

    // ------------------------------------------------------------------
    // Seed: a few accounts and records so a fresh start has something to show.
    // ------------------------------------------------------------------

    public static readonly Guid SeedPhoneSystemId = Guid.Parse("11111111-1111-1111-1111-111111111111");

    private static Guid ExtId(string number) => Guid.Parse($"22222222-0000-0000-0000-000000000{number}");

    private void Seed(IConfiguration config)
    {
        var now = DateTime.UtcNow;
        var domain = config["Seed:SipDomain"] ?? "pbx.example.test";
        PhoneSystems.Add(new PhoneSystem { Id = SeedPhoneSystemId, Name = "Head Office", Domain = domain, OrganisationName = "Example Organisation" });

        void AddExt(string number, string name, string? email, string registration = "Registered") => Extensions.Add(new Extension
        {
            Id = ExtId(number), PhoneSystemId = SeedPhoneSystemId, Number = number, Name = name,
            AuthName = number, Password = "secret" + number, Email = email, RegistrationStatus = registration
        });
        AddExt("100", "Reception", "reception@example.test");
        AddExt("101", "Alice Smith", "alice@example.test");
        AddExt("102", "Bob Jones", "bob@example.test");
        AddExt("103", "Carol White", null, "Unregistered");

        Users.Add(new PortalUser { Id = Guid.Parse("33333333-0000-0000-0000-000000000001"), Email = "operator@example.test", Name = "Olivia Operator", Password = "operator-pass", ExtensionId = ExtId("100"), Roles = { "operator", "supervisor", "admin" } });
        Users.Add(new PortalUser { Id = Guid.Parse("33333333-0000-0000-0000-000000000002"), Email = "alice@example.test", Name = "Alice Smith", Password = "alice-pass", ExtensionId = ExtId("101") });

        Queues.Add(new Queue { Id = Guid.Parse("44444444-0000-0000-0000-000000000001"), PhoneSystemId = SeedPhoneSystemId, Name = "Sales" });

        var book = new AddressBook { Id = Guid.Parse("55555555-0000-0000-0000-000000000001"), PhoneSystemId = SeedPhoneSystemId, Name = "Company Contacts", Type = "Internal" };
        book.Contacts.Add(new StaticContact { Id = Guid.NewGuid(), Name = "Priya Patel", Number = "07700900123", Email = "priya.patel@example.test", CreatedAt = now, UpdatedAt = now });
        book.Contacts.Add(new StaticContact { Id = Guid.NewGuid(), Name = "Acme Supplies", Number = "02079460001", CreatedAt = now, UpdatedAt = now });
        Directories.Add(book);
        Directories.Add(new AddressBook { Id = Guid.Parse("55555555-0000-0000-0000-000000000002"), PhoneSystemId = SeedPhoneSystemId, Name = "Extensions", Type = "Extensions" });

        Artists.Add(new VoiceArtist(Guid.Parse("66666666-0000-0000-0000-000000000001"), "emma", "Emma (English, UK)", "en-GB", "Female", 330));
        Artists.Add(new VoiceArtist(Guid.Parse("66666666-0000-0000-0000-000000000002"), "james", "James (English, UK)", "en-GB", "Male", 196));

        var greeting = AddAudio(SeedPhoneSystemId, "Office greeting", "Upload", null, null, "greeting.wav", Media.Tone(3, 440), now.AddDays(-10));

        // Call history: three calls for reception, one for Alice.
        var reception = ExtId("100");
        var recorded = new CallRecord
        {
            CallId = Guid.Parse("77777777-0000-0000-0000-000000000001"), ExtensionId = reception, Direction = "Inbound",
            FromNumber = "07700900123", FromName = "Priya Patel", ToNumber = "100", ToName = "Reception",
            StartTime = now.AddHours(-3), AnsweredTime = now.AddHours(-3).AddSeconds(6), EndTime = now.AddHours(-3).AddSeconds(96),
            Disposition = "Answered", TranscriptSummary = "Caller asked to move her appointment to Thursday; reception confirmed.",
            Sentiment = "Positive",
            Utterances =
            {
                new Utterance { Speaker = "Agent", Text = "Good morning, reception, how can I help?", StartSeconds = 0, EndSeconds = 3.2 },
                new Utterance { Speaker = "Caller", Text = "Hi, I'd like to move my appointment to Thursday please.", StartSeconds = 3.5, EndSeconds = 7.9 },
                new Utterance { Speaker = "Agent", Text = "Of course, Thursday at ten is booked for you.", StartSeconds = 8.3, EndSeconds = 11.0 }
            }
        };
        recorded.RecordingId = AddMedia(Media.Tone(4, 523)).Id;
        Calls.Add(recorded);
        Calls.Add(new CallRecord
        {
            CallId = Guid.Parse("77777777-0000-0000-0000-000000000002"), ExtensionId = reception, Direction = "Outbound",
            FromNumber = "100", FromName = "Reception", ToNumber = "101", ToName = "Alice Smith",
            StartTime = now.AddHours(-2), AnsweredTime = now.AddHours(-2).AddSeconds(4), EndTime = now.AddHours(-2).AddSeconds(64), Disposition = "Answered"
        });
        Calls.Add(new CallRecord
        {
            CallId = Guid.Parse("77777777-0000-0000-0000-000000000003"), ExtensionId = reception, Direction = "Inbound",
            FromNumber = "02079460001", FromName = "Acme Supplies", ToNumber = "100", ToName = "Reception",
            StartTime = now.AddHours(-1), EndTime = now.AddHours(-1).AddSeconds(25), Disposition = "Missed"
        });
        Calls.Add(new CallRecord
        {
            CallId = Guid.Parse("77777777-0000-0000-0000-000000000004"), ExtensionId = ExtId("101"), Direction = "Inbound",
            FromNumber = "100", FromName = "Reception", ToNumber = "101", ToName = "Alice Smith",
            StartTime = now.AddHours(-2), AnsweredTime = now.AddHours(-2).AddSeconds(4), EndTime = now.AddHours(-2).AddSeconds(64), Disposition = "Answered"
        });

        // Voicemail: a box per extension with a greeting on reception's, two messages for reception.
        foreach (var ext in Extensions)
        {
            VoicemailBoxes.Add(new VoicemailBox
            {
                Id = Guid.Parse($"88888888-0000-0000-0000-000000000{ext.Number}"), ExtensionId = ext.Id, Name = $"{ext.Name} ({ext.Number})",
                NotificationEmail = ext.Email ?? "", GreetingAudioId = ext.Number == "100" ? greeting.Id : null
            });
        }
        var receptionBox = VoicemailBoxes.First(b => b.ExtensionId == reception);
        VoicemailItems.Add(new VoicemailItem
        {
            Id = Guid.Parse("99999999-0000-0000-0000-000000000001"), BoxId = receptionBox.Id, CallerId = "07700900123", CallerName = "Priya Patel",
            RecordedAt = now.AddMinutes(-50), Transcription = "Hi, it's Priya, please call me back about Thursday.", AudioId = AddMedia(Media.Tone(5, 392)).Id
        });
        VoicemailItems.Add(new VoicemailItem
        {
            Id = Guid.Parse("99999999-0000-0000-0000-000000000002"), BoxId = receptionBox.Id, CallerId = "02079460001", CallerName = "Acme Supplies",
            RecordedAt = now.AddDays(-1), IsRead = true, ListenedAt = now.AddHours(-20), Transcription = "Your order has shipped.", AudioId = AddMedia(Media.Tone(3, 349)).Id
        });

        // The CRM stand-in's own records, and Alice already connected to it.
        CrmRecords.Add(new CrmRecord("crm-1001", "Priya", "Patel", "priya.patel@example.test", "+44 7700 900123", "Patel Clinic"));
        CrmRecords.Add(new CrmRecord("crm-1002", "John", "Acme", "john@acme.example.test", "+44 20 7946 0001", "Acme Supplies"));
        CrmConnections[ExtId("101")] = new CrmConnection { Provider = "hubspot", CrmUserEmail = "alice@example.test", ConnectedAt = now.AddDays(-7), AccessToken = Media.NewSecret() };

        ProvisioningTokens.Add(new ProvisioningToken { Token = "PROV-DEMO-102-7F3K9Q2M", ExtensionId = ExtId("102"), CreatedAt = now, ExpiresAt = now.AddDays(30) });
        ProvisioningTokens.Add(new ProvisioningToken { Token = "PROV-EXPIRED-103-X1Y2Z3", ExtensionId = ExtId("103"), CreatedAt = now.AddDays(-40), ExpiresAt = now.AddDays(-10) });
    }

    public MediaFile AddMedia(byte[] bytes, string contentType = "audio/wav")
    {
        var media = new MediaFile { Id = Guid.NewGuid(), Bytes = bytes, ContentType = contentType };
        MediaFiles[media.Id] = media;
        return media;
    }

    public AudioItem AddAudio(Guid phoneSystemId, string name, string source, string? script, Guid? artistId, string? fileName, byte[] bytes, DateTime createdAt, string contentType = "audio/wav")
    {
        var item = new AudioItem
        {
            Id = Guid.NewGuid(), PhoneSystemId = phoneSystemId, Name = name, Source = source, Script = script, ArtistId = artistId,
            FileName = fileName, CreatedAt = createdAt, MediaId = AddMedia(bytes, contentType).Id
        };
        AudioLibrary.Add(item);
        return item;
    }

    // ------------------------------------------------------------------
    // Lookups
    // ------------------------------------------------------------------

    public Extension? ExtensionById(Guid? id) => id is null ? null : Extensions.FirstOrDefault(e => e.Id == id);

    public PortalUser? UserById(Guid? id) => id is null ? null : Users.FirstOrDefault(u => u.Id == id);

    public Extension? ExtensionByNumber(Guid phoneSystemId, string? number) =>
        string.IsNullOrWhiteSpace(number) ? null : Extensions.FirstOrDefault(e => e.PhoneSystemId == phoneSystemId && e.Number == number.Trim());

    public PhoneSystem PhoneSystemOf(Extension ext) => PhoneSystems.First(p => p.Id == ext.PhoneSystemId);

    public static string Digits(string? number) => new((number ?? "").Where(char.IsDigit).ToArray());

    /// <summary>Two numbers match when their last nine digits agree (national and +44 forms of one line).</summary>
    public static bool SameNumber(string? a, string? b)
    {
        var da = Digits(a);
        var db = Digits(b);
        if (da.Length == 0 || db.Length == 0) return false;
        if (da.Length < 9 || db.Length < 9) return da == db;
        return da[^9..] == db[^9..];
    }

    /// <summary>A name for a number from the phone system's extensions and its internal address books.</summary>
    public string? NameFor(Guid phoneSystemId, string number)
    {
        var ext = ExtensionByNumber(phoneSystemId, number);
        if (ext != null) return ext.Name;
        return Directories.Where(d => d.PhoneSystemId == phoneSystemId)
            .SelectMany(d => d.Contacts).FirstOrDefault(c => SameNumber(c.Number, number))?.Name;
    }

    // ------------------------------------------------------------------
    // Live calls (console state): the rules a console action or a PBX event follows.
    // ------------------------------------------------------------------

    public long Version(Guid phoneSystemId) => StateVersions.TryGetValue(phoneSystemId, out var v) ? v : 0;

    /// <summary>Bumps the phone system's state version; call inside the lock, raises the event after.</summary>
    public long Touch(Guid phoneSystemId)
    {
        var v = Version(phoneSystemId) + 1;
        StateVersions[phoneSystemId] = v;
        return v;
    }

    public void Publish(Guid phoneSystemId, long version) => StateChanged?.Invoke(phoneSystemId, version);

    public LiveCall? CallFor(Guid extensionId) =>
        LiveCalls.Where(c => c.CallerExtensionId == extensionId || c.CalleeExtensionId == extensionId)
            .OrderByDescending(c => c.StartedAt).FirstOrDefault();

    public string CallStatusFor(Extension ext)
    {
        var call = CallFor(ext.Id);
        if (call is null) return "Idle";
        return call.State switch
        {
            "Connected" => "Connected",
            "Held" => "Held",
            _ => call.CalleeExtensionId == ext.Id ? "Ringing" : "Calling"
        };
    }

    /// <summary>Ends a live call and writes a history record for each extension that took part.</summary>
    public void EndCall(LiveCall call, DateTime now)
    {
        LiveCalls.Remove(call);
        var caller = ExtensionById(call.CallerExtensionId);
        var callee = ExtensionById(call.CalleeExtensionId);
        if (caller != null)
        {
            Calls.Add(new CallRecord
            {
                CallId = call.SystemCallId, ExtensionId = caller.Id, Direction = "Outbound",
                FromNumber = call.CallerNumber, FromName = call.CallerName, ToNumber = call.CalledNumber, ToName = call.CalledName,
                StartTime = call.StartedAt, AnsweredTime = call.AnsweredAt, EndTime = now,
                Disposition = call.AnsweredAt.HasValue ? "Answered" : "NoAnswer"
            });
        }
        if (callee != null)
        {
            Calls.Add(new CallRecord
            {
                CallId = call.SystemCallId, ExtensionId = callee.Id, Direction = "Inbound",
                FromNumber = call.CallerNumber, FromName = call.CallerName, ToNumber = call.CalledNumber, ToName = call.CalledName,
                StartTime = call.StartedAt, AnsweredTime = call.AnsweredAt, EndTime = now,
                Disposition = call.AnsweredAt.HasValue ? "Answered" : "Missed"
            });
        }
    }

    /// <summary>Hands a call on to a destination (an extension number or an outside number).</summary>
    public void MoveCall(LiveCall call, string destination, Extension? target, DateTime now)
    {
        var previous = ExtensionById(call.CalleeExtensionId);
        if (previous != null && call.AnsweredAt.HasValue)
        {
            // The extension that handed the call on keeps its own record of the answered part.
            Calls.Add(new CallRecord
            {
                CallId = call.SystemCallId, ExtensionId = previous.Id, Direction = "Inbound",
                FromNumber = call.CallerNumber, FromName = call.CallerName, ToNumber = previous.Number, ToName = previous.Name,
                StartTime = call.StartedAt, AnsweredTime = call.AnsweredAt, EndTime = now, Disposition = "Answered",
                Notes = $"Transferred to {destination}"
            });
        }
        call.CalleeExtensionId = target?.Id;
        call.CalledNumber = target?.Number ?? destination;
        call.CalledName = target?.Name ?? NameFor(call.PhoneSystemId, destination);
        call.QueueId = null;
        call.QueuePosition = null;
        call.AnsweredAt = null;
        call.State = "Ringing";
    }
}
