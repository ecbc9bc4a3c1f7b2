/*
 * Adds three non-null capability columns to PhoneModels and backfills one model's handset limit;
 * Down drops the same columns to restore the earlier schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260410082132_PhoneModelCapabilities")]
    public partial class PhoneModelCapabilities : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get 0 because a non-null column needs a value for rows already
            // present.
            migrationBuilder.AddColumn<int>(
                name: "MaxDectHandsets",
                table: "PhoneModels",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "MaxQuickKeys",
                table: "PhoneModels",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Stored as SQL bit, so existing rows start as false.
            migrationBuilder.AddColumn<bool>(
                name: "QuickKeysSupportBlf",
                table: "PhoneModels",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Must run after the AddColumn calls because it writes MaxDectHandsets; only rows
            // matching both manufacturer and model number become 10, and others keep 0.
            migrationBuilder.Sql(@"
                UPDATE PhoneModels
                SET MaxDectHandsets = 10
                WHERE Manufacturer = 'Yealink' AND ModelNumber = 'W70B';
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored values, including the backfilled 10.
            migrationBuilder.DropColumn(
                name: "MaxDectHandsets",
                table: "PhoneModels");

            migrationBuilder.DropColumn(
                name: "MaxQuickKeys",
                table: "PhoneModels");

            migrationBuilder.DropColumn(
                name: "QuickKeysSupportBlf",
                table: "PhoneModels");
        }
    }
}
