/*
 * Schema migration that gives OrderNotes a nullable ExternalId column of up to 100 characters and
 * replaces the OrderId index with an OrderId/ExternalId index covering only rows whose ExternalId
 * is set; Down undoes these steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations;

[DbContext(typeof(SqlDbContext))]
[Migration("20260324114829_AddExternalIdToOrderNote")]
public partial class AddExternalIdToOrderNote : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropIndex(
            name: "IX_OrderNotes_OrderId",
            table: "OrderNotes");

        // Nullable, so existing note rows stay valid without a default value.
        migrationBuilder.AddColumn<string>(
            name: "ExternalId",
            table: "OrderNotes",
            type: "nvarchar(100)",
            maxLength: 100,
            nullable: true);

        // Runs after AddColumn because the index references ExternalId; the bracketed filter uses
        // SQL Server syntax.
        migrationBuilder.CreateIndex(
            name: "IX_OrderNotes_OrderId_ExternalId",
            table: "OrderNotes",
            columns: new[] { "OrderId", "ExternalId" },
            filter: "[ExternalId] IS NOT NULL");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropped before the column, since this index depends on it.
        migrationBuilder.DropIndex(
            name: "IX_OrderNotes_OrderId_ExternalId",
            table: "OrderNotes");

        migrationBuilder.DropColumn(
            name: "ExternalId",
            table: "OrderNotes");

        migrationBuilder.CreateIndex(
            name: "IX_OrderNotes_OrderId",
            table: "OrderNotes",
            column: "OrderId");
    }
}
