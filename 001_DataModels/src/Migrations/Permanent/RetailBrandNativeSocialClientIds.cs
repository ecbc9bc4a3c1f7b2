/*
 * Adds two optional string columns for client identifiers to the RetailBrandSettings table when
 * the migration is applied, and drops the same two columns when it is rolled back. Up and Down
 * mirror each other, so rolling back restores the table's earlier shape.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260725212640_RetailBrandNativeSocialClientIds")]
    public partial class RetailBrandNativeSocialClientIds : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing settings rows simply get NULL and no default
            // value is needed.
            migrationBuilder.AddColumn<string>(
                name: "AppleClientId",
                table: "RetailBrandSettings",
                type: "nvarchar(max)",
                maxLength: 2048,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "GoogleNativeClientId",
                table: "RetailBrandSettings",
                type: "nvarchar(max)",
                maxLength: 2048,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any identifiers stored in them. Running Up again
            // recreates them empty.
            migrationBuilder.DropColumn(
                name: "AppleClientId",
                table: "RetailBrandSettings");

            migrationBuilder.DropColumn(
                name: "GoogleNativeClientId",
                table: "RetailBrandSettings");
        }
    }
}
