/*
 * Adds a nullable SelectedAddonsJson text column to FunnelLeads on upgrade and removes it on
 * rollback, so Up and Down undo each other.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using DataModels.DbContext;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(SqlDbContext))]
    [Migration("20260714103310_AddSelectedAddonsToFunnelLead")]
    public partial class AddSelectedAddonsToFunnelLead : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing FunnelLeads rows need no default value when the column is
            // added.
            migrationBuilder.AddColumn<string>(
                name: "SelectedAddonsJson",
                table: "FunnelLeads",
                type: "nvarchar(max)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any JSON stored in it, so a rollback loses that data.
            migrationBuilder.DropColumn(
                name: "SelectedAddonsJson",
                table: "FunnelLeads");
        }
    }
}
