using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Data;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Service for initializing and managing the local SQLite database.
///
/// The implementation runs DDL up-front with CREATE TABLE IF NOT EXISTS
/// for every current table, records the matching EF migration history rows,
/// then runs a best-effort MigrateAsync afterwards. This guarantees every
/// table exists on first launch and subsequent launches.
/// Idempotent: additional launches are pure no-ops.
///
/// If you add a new entity:
///   - add the `CREATE TABLE IF NOT EXISTS` block here AND in the EF
///     migration file so either path leaves a working schema
///   - add indexes in both places too
/// </summary>
public class DbInitializationService : IDbInitializationService
{
    private readonly IDbContextFactory<LocalDbContext> _dbContextFactory;
    private readonly ILogger<DbInitializationService> _logger;
    private Task? _initTask;
    private const string MigInitialCreate = "20251023000000_InitialCreate";
    private const string MigAddDeviceContacts = "20260412000000_AddCachedDeviceContacts";
    private const string MigDeviceContactCompositeKey = "20260414000000_DeviceContactCompositeKey";
    private const string MigDeviceContactPlatformId = "20260421190000_DeviceContactPlatformId";
    private const string MigCallHistoryAccountFields = "20260425000000_CallHistoryAccountFields";
    private const string MigAddSharedAddressBookCache = "20260617000000_AddSharedAddressBookCache";
    /// <summary>
    /// Hard cap on how long we let <c>Database.MigrateAsync()</c> run before
    /// treating it as a no-op. The custom DDL in <see cref="EnsureSchemaAsync"/>
    /// already brings the schema to the latest shape, so waiting longer for the
    /// EF migration runner is wasted boot time.
    /// </summary>
    private static readonly TimeSpan MigrateTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// A single-slot gate guards every read-then-write of _initTask. It is held only briefly, never
    /// across the setup itself.
    /// </summary>
    private readonly SemaphoreSlim _initGate = new SemaphoreSlim(1, 1);

    public DbInitializationService(
        IDbContextFactory<LocalDbContext> dbContextFactory,
        ILogger<DbInitializationService> logger)
    {
        _dbContextFactory = dbContextFactory;
        _logger = logger;
    }

    /// <inheritdoc />
    public Task InitializeAsync()
    {
        // Same entry point as EnsureInitializedAsync, so it shares the single setup task.
        return EnsureInitializedAsync();
    }

    public async Task EnsureInitializedAsync()
    {
        // Read the field once into a local so the null check and the await see the same task, even
        // if a failure or a reset clears the field in between.
        Task? initTask = _initTask;
        if (initTask is not null)
        {
            // Callers that arrive after setup has started share the same task: they wait on it and
            // see the same result or exception, and never start a second run.
            await initTask;
            return;
        }

        // Check again under the gate so that two first callers cannot both start
        // InitializeCoreAsync.
        await _initGate.WaitAsync();
        try
        {
            // Assigned only while the gate is held, so at most one setup task exists at a time.
            _initTask ??= InitializeCoreAsync();
            initTask = _initTask;
        }
        finally
        {
            _initGate.Release();
        }

        try
        {
            await initTask;
        }
        catch
        {
            // On failure the task is dropped so a later call can retry instead of getting the same
            // stored exception forever.
            await _initGate.WaitAsync();
            try
            {
                // Clear only if the field still holds the task that failed. A reset or retry may
                // already have stored a newer task, and that one must be kept.
                if (ReferenceEquals(_initTask, initTask))
                {
                    _initTask = null;
                }
            }
            finally
            {
                _initGate.Release();
            }

            // Rethrow so this caller still sees the failure after the retry slot is freed.
            throw;
        }
    }

    private async Task InitializeCoreAsync()
    {
        try
        {
            _logger.LogInformation("Initializing local database");

            // The context is disposed at the end of this method, after MigrateAsync has used it
            // below.
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // ── 1. Pre-create the database file's parent directory. ──────────
            // Doing it up-front avoids a "no such dir" error during the first
            // SQLite open on freshly laid down storage.
            var connStr = dbContext.Database.GetConnectionString();
            // When no data source can be read, connStr stays as the context gave it and no
            // directory is created.
            var dataSource = ExtractDataSource(connStr);
            if (dataSource is not null)
            {
                var dir = Path.GetDirectoryName(dataSource);
                // A bare file name has no directory part, and CreateDirectory would throw on an
                // empty path.
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }

            // If the context didn't provide a connection string, fall back to
            // one built from the extracted data source.
            connStr ??= dataSource is null ? null : $"Data Source={dataSource}";

            // Without a connection string, the DDL and the history bootstrap are skipped, and only
            // MigrateAsync builds the schema.
            if (connStr is not null)
            {
                // Raw SqliteConnection — does NOT go through EF's pool/singletons,
                // so this can't disturb its state.  Used ONLY for PRAGMA + DDL.
                await using var conn = new SqliteConnection(connStr);
                await conn.OpenAsync();

                // Apply global connection-level pragmas:
                //   • WAL avoids "database is locked" surprises on first open
                //   • busy_timeout gives EF's connections time to survive a
                //     concurrent writer
                await ExecAsync(conn, "PRAGMA journal_mode=WAL;");
                // 5000 ms means a locked database is retried for up to 5 s before the command
                // fails.
                await ExecAsync(conn, "PRAGMA busy_timeout=5000;");

                // ── 2. Create every table we care about. IDEMPOTENT. ───────
                // 'CREATE TABLE IF NOT EXISTS' bypasses any need for EF's
                // migration runner to inspect the schema on first launch.
                await EnsureSchemaAsync(conn);

                // ── 2.5. Bootstrap the EF migration history. ────────────────
                // Mark every existing migration as already-applied so that
                // MigrateAsync (step 3) doesn't attempt to re-run CREATE TABLE
                // statements that would error with "table already exists".
                await BootstrapMigrationHistoryAsync(conn);
            }
            else
            {
                _logger.LogWarning(
                    "Could not determine SQLite data source path — relying on MigrateAsync only");
            }

            // ── 3. Best-effort EF migration runner (caps out at MigrateTimeout) ──
            // Now that the schema is in place (DDL + history), MigrateAsync
            // either runs zero pending migrations and returns, or fails — both
            // are logged and otherwise ignored, since the DDL already applied
            // the latest schema.

            // Release pooled connections before handing over to EF.
            SqliteConnection.ClearAllPools();

            // A failure or timeout here is logged and swallowed. Only failures in the earlier
            // steps reach the caller and free the retry slot.
            try
            {
                // After 30 s the token cancels MigrateAsync, which ends up in the
                // OperationCanceledException handler below.
                using var cts = new CancellationTokenSource(MigrateTimeout);
                await dbContext.Database.MigrateAsync(cts.Token);
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning(
                    "MigrateAsync exceeded {Seconds}s and was abandoned — schema already reconciled via DDL",
                    MigrateTimeout.TotalSeconds);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "MigrateAsync failed — schema already reconciled via DDL");
            }

            _logger.LogInformation("Database initialized successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error initializing database");
            // Rethrow so EnsureInitializedAsync can clear the task and allow a retry.
            throw;
        }
    }

    /// <summary>
    /// Creates every table this app relies on. Column shapes MUST match the
    /// EF Core model + the CREATE TABLE statements in
    /// Migrations/20251023000000_InitialCreate.cs so that a subsequent
    /// MigrateAsync pass either updates or leaves them alone — never errors.
    ///
    /// Note on indexes:
    ///   - 'IX_CallHistory_CallId' is UNIQUE (inserting a duplicate CallId
    ///     raises a constraint error).
    /// </summary>
    private async Task EnsureSchemaAsync(SqliteConnection conn)
    {
        await ExecAsync(conn, """
            CREATE TABLE IF NOT EXISTS "Contacts" (
                "Id" TEXT NOT NULL CONSTRAINT "PK_Contacts" PRIMARY KEY,
                "DisplayName" TEXT NOT NULL,
                "Number" TEXT NOT NULL,
                "Extension" TEXT NULL,
                "Email" TEXT NULL,
                "PhoneSystemId" TEXT NOT NULL,
                "Reference" TEXT NOT NULL,
                "LastSynced" TEXT NOT NULL
            )
            """);

        await ExecAsync(conn, """
            CREATE TABLE IF NOT EXISTS "CallHistory" (
                "Id" INTEGER NOT NULL CONSTRAINT "PK_CallHistory" PRIMARY KEY AUTOINCREMENT,
                "CallId" TEXT NOT NULL,
                "Direction" TEXT NOT NULL,
                "FromNumber" TEXT NOT NULL,
                "ToNumber" TEXT NOT NULL,
                "FromDisplayName" TEXT NULL,
                "ToDisplayName" TEXT NULL,
                "StartTime" TEXT NOT NULL,
                "EndTime" TEXT NULL,
                "DurationSeconds" INTEGER NOT NULL,
                "Disposition" TEXT NOT NULL,
                "RecordingUrl" TEXT NULL,
                "LastSynced" TEXT NOT NULL,
                "AccountId" TEXT NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000',
                "AccountName" TEXT NULL,
                "AnsweredTime" TEXT NULL,
                "IsMissed" INTEGER NOT NULL DEFAULT 0,
                "EndReason" TEXT NULL,
                "Notes" TEXT NULL,
                "SystemCallId" TEXT NULL
            )
            """);

        await ExecAsync(conn, """
            CREATE TABLE IF NOT EXISTS "Voicemails" (
                "Id" INTEGER NOT NULL CONSTRAINT "PK_Voicemails" PRIMARY KEY AUTOINCREMENT,
                "VoicemailItemId" TEXT NOT NULL,
                "VoicemailBoxId" TEXT NOT NULL,
                "CallerNumber" TEXT NOT NULL,
                "DurationSeconds" INTEGER NOT NULL,
                "ReceivedDate" TEXT NOT NULL,
                "LocalFilePath" TEXT NULL,
                "IsRead" INTEGER NOT NULL,
                "Transcription" TEXT NULL,
                "LastSynced" TEXT NOT NULL
            )
            """);

        await ExecAsync(conn, """
            CREATE TABLE IF NOT EXISTS "Settings" (
                "Key" TEXT NOT NULL CONSTRAINT "PK_Settings" PRIMARY KEY,
                "Value" TEXT NOT NULL
            )
            """);

        await ExecAsync(conn, """
            CREATE TABLE IF NOT EXISTS "DeviceContacts" (
                "Id" TEXT NOT NULL,
                "DisplayName" TEXT NOT NULL,
                "GivenName" TEXT NOT NULL,
                "FamilyName" TEXT NOT NULL,
                "PhoneNumber" TEXT NOT NULL,
                "Email" TEXT,
                "Company" TEXT,
                "PhoneType" INTEGER NOT NULL,
                "PlatformContactId" TEXT,
                "LastSynced" TEXT NOT NULL,
                CONSTRAINT "PK_DeviceContacts" PRIMARY KEY ("Id", "PhoneNumber")
            )
            """);

        // Runs after CREATE TABLE IF NOT EXISTS, so a DeviceContacts table left over from an older
        // shape without this column still gets it.
        await EnsureColumnAsync(conn, table: "DeviceContacts", columnName: "PlatformContactId", columnDefinition: "TEXT");

        await ExecAsync(conn, """
            CREATE TABLE IF NOT EXISTS "AddressBooks" (
                "DirectoryId" TEXT NOT NULL CONSTRAINT "PK_AddressBooks" PRIMARY KEY,
                "Name" TEXT NOT NULL,
                "DirectoryType" TEXT NOT NULL,
                "PhoneSystemId" TEXT NOT NULL,
                "PhoneSystemName" TEXT NOT NULL,
                "GrantingExtensionId" TEXT NOT NULL,
                "LastSynced" TEXT NOT NULL
            )
            """);

        await ExecAsync(conn, """
            CREATE TABLE IF NOT EXISTS "AddressBookContacts" (
                "DirectoryId" TEXT NOT NULL,
                "EntryId" TEXT NOT NULL,
                "EntryType" TEXT NOT NULL,
                "Name" TEXT NOT NULL,
                "Number" TEXT NOT NULL,
                "PhoneSystemId" TEXT NOT NULL,
                "DirectoryName" TEXT NOT NULL,
                "LastSynced" TEXT NOT NULL,
                CONSTRAINT "PK_AddressBookContacts" PRIMARY KEY ("DirectoryId", "EntryId")
            )
            """);

        // SQLite rejects ADD COLUMN with NOT NULL unless a non-null default is given. That is why
        // AccountId and IsMissed carry DEFAULT clauses that match the CREATE TABLE text.
        await EnsureColumnAsync(conn, table: "CallHistory", columnName: "AccountId", columnDefinition: "TEXT NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000'");
        await EnsureColumnAsync(conn, table: "CallHistory", columnName: "AccountName", columnDefinition: "TEXT");
        await EnsureColumnAsync(conn, table: "CallHistory", columnName: "AnsweredTime", columnDefinition: "TEXT");
        await EnsureColumnAsync(conn, table: "CallHistory", columnName: "IsMissed", columnDefinition: "INTEGER NOT NULL DEFAULT 0");
        await EnsureColumnAsync(conn, table: "CallHistory", columnName: "EndReason", columnDefinition: "TEXT");
        await EnsureColumnAsync(conn, table: "CallHistory", columnName: "Notes", columnDefinition: "TEXT");
        await EnsureColumnAsync(conn, table: "CallHistory", columnName: "SystemCallId", columnDefinition: "TEXT");

        // Indexes are created with IF NOT EXISTS so they are idempotent.
        var indexDdl = new[]
        {
            """CREATE INDEX IF NOT EXISTS "IX_Contacts_Number" ON "Contacts" ("Number")""",
            """CREATE INDEX IF NOT EXISTS "IX_Contacts_PhoneSystemId" ON "Contacts" ("PhoneSystemId")""",
            """CREATE INDEX IF NOT EXISTS "IX_Contacts_LastSynced" ON "Contacts" ("LastSynced")""",
            """CREATE UNIQUE INDEX IF NOT EXISTS "IX_CallHistory_CallId" ON "CallHistory" ("CallId")""",
            """CREATE INDEX IF NOT EXISTS "IX_CallHistory_Direction" ON "CallHistory" ("Direction")""",
            """CREATE INDEX IF NOT EXISTS "IX_CallHistory_StartTime" ON "CallHistory" ("StartTime")""",
            """CREATE INDEX IF NOT EXISTS "IX_CallHistory_LastSynced" ON "CallHistory" ("LastSynced")""",
            """CREATE INDEX IF NOT EXISTS "IX_CallHistory_AccountId_StartTime" ON "CallHistory" ("AccountId", "StartTime")""",
            """CREATE UNIQUE INDEX IF NOT EXISTS "IX_Voicemails_VoicemailItemId" ON "Voicemails" ("VoicemailItemId")""",
            """CREATE INDEX IF NOT EXISTS "IX_Voicemails_VoicemailBoxId" ON "Voicemails" ("VoicemailBoxId")""",
            """CREATE INDEX IF NOT EXISTS "IX_Voicemails_IsRead" ON "Voicemails" ("IsRead")""",
            """CREATE INDEX IF NOT EXISTS "IX_Voicemails_ReceivedDate" ON "Voicemails" ("ReceivedDate")""",
            """CREATE INDEX IF NOT EXISTS "IX_Voicemails_LastSynced" ON "Voicemails" ("LastSynced")""",
            """CREATE INDEX IF NOT EXISTS "IX_DeviceContacts_PhoneNumber" ON "DeviceContacts" ("PhoneNumber")""",
            """CREATE INDEX IF NOT EXISTS "IX_DeviceContacts_LastSynced" ON "DeviceContacts" ("LastSynced")""",
            """CREATE INDEX IF NOT EXISTS "IX_AddressBooks_PhoneSystemId" ON "AddressBooks" ("PhoneSystemId")""",
            """CREATE INDEX IF NOT EXISTS "IX_AddressBooks_LastSynced" ON "AddressBooks" ("LastSynced")""",
            """CREATE INDEX IF NOT EXISTS "IX_AddressBookContacts_DirectoryId" ON "AddressBookContacts" ("DirectoryId")""",
            """CREATE INDEX IF NOT EXISTS "IX_AddressBookContacts_PhoneSystemId" ON "AddressBookContacts" ("PhoneSystemId")""",
            """CREATE INDEX IF NOT EXISTS "IX_AddressBookContacts_Number" ON "AddressBookContacts" ("Number")""",
        };
        // The statements run one at a time in list order. A failure stops the loop and fails the
        // whole setup.
        foreach (var sql in indexDdl)
        {
            await ExecAsync(conn, sql);
        }
    }

    /// <summary>
    /// Writes the EF migration IDs whose schema is already present into
    /// '__EFMigrationsHistory' via INSERT-OR-IGNORE, so rows that were already
    /// present are left alone.
    /// This makes the subsequent MigrateAsync call a pure "already applied"
    /// no-op rather than re-trying CREATE TABLE.
    ///
    /// If you add a new migration file (e.g. &lt;timestamp&gt;_YourFeature.cs)
    /// APPEND its identifier to this list — do NOT modify an existing entry.
    /// </summary>
    private async Task BootstrapMigrationHistoryAsync(SqliteConnection conn)
    {
        // Ensure the table exists first (EF only creates it during MigrateAsync,
        // which runs afterwards as a best-effort step).
        await ExecAsync(conn, """
            CREATE TABLE IF NOT EXISTS "__EFMigrationsHistory" (
                "MigrationId" TEXT NOT NULL CONSTRAINT "PK___EFMigrationsHistory" PRIMARY KEY,
                "ProductVersion" TEXT NOT NULL
            )
            """);

        // Record each migration only if the schema it produces is present.
        var hasContacts = await SqliteTableExistsAsync(conn, "Contacts");
        // Each migration is recorded only when its table or column is present, so a row is never
        // written for schema that does not exist.
        if (hasContacts)
        {
            await RecordMigrationAsync(conn, MigInitialCreate);
        }

        var hasDeviceContacts = await SqliteTableExistsAsync(conn, "DeviceContacts");
        if (hasDeviceContacts)
        {
            await RecordMigrationAsync(conn, MigAddDeviceContacts);
            var hasPlatformId = await SqliteColumnExistsAsync(conn, "DeviceContacts", "PlatformContactId");
            // Counts the columns that form the primary key: 1 for a single-column key, 2 for the
            // ("Id", "PhoneNumber") key.
            var pkCount = await SqliteScalarInt64Async(conn,
                "SELECT COUNT(*) FROM pragma_table_info('DeviceContacts') WHERE pk > 0");
            // A primary key over more than one column means the composite-key shape is already in
            // place. EnsureSchemaAsync runs first and always adds PlatformContactId, so that column
            // alone proves nothing; with a single-column key neither row is recorded and
            // MigrateAsync applies both migrations in order.
            if (pkCount > 1)
            {
                await RecordMigrationAsync(conn, MigDeviceContactCompositeKey);
            }
            if (pkCount > 1 && hasPlatformId)
            {
                await RecordMigrationAsync(conn, MigDeviceContactPlatformId);
            }
        }

        // EnsureSchemaAsync has already added AccountId by this point, so this check holds
        // whenever the DDL step ran.
        if (await SqliteColumnExistsAsync(conn, "CallHistory", "AccountId"))
        {
            await RecordMigrationAsync(conn, MigCallHistoryAccountFields);
        }

        if (await SqliteTableExistsAsync(conn, "AddressBooks"))
        {
            await RecordMigrationAsync(conn, MigAddSharedAddressBookCache);
        }

        _logger.LogInformation("Migration history bootstrapped successfully");
    }

    private static async Task ExecAsync(SqliteConnection conn, string sql)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        await cmd.ExecuteNonQueryAsync();
    }

    private static async Task<bool> SqliteTableExistsAsync(SqliteConnection conn, string tableName)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = """SELECT name FROM sqlite_master WHERE type='table' AND name=$t""";
        cmd.Parameters.AddWithValue("$t", tableName);
        // The query returns the name when the table exists and no row otherwise. No row gives
        // null, which means false.
        return await cmd.ExecuteScalarAsync() is not null;
    }

    private static async Task<bool> SqliteColumnExistsAsync(SqliteConnection conn, string tableName, string columnName)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info($table) WHERE name=$col";
        cmd.Parameters.AddWithValue("$table", tableName);
        cmd.Parameters.AddWithValue("$col", columnName);
        var result = await cmd.ExecuteScalarAsync();
        return result is not null && Convert.ToInt64(result) > 0;
    }

    private static async Task<long> SqliteScalarInt64Async(SqliteConnection conn, string sql)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        var result = await cmd.ExecuteScalarAsync();
        // A null scalar is read as 0, so a missing table yields a key count of 0 and no
        // composite-key row is recorded.
        return result is not null ? Convert.ToInt64(result) : 0;
    }

    private static async Task RecordMigrationAsync(SqliteConnection conn, string migrationId)
    {
        await using var cmd = conn.CreateCommand();
        // INSERT OR IGNORE makes this a no-op when the row is already present, so repeated
        // launches leave the history unchanged. Every row written here gets the same fixed
        // ProductVersion.
        cmd.CommandText = """INSERT OR IGNORE INTO "__EFMigrationsHistory" ("MigrationId", "ProductVersion") VALUES ($id, '9.0.0')""";
        cmd.Parameters.AddWithValue("$id", migrationId);
        await cmd.ExecuteNonQueryAsync();
    }

    private async Task EnsureColumnAsync(SqliteConnection conn, string table, string columnName, string columnDefinition)
    {
        // If the column is already present, the ALTER is skipped, so this stays idempotent across
        // launches.
        if (await SqliteColumnExistsAsync(conn, table, columnName))
        {
            return;
        }

        _logger.LogWarning("{Column} column missing from {Table} — adding",
            columnName, table);
        // Doubling embedded quotes keeps the identifier inside its quotes. The column definition
        // is inserted as-is, so callers pass only fixed text.
        var quotedTable = table.Replace("\"", "\"\"");
        var quotedColumn = columnName.Replace("\"", "\"\"");
        await using var addCmd = conn.CreateCommand();
        addCmd.CommandText = $"""ALTER TABLE "{quotedTable}" ADD COLUMN "{quotedColumn}" {columnDefinition}""";
        await addCmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Extracts the 'Data Source=&lt;path&gt;' value from a SQLite connection
    /// string, returning null if it can't be parsed.
    /// </summary>
    private static string? ExtractDataSource(string? connectionString)
    {
        if (string.IsNullOrEmpty(connectionString)) return null;
        // The first part that starts with "Data Source=" wins, and the key is matched
        // case-insensitively. Other spellings of the key return null, which skips the directory
        // step and the raw-DDL path.
        var parts = connectionString.Split(';');
        foreach (var part in parts)
        {
            var trimmed = part.Trim();
            if (trimmed.StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase))
            {
                // For example, "Data Source=/data/app.db;Cache=Shared" gives "/data/app.db".
                return trimmed["Data Source=".Length..].Trim();
            }
        }
        return null;
    }

    public async Task<bool> IsDatabaseInitializedAsync()
    {
        try
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // This only checks that a connection opens. It does not check that tables or migration
            // rows exist.
            var canConnect = await dbContext.Database.CanConnectAsync();
            return canConnect;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking database initialization status");
            // Any error is reported as false instead of thrown.
            return false;
        }
    }

    public async Task ResetDatabaseAsync()
    {
        try
        {
            _logger.LogWarning("Resetting database - all data will be deleted");

            // The context is disposed before the pools are cleared and setup is rerun, so it holds
            // no connection to the deleted file.
            await using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
            {
                // Delete the database
                await dbContext.Database.EnsureDeletedAsync();
            }

            // Release any pooled ADO connections from before the deletion.
            SqliteConnection.ClearAllPools();

            // Force the recreate pass to run again on the next call.
            await _initGate.WaitAsync();
            try
            {
                // Cleared under the gate so the next EnsureInitializedAsync starts a fresh setup
                // instead of reusing the finished task.
                _initTask = null;
            }
            finally
            {
                _initGate.Release();
            }
            // Rebuilds the schema straight away. If this fails, the exception propagates and the
            // retry slot has already been freed.
            await EnsureInitializedAsync();

            _logger.LogInformation("Database reset successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error resetting database");
            // Rethrown after logging so the caller knows the reset did not complete.
            throw;
        }
    }
}
