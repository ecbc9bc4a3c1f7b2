using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    [DbContextAttribute(typeof(SqlDbContext))]
    [Migration("20260211173111_MoveServiceProductTypeToBaseService")]
    /// <inheritdoc />
    public partial class MoveServiceProductTypeToBaseService : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old foreign key and its index must be removed before
            // ConnectivityServiceProductTypeId can be dropped further down, because SQL Server
            // will not drop a column they still depend on.
            migrationBuilder.DropForeignKey(
                name: "FK_BroadbandLines_ConnectivityServiceProductTypes_ConnectivityServiceProductTypeId",
                table: "BroadbandLines");

            migrationBuilder.DropIndex(
                name: "IX_BroadbandLines_ConnectivityServiceProductTypeId",
                table: "BroadbandLines");

            // The column is nullable because Service rows with no matching BroadbandLines row get
            // no value from the copy below and stay null.
            migrationBuilder.AddColumn<Guid>(
                name: "ServiceProductTypeId",
                table: "Service",
                type: "uniqueidentifier",
                nullable: true);

            // Migrate data from BroadbandLines to Service
            // Update Service.ServiceProductTypeId for all BroadbandLines records
            migrationBuilder.Sql(@"
                UPDATE Service
                SET ServiceProductTypeId = BroadbandLines.ConnectivityServiceProductTypeId
                FROM Service
                INNER JOIN BroadbandLines ON Service.Id = BroadbandLines.Id
                WHERE BroadbandLines.ConnectivityServiceProductTypeId IS NOT NULL;
            ");

            // Verify all BroadbandLines records have ServiceProductTypeId set
            // This migration is irreversible
            migrationBuilder.Sql(@"
                IF EXISTS (
                    SELECT 1 FROM Service s
                    INNER JOIN BroadbandLines b ON s.Id = b.Id
                    WHERE s.ServiceProductTypeId IS NULL
                )
                BEGIN
                    RAISERROR('Migration failed: Some BroadbandLines have null ServiceProductTypeId', 16, 1);
                END
            ");

            // Now safe to drop the column
            migrationBuilder.DropColumn(
                name: "ConnectivityServiceProductTypeId",
                table: "BroadbandLines");

            // The index is built after the copy, so it covers the copied values, and before the
            // foreign key that uses this column.
            migrationBuilder.CreateIndex(
                name: "IX_Service_ServiceProductTypeId",
                table: "Service",
                column: "ServiceProductTypeId");

            // The constraint is added only after the copy, so every copied value must already
            // exist as an Id in ServiceProductTypes or this step fails. Restrict means a product
            // type cannot be deleted while any service still refers to it.
            migrationBuilder.AddForeignKey(
                name: "FK_Service_ServiceProductTypes_ServiceProductTypeId",
                table: "Service",
                column: "ServiceProductTypeId",
                principalTable: "ServiceProductTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This migration is irreversible because data has been migrated from BroadbandLines to Service
            // and the column has been dropped. To rollback:
            // 1. Restore from database backup, OR
            // 2. Manually migrate ServiceProductTypeId data back to BroadbandLines
            
            throw new System.NotSupportedException("This migration cannot be rolled back. Backward compatibility is not maintained.");
        }
    }
}
