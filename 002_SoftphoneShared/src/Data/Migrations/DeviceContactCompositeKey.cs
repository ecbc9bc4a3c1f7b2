using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Softphone.Shared.Data.Migrations
{
    /// <summary>
    /// Migration to change DeviceContacts primary key from Id to composite key (Id, PhoneNumber).
    /// This allows storing multiple phone numbers per contact.
    /// </summary>
    [DbContext(typeof(LocalDbContext))]
    [Migration("20260414000000_DeviceContactCompositeKey")]
    public class DeviceContactCompositeKey : Migration
    {
        /// <summary>
        /// SQLite cannot alter a primary key in place, so the table is copied into a new one and
        /// renamed. The columns are named, so a PlatformContactId column that the startup DDL already
        /// added is left behind (DeviceContactPlatformId adds it again). INSERT OR IGNORE
        /// drops any row whose (Id, PhoneNumber) pair repeats, though none can under the old Id
        /// key. Only the LastSynced index is rebuilt; the PhoneNumber index is gone after this
        /// step.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Recreate table with composite primary key
            migrationBuilder.Sql(@"
                CREATE TABLE ""DeviceContacts_new"" (
                    ""Id"" TEXT NOT NULL,
                    ""DisplayName"" TEXT NOT NULL,
                    ""GivenName"" TEXT NOT NULL,
                    ""FamilyName"" TEXT NOT NULL,
                    ""PhoneNumber"" TEXT NOT NULL,
                    ""Email"" TEXT,
                    ""Company"" TEXT,
                    ""PhoneType"" INTEGER NOT NULL,
                    ""LastSynced"" TEXT NOT NULL,
                    CONSTRAINT ""PK_DeviceContacts"" PRIMARY KEY (""Id"", ""PhoneNumber"")
                );

                INSERT OR IGNORE INTO ""DeviceContacts_new""
                    SELECT ""Id"", ""DisplayName"", ""GivenName"", ""FamilyName"", ""PhoneNumber"", ""Email"", ""Company"", ""PhoneType"", ""LastSynced"" FROM ""DeviceContacts"";

                DROP TABLE ""DeviceContacts"";

                ALTER TABLE ""DeviceContacts_new"" RENAME TO ""DeviceContacts"";

                CREATE INDEX ""IX_DeviceContacts_LastSynced"" ON ""DeviceContacts"" (""LastSynced"");
            ");
        }

        /// <summary>
        /// Going back to an Id-only key, INSERT OR IGNORE keeps the first row met for each Id and
        /// silently discards that contact's other numbers. Both indexes are recreated because the
        /// copy loses them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Recreate table with simple Id primary key
            migrationBuilder.Sql(@"
                CREATE TABLE ""DeviceContacts_new"" (
                    ""Id"" TEXT NOT NULL CONSTRAINT ""PK_DeviceContacts"" PRIMARY KEY,
                    ""DisplayName"" TEXT NOT NULL,
                    ""GivenName"" TEXT NOT NULL,
                    ""FamilyName"" TEXT NOT NULL,
                    ""PhoneNumber"" TEXT NOT NULL,
                    ""Email"" TEXT,
                    ""Company"" TEXT,
                    ""PhoneType"" INTEGER NOT NULL,
                    ""LastSynced"" TEXT NOT NULL
                );

                INSERT OR IGNORE INTO ""DeviceContacts_new""
                    SELECT * FROM ""DeviceContacts"";

                DROP TABLE ""DeviceContacts"";

                ALTER TABLE ""DeviceContacts_new"" RENAME TO ""DeviceContacts"";

                CREATE INDEX ""IX_DeviceContacts_PhoneNumber"" ON ""DeviceContacts"" (""PhoneNumber"");
                CREATE INDEX ""IX_DeviceContacts_LastSynced"" ON ""DeviceContacts"" (""LastSynced"");
            ");
        }
    }
}
