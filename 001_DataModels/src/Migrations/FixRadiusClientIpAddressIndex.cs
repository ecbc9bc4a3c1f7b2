/*
 * An EF Core migration that swaps a unique index on RadiusClients.IpAddress alone for one on
 * (IpAddress, ClientType), using raw SQL Server statements that check sys.indexes by name. Up and
 * Down each run two statements in sequence, dropping one index and then creating the other.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1861 // Avoid constant arrays as arguments

namespace DataModels.Migrations {
    // Drops the redundant single-column index on RadiusClients.IpAddress and makes sure
    // the unique compound index on (IpAddress, ClientType) exists.
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260420184852_FixRadiusClientIpAddressIndex")]
    public partial class FixRadiusClientIpAddressIndex : Migration {
        /// <summary>
        /// Dropping the one-column unique index is what lets the same IpAddress appear under
        /// different ClientType values.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) {
            // Existence guards keep the migration safe to run against databases in either state.
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_RadiusClients_IpAddress' AND object_id = OBJECT_ID('RadiusClients'))
                    DROP INDEX IX_RadiusClients_IpAddress ON RadiusClients;
            ");
            // The check looks only at the index name, so an existing index with that name is kept
            // whatever its columns.
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_RadiusClients_IpAddress_ClientType' AND object_id = OBJECT_ID('RadiusClients'))
                    CREATE UNIQUE INDEX IX_RadiusClients_IpAddress_ClientType ON RadiusClients (IpAddress, ClientType);
            ");
        }

        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_RadiusClients_IpAddress_ClientType' AND object_id = OBJECT_ID('RadiusClients'))
                    DROP INDEX IX_RadiusClients_IpAddress_ClientType ON RadiusClients;
            ");
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_RadiusClients_IpAddress' AND object_id = OBJECT_ID('RadiusClients'))
                    CREATE UNIQUE INDEX IX_RadiusClients_IpAddress ON RadiusClients (IpAddress);
            ");
        }
    }
}
