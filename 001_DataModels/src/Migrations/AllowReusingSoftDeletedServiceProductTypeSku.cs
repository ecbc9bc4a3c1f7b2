/*
 * Swaps the unique index on ServiceProductTypes.Sku for one that only counts rows with IsDeleted
 * 0, so soft-deleted rows no longer block reuse of their Sku; Down restores the plain unique
 * index.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260223155101_AllowReusingSoftDeletedServiceProductTypeSku")]
    public partial class AllowReusingSoftDeletedServiceProductTypeSku : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_ServiceProductTypes_Sku",
                table: "ServiceProductTypes");

            // Example: one deleted and one live row both with Sku "A" now pass, while two live "A"
            // rows still fail.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceProductTypes_Sku",
                table: "ServiceProductTypes",
                column: "Sku",
                unique: true,
                filter: "[IsDeleted] = 0");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_ServiceProductTypes_Sku",
                table: "ServiceProductTypes");

            // Recreating the unfiltered index fails if deleted and live rows by then share a Sku.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceProductTypes_Sku",
                table: "ServiceProductTypes",
                column: "Sku",
                unique: true);
        }
    }
}
