/*
 * Adds a composite index on Articles over VendorId, BrandId and SalesCategoryId when applied, and
 * drops it by name on rollback.
 */
#region

using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#endregion

namespace DataModels.Migrations.Permanent;

/// <inheritdoc />
[DbContextAttribute(typeof(SqlDbContext))]
[Migration("20260521110450_AddCarrierRateSchema")]
public partial class AddCarrierRateSchema : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Column order sets which filters the index can seek on: a leading prefix such as VendorId
        // alone, or VendorId then BrandId.
        migrationBuilder.CreateIndex(
            "IX_Articles_Brand_SalesCategory",
            "Articles",
            ["VendorId", "BrandId", "SalesCategoryId"]);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The name must match the one created in Up, or rollback cannot find the index.
        migrationBuilder.DropIndex(
            "IX_Articles_Brand_SalesCategory",
            "Articles");
    }
}
