/*
 * Entity Framework Core schema step on CallRateCardEntries that swaps the int MinimumSec column
 * for a decimal MinimumCharge column; Down restores the int column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260521114311_RenameMinimumSecToMinimumCharge")]
    public partial class RenameMinimumSecToMinimumCharge : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old column is dropped, not renamed or converted, so existing MinimumSec values
            // do not carry over.
            migrationBuilder.DropColumn(
                name: "MinimumSec",
                table: "CallRateCardEntries");

            // Non-nullable needs a default for existing rows, so each row starts at 0 (0.0000 at
            // scale 4).
            migrationBuilder.AddColumn<decimal>(
                name: "MinimumCharge",
                table: "CallRateCardEntries",
                type: "decimal(18,4)",
                nullable: false,
                defaultValue: 0m);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any MinimumCharge amounts are discarded here, not converted back.
            migrationBuilder.DropColumn(
                name: "MinimumCharge",
                table: "CallRateCardEntries");

            // Restored rows all read MinimumSec 0.
            migrationBuilder.AddColumn<int>(
                name: "MinimumSec",
                table: "CallRateCardEntries",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
