/*
 * Removes the CallDetailRecord table from the SqlDbContext schema by first unlinking
 * CallUsageRecord from it, then dropping the table, then dropping the leftover index.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260109152303_RemoveCallDetailRecordFromSqlContext")]
    public partial class RemoveCallDetailRecordFromSqlContext : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This comes first because a database typically rejects dropping a table that a
            // foreign key still references.
            migrationBuilder.DropForeignKey(
                name: "FK_CallUsageRecord_CallDetailRecord_CallDetailRecordId",
                table: "CallUsageRecord");

            migrationBuilder.DropTable(
                name: "CallDetailRecord");

            // Only the index is dropped; the CallDetailRecordId column stays on CallUsageRecord.
            migrationBuilder.DropIndex(
                name: "IX_CallUsageRecord_CallDetailRecordId",
                table: "CallUsageRecord");
        }
    }
}
