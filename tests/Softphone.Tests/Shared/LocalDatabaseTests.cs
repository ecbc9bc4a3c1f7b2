/*
 * Tests the creation and upgrade of the local SQLite database. Each test builds a SharedHost whose
 * constructor callback prepares the database file before any service exists. The file is either
 * empty or holds a table in an older layout, written by HostWithOldTable. Initialization then runs
 * the migrations, and the tests check that the tables exist and are empty, that the listed
 * migrations are known and applied, and that upgraded tables accept rows only the new layout
 * allows.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Softphone.Shared.Data;
using Softphone.Shared.Data.Entities;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Tests.Shared;

public class LocalDatabaseTests
{
    /// <summary>
    /// Migration ids that must be among those the context defines.
    /// </summary>
    private static readonly string[] Migrations =
    {
        "20260412000000_AddCachedDeviceContacts", "20260414000000_DeviceContactCompositeKey",
        "20260421190000_DeviceContactPlatformId", "20260425000000_CallHistoryAccountFields"
    };

    [Fact]
    public async Task EmptyFileIsCreatedAndMigrated()
    {
        // A zero-byte file must be treated as a new database and migrated in place.
        using var host = new SharedHost(path => File.WriteAllBytes(path, Array.Empty<byte>()));
        await host.Get<IDbInitializationService>().EnsureInitializedAsync();

        await using var db = await host.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync();
        // Every query must run, so each table must exist, and their counts summing to zero means
        // all are empty.
        Assert.Equal(0, await db.Contacts.CountAsync() + await db.CallHistory.CountAsync() + await db.Voicemails.CountAsync()
            + await db.Settings.CountAsync() + await db.DeviceContacts.CountAsync() + await db.AddressBooks.CountAsync()
            + await db.AddressBookContacts.CountAsync());
        // xUnit's Subset takes the superset first, so every listed migration must be among those
        // the context defines.
        Assert.Subset(db.Database.GetMigrations().ToHashSet(), Migrations.ToHashSet());
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        // A later migration than those listed must also have been applied.
        Assert.Contains("20260617000000_AddSharedAddressBookCache", await db.Database.GetAppliedMigrationsAsync());

        // One device contact may hold several numbers (key Id + PhoneNumber).
        db.DeviceContacts.AddRange(
            new CachedDeviceContact { Id = "c1", DisplayName = "Ann", PhoneNumber = "0700", PlatformContactId = "p1" },
            new CachedDeviceContact { Id = "c1", DisplayName = "Ann", PhoneNumber = "0800", PlatformContactId = "p1" });
        // Two rows share Id "c1" but differ in PhoneNumber; saving them succeeds only under the
        // composite key.
        await db.SaveChangesAsync();
        Assert.Equal(2, await db.DeviceContacts.CountAsync(c => c.PlatformContactId == "p1"));
    }

    [Fact]
    public async Task OldDeviceContactsTableGainsTheCompositeKey()
    {
        // An old table whose single-column primary key is Id, with one existing row "c0" and no
        // PlatformContactId column.
        using var host = HostWithOldTable("""
            CREATE TABLE "DeviceContacts" ("Id" TEXT NOT NULL CONSTRAINT "PK_DeviceContacts" PRIMARY KEY, "DisplayName" TEXT NOT NULL,
            "GivenName" TEXT NOT NULL, "FamilyName" TEXT NOT NULL, "PhoneNumber" TEXT NOT NULL, "Email" TEXT, "Company" TEXT,
            "PhoneType" INTEGER NOT NULL, "LastSynced" TEXT NOT NULL);
            INSERT INTO "DeviceContacts" VALUES ('c0', 'Bo', '', '', '0600', NULL, NULL, 0, '2026-01-01');
            """);
        // Initialization must rebuild the key and keep the old row, which shows up as "0600"
        // below.
        await host.Get<IDbInitializationService>().EnsureInitializedAsync();

        await using var db = await host.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync();
        db.DeviceContacts.AddRange(
            new CachedDeviceContact { Id = "c1", DisplayName = "Ann", PhoneNumber = "0700" },
            new CachedDeviceContact { Id = "c1", DisplayName = "Ann", PhoneNumber = "0800" });
        await db.SaveChangesAsync();
        // Ordered by number, the result shows the old row kept and both new rows stored under the
        // same Id.
        Assert.Equal(new[] { "0600", "0700", "0800" }, await db.DeviceContacts.OrderBy(c => c.PhoneNumber).Select(c => c.PhoneNumber).ToArrayAsync());
    }

    [Fact]
    public async Task OldCallHistoryTableGainsTheAccountColumns()
    {
        // The old CallHistory table has no account columns. Initialization is not called here, yet
        // AddCallRecordAsync is expected to succeed on this file.
        using var host = HostWithOldTable("""
            CREATE TABLE "CallHistory" ("Id" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, "CallId" TEXT NOT NULL,
            "Direction" TEXT NOT NULL, "FromNumber" TEXT NOT NULL, "ToNumber" TEXT NOT NULL, "FromDisplayName" TEXT NULL,
            "ToDisplayName" TEXT NULL, "StartTime" TEXT NOT NULL, "EndTime" TEXT NULL, "DurationSeconds" INTEGER NOT NULL,
            "Disposition" TEXT NOT NULL, "RecordingUrl" TEXT NULL, "LastSynced" TEXT NOT NULL)
            """);

        var accountId = Guid.NewGuid();
        var calls = host.Get<ICallStateService>();
        Assert.True(await calls.AddCallRecordAsync(new CallRecord
        {
            Id = Guid.NewGuid(), AccountId = accountId, AccountName = "Office", FromNumber = "0700", ToNumber = "201",
            StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow, IsMissed = true
        }));
        // Looking a record up by account id only works if the account column now exists; IsMissed
        // and AccountName must also survive the round trip.
        var stored = Assert.Single(await calls.GetCallHistoryForAccountAsync(accountId));
        Assert.True(stored.IsMissed);
        Assert.Equal("Office", stored.AccountName);
    }

    /// <summary>
    /// A host whose database file an older install left with the given tables.
    /// </summary>
    private static SharedHost HostWithOldTable(string sql) => new(path =>
    {
        // Runs the given SQL on the file before the host builds its services; the host's Dispose
        // clears the connection pools before deleting the folder.
        using var conn = new SqliteConnection($"Data Source={path}");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    });
}
