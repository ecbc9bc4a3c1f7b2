using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260224102802_AddDualLogoSupport")]
    public partial class AddDualLogoSupport : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_ServiceProductTypes_Sku",
                table: "ServiceProductTypes");

            migrationBuilder.RenameColumn(
                name: "BrandingLogoPath",
                table: "Organisations",
                newName: "BrandingLogoLightPath");

            migrationBuilder.AddColumn<string>(
                name: "BrandingLogoDarkPath",
                table: "Organisations",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            migrationBuilder.CreateIndex(
                name: "IX_Organisation_CustomPortalDomain_WhiteLabel",
                table: "Organisations",
                column: "CustomPortalDomain",
                unique: true,
                filter: "[CanWhiteLabel] = 1 AND [CustomPortalDomain] IS NOT NULL AND [IsDeleted] = 0");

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

            migrationBuilder.DropIndex(
                name: "IX_Organisation_CustomPortalDomain_WhiteLabel",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "BrandingLogoDarkPath",
                table: "Organisations");

            migrationBuilder.RenameColumn(
                name: "BrandingLogoLightPath",
                table: "Organisations",
                newName: "BrandingLogoPath");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProductTypes_Sku",
                table: "ServiceProductTypes",
                column: "Sku",
                unique: true);
        }
    }
}
