/*
 * Entity Framework Core migration that adds two non-nullable boolean flag columns,
 * CallMonitoringEnabled and OperatorConsoleEnabled, to the PhoneSystems table. Up creates both
 * columns and Down drops the same two, so rolling back restores the previous schema.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260728063702_OperatorConsoleFeatureFlags")]
    public partial class OperatorConsoleFeatureFlags : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills every existing PhoneSystems row, which a non-nullable column
            // needs when the table already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "CallMonitoringEnabled",
                table: "PhoneSystems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "OperatorConsoleEnabled",
                table: "PhoneSystems",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards their stored flag values, so running Up again
            // afterwards resets every row to false.
            migrationBuilder.DropColumn(
                name: "CallMonitoringEnabled",
                table: "PhoneSystems");

            migrationBuilder.DropColumn(
                name: "OperatorConsoleEnabled",
                table: "PhoneSystems");
        }
    }
}
