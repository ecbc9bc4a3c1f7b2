/*
 * Entity Framework Core context for the app's local cache: seven sets over the cached entity
 * classes and the key/value settings. OnModelCreating fixes each table's name, key and indexes; a
 * change to a key or index here needs the same change in the schema DDL, or queries run against a
 * table shaped differently.
 */
using Microsoft.EntityFrameworkCore;
using Softphone.Shared.Data.Entities;

namespace Softphone.Shared.Data;

/// <summary>
/// The app's local SQLite cache. Its tables and indexes match the DDL in
/// <c>DbInitializationService.EnsureSchemaAsync</c>.
/// </summary>
public class LocalDbContext : DbContext
{
    /// <summary>
    /// Provider and connection come entirely from the options passed in; the context sets none
    /// itself.
    /// </summary>
    public LocalDbContext(DbContextOptions<LocalDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Each set is a read-only property over Set&lt;T&gt;(), so it needs no setter and is never
    /// null.
    /// </summary>
    public DbSet<CachedContact> Contacts => Set<CachedContact>();
    public DbSet<CachedCallHistory> CallHistory => Set<CachedCallHistory>();
    public DbSet<CachedVoicemail> Voicemails => Set<CachedVoicemail>();
    public DbSet<LocalSetting> Settings => Set<LocalSetting>();
    public DbSet<CachedDeviceContact> DeviceContacts => Set<CachedDeviceContact>();
    public DbSet<CachedAddressBook> AddressBooks => Set<CachedAddressBook>();
    public DbSet<CachedAddressBookContact> AddressBookContacts => Set<CachedAddressBookContact>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<CachedContact>(e =>
        {
            e.ToTable("Contacts");
            e.HasKey(c => c.Id);
            e.HasIndex(c => c.Number);
            e.HasIndex(c => c.PhoneSystemId);
            e.HasIndex(c => c.LastSynced);
        });

        modelBuilder.Entity<CachedCallHistory>(e =>
        {
            e.ToTable("CallHistory");
            e.HasKey(c => c.Id);
            // CallId is unique: adding a second row for a call already stored fails with a
            // constraint error, so sync code has to update the existing row instead.
            e.HasIndex(c => c.CallId).IsUnique();
            e.HasIndex(c => c.Direction);
            e.HasIndex(c => c.StartTime);
            e.HasIndex(c => c.LastSynced);
            // Composite index with AccountId first, then StartTime, for queries filtered by
            // account and ordered or ranged by start time.
            e.HasIndex(c => new { c.AccountId, c.StartTime });
        });

        modelBuilder.Entity<CachedVoicemail>(e =>
        {
            e.ToTable("Voicemails");
            e.HasKey(v => v.Id);
            // Unique like CallId above, for the same reason.
            e.HasIndex(v => v.VoicemailItemId).IsUnique();
            e.HasIndex(v => v.VoicemailBoxId);
            e.HasIndex(v => v.IsRead);
            e.HasIndex(v => v.ReceivedDate);
            e.HasIndex(v => v.LastSynced);
        });

        modelBuilder.Entity<LocalSetting>(e =>
        {
            e.ToTable("Settings");
            // The setting name is the primary key, so there is one row per name and saving an
            // existing name must update it.
            e.HasKey(s => s.Key);
        });

        modelBuilder.Entity<CachedDeviceContact>(e =>
        {
            e.ToTable("DeviceContacts");
            // Composite key: a device contact with two numbers becomes two rows that share Id, and
            // one number cannot appear twice on the same contact.
            e.HasKey(c => new { c.Id, c.PhoneNumber });
            e.HasIndex(c => c.PhoneNumber);
            e.HasIndex(c => c.LastSynced);
        });

        modelBuilder.Entity<CachedAddressBook>(e =>
        {
            e.ToTable("AddressBooks");
            // One row per directory; GrantingExtensionId is not in the key, so a book visible
            // through two extensions is stored once.
            e.HasKey(b => b.DirectoryId);
            e.HasIndex(b => b.PhoneSystemId);
            e.HasIndex(b => b.LastSynced);
        });

        modelBuilder.Entity<CachedAddressBookContact>(e =>
        {
            e.ToTable("AddressBookContacts");
            // Entries are keyed within their directory, so one EntryId may appear in different
            // books without clashing.
            e.HasKey(c => new { c.DirectoryId, c.EntryId });
            e.HasIndex(c => c.DirectoryId);
            e.HasIndex(c => c.PhoneSystemId);
            e.HasIndex(c => c.Number);
        });
    }
}
