/*
 * Tests the sync service pulling call history and voicemails from the fake portal into the local
 * database. Call history comes in pages chosen by a "page" query, and a second sync must send a
 * startDate and update the existing rows rather than add them. Voicemails follow the server, and
 * local items it no longer lists are deleted. With no signed-in extension a sync makes no request
 * and reports success, while a server error gives a failed result carrying a message.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Softphone.Shared.Data;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Tests.Shared;

public class SyncServiceTests
{
    /// <summary>
    /// Builds one call in the portal's JSON shape; the disposition argument lets a test change
    /// server data between syncs.
    /// </summary>
    private static object Call(Guid id, string disposition) => new
    {
        callId = id, direction = "Inbound", fromNumber = "07700900123", toNumber = "201", fromDisplayName = "Alice",
        startTime = DateTime.UtcNow.AddMinutes(-5), endTime = DateTime.UtcNow, durationSeconds = 60, disposition
    };

    [Fact]
    public async Task CallHistorySyncsEveryPageThenUpdatesFromTheLastSyncTime()
    {
        using var host = new SharedHost();
        await host.SignInAsync();
        Guid c1 = Guid.NewGuid(), c2 = Guid.NewGuid(), c3 = Guid.NewGuid();
        var disposition = "ANSWERED";
        // The closure reads `disposition` on each request, so the change below alters later
        // answers. Page "1" returns c1 and c2 with hasNext set, and any other page returns c3 and
        // ends the paging.
        host.Portal.OnJson(HttpMethod.Get, "/api/v1/voice/callhistory/history", r => FakePortal.Query(r, "page") == "1"
            ? new { calls = new[] { Call(c1, disposition), Call(c2, disposition) }, pagination = new { hasNext = true } }
            : new { calls = new[] { Call(c3, disposition) }, pagination = new { hasNext = false } });
        var sync = host.Get<ISyncService>();

        var first = await sync.SyncCallHistoryAsync();
        Assert.True(first.Success);
        Assert.Equal(3, first.ItemsAdded);
        // The last-sync time is stored under this key once a sync succeeds.
        var lastSync = await sync.GetLastSyncTimeAsync("sync:callhistory:last");
        Assert.NotNull(lastSync);

        disposition = "BUSY";
        var second = await sync.SyncCallHistoryAsync();
        // The same three call ids come back, so nothing is added and all three rows are updated.
        Assert.Equal((0, 3), (second.ItemsAdded, second.ItemsUpdated));
        // Some request carried a startDate, showing the history was fetched from a time.
        Assert.Contains(host.Portal.Requests, r => r.PathAndQuery.Contains("startDate="));

        await using var db = await host.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync();
        // After the update every stored row has the new disposition.
        Assert.Equal(new[] { "BUSY" }, await db.CallHistory.Select(c => c.Disposition).Distinct().ToListAsync());
        // The caller's display name from the portal is kept on the record.
        Assert.Equal("Alice", (await db.CallHistory.FirstAsync(c => c.CallId == c3)).FromDisplayName);
    }

    [Fact]
    public async Task VoicemailsFollowTheServer()
    {
        using var host = new SharedHost();
        await host.SignInAsync();
        Guid box = Guid.NewGuid(), keep = Guid.NewGuid(), gone = Guid.NewGuid();
        // The route below captures this list, so removing an item changes what the next sync
        // receives.
        var items = new List<object>
        {
            new { id = keep, voicemailId = box, callerId = "0700", durationSeconds = 12, recordedAt = DateTime.UtcNow, isRead = false },
            new { id = gone, voicemailId = box, callerId = "0800", durationSeconds = 3, recordedAt = DateTime.UtcNow, isRead = true }
        };
        // The boxes endpoint answers with a bare JSON array rather than a wrapping object.
        host.Portal.OnJson(HttpMethod.Get, "/api/v1/voice/voicemail/boxes", _ => new[] { new { voicemailId = box } });
        host.Portal.OnJson(HttpMethod.Get, $"/api/v1/voice/voicemail/boxes/{box}/items", _ => new { items });
        var sync = host.Get<ISyncService>();

        Assert.Equal(2, (await sync.SyncVoicemailsAsync()).ItemsAdded);
        items.RemoveAt(1);
        // The item no longer served is deleted locally on the second sync.
        Assert.Equal(1, (await sync.SyncVoicemailsAsync()).ItemsDeleted);

        await using var db = await host.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync();
        var left = Assert.Single(await db.Voicemails.ToListAsync());
        // Portal id, voicemailId and callerId map to VoicemailItemId, VoicemailBoxId and
        // CallerNumber.
        Assert.Equal((keep, box, "0700"), (left.VoicemailItemId, left.VoicemailBoxId, left.CallerNumber));
    }

    [Fact]
    public async Task NoSignedInExtensionSkipsAndServerErrorFails()
    {
        using var host = new SharedHost();
        var sync = host.Get<ISyncService>();
        // With no sign-in there is no token, so the sync succeeds without sending a request.
        var skipped = await sync.SyncCallHistoryAsync();
        Assert.True(skipped.Success);
        Assert.Empty(host.Portal.Requests);

        await host.SignInAsync();
        // The history route always answers 500, so this sync must fail.
        host.Portal.On(HttpMethod.Get, "/api/v1/voice/callhistory/history", (_, _) => new HttpResponseMessage(HttpStatusCode.InternalServerError));
        var failed = await sync.SyncCallHistoryAsync();
        Assert.False(failed.Success);
        Assert.NotNull(failed.ErrorMessage);
    }
}
