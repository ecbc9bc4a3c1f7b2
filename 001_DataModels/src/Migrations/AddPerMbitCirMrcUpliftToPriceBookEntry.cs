/*
 * Applying adds a nullable decimal column to PriceBookEntries; rolling back drops it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
namespace DataModels.Migrations
{
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260302210038_AddPerMbitCirMrcUpliftToPriceBookEntry")]
    public partial class AddPerMbitCirMrcUpliftToPriceBookEntry : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing rows get null; decimal(18,4) allows 14 integer
            // digits and 4 decimal places.
            migrationBuilder.AddColumn<decimal>(
                name: "PerMbitCirMrcUplift",
                table: "PriceBookEntries",
                type: "decimal(18,4)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored values; reapplying Up restores the column empty.
            migrationBuilder.DropColumn(name: "PerMbitCirMrcUplift", table: "PriceBookEntries");
        }
    }
}
