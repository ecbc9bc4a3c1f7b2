/*
 * Schema migration that adds a nullable GoogleAnalyticsId text column to the RetailBrand table
 * when applied, and removes it again when rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [MigrationAttribute("20260726092245_RetailBrandGoogleAnalyticsId")]
    public partial class RetailBrandGoogleAnalyticsId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table get NULL and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "GoogleAnalyticsId",
                table: "RetailBrand",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any IDs stored in the column.
            migrationBuilder.DropColumn(
                name: "GoogleAnalyticsId",
                table: "RetailBrand");
        }
    }
}
