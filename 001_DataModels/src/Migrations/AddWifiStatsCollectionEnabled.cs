/*
 * Adds a non-nullable boolean WifiStatsCollectionEnabled column to the NodeStatuses table through
 * Entity Framework Core, and Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260316115451_AddWifiStatsCollectionEnabled")]
    public partial class AddWifiStatsCollectionEnabled : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for the non-nullable bit column, so the default of false
            // leaves collection disabled for every NodeStatuses row already stored.
            migrationBuilder.AddColumn<bool>(
                name: "WifiStatsCollectionEnabled",
                table: "NodeStatuses",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored flags, and reapplying Up resets all rows to
            // false.
            migrationBuilder.DropColumn(
                name: "WifiStatsCollectionEnabled",
                table: "NodeStatuses");
        }
    }
}
