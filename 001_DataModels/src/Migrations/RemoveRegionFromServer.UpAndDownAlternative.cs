/*
 * EF Core migration for the SqlDbContext model: Up drops the Region column from the Servers table,
 * and Down adds it back so the migration can be reverted.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20251125144119_RemoveRegionFromServer")]
    public partial class RemoveRegionFromServer : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored Region value.
            migrationBuilder.DropColumn(
                name: "Region",
                table: "Servers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column comes back non-nullable, so existing rows need the default: each gets 0,
            // not its earlier Region value.
            migrationBuilder.AddColumn<int>(
                name: "Region",
                table: "Servers",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }
    }
}
