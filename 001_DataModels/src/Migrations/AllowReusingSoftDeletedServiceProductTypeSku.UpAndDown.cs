/*
 * Up swaps the unique index on ServiceProductTypes.Sku for one that only covers rows with
 * IsDeleted equal to 0, so soft-deleted rows stop blocking reuse of their Sku. Down restores the
 * unfiltered unique index.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(SqlDbContext))]
    [Migration("20260223155101_AllowReusingSoftDeletedServiceProductTypeSku")]
    public partial class AllowReusingSoftDeletedServiceProductTypeSku : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old index is dropped first because the new one reuses its name.
            migrationBuilder.DropIndex(
                name: "IX_ServiceProductTypes_Sku",
                table: "ServiceProductTypes");

            // A row with Sku "A" and IsDeleted 1 is outside the filter, so a live "A" can be
            // inserted; two live "A" rows still conflict.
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

            // This fails if a deleted row and a live row share a Sku after Up ran.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceProductTypes_Sku",
                table: "ServiceProductTypes",
                column: "Sku",
                unique: true);
        }
    }
}
