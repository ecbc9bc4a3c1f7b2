/*
 * Removes five integer columns from three tables, VoiceServiceProductTypes, PriceBookEntries and
 * ExtensionUsagePeriods, when the migration is applied. Rolling it back recreates the same columns
 * with their types and nullability, but only the schema returns, not the data they held.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260727100011_RemoveLegacyInclusiveMinutesColumns")]
    public partial class RemoveLegacyInclusiveMinutesColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards every value stored in it, so running Down later cannot
            // restore those values.
            migrationBuilder.DropColumn(
                name: "IncludedMinutesUkLandline",
                table: "VoiceServiceProductTypes");

            migrationBuilder.DropColumn(
                name: "IncludedMinutesUkMobile",
                table: "VoiceServiceProductTypes");

            migrationBuilder.DropColumn(
                name: "InclusiveMinutesUkLandline",
                table: "PriceBookEntries");

            migrationBuilder.DropColumn(
                name: "InclusiveMinutesUkMobile",
                table: "PriceBookEntries");

            migrationBuilder.DropColumn(
                name: "UsedMinutesOverage",
                table: "ExtensionUsagePeriods");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The four recreated minute columns are nullable ints, so every existing row gets null
            // in them after a rollback.
            migrationBuilder.AddColumn<int>(
                name: "IncludedMinutesUkLandline",
                table: "VoiceServiceProductTypes",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "IncludedMinutesUkMobile",
                table: "VoiceServiceProductTypes",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InclusiveMinutesUkLandline",
                table: "PriceBookEntries",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InclusiveMinutesUkMobile",
                table: "PriceBookEntries",
                type: "int",
                nullable: true);

            // This column is non-nullable, so the default of 0 is needed for the add to succeed on
            // a table that already has rows; each of those rows then holds 0.
            migrationBuilder.AddColumn<int>(
                name: "UsedMinutesOverage",
                table: "ExtensionUsagePeriods",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
