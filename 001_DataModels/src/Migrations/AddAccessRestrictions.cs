/*
 * Reverses the access-restriction schema change by unwinding it in dependency order. It removes
 * the addon foreign key and five addon and restriction tables. It then takes the AddonId index, a
 * check constraint and the AddonId column off PriceBookEntries. Last, it makes
 * ServiceProductTypeId required again.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    public partial class AddAccessRestrictions : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first, so no constraint on PriceBookEntries still refers
            // to Addons when that table is dropped below.
            migrationBuilder.DropForeignKey(
                name: "FK_PriceBookEntries_Addons_AddonId",
                table: "PriceBookEntries");

            migrationBuilder.DropTable(
                name: "AddonAvailabilities");

            migrationBuilder.DropTable(
                name: "OrganisationAccessRestrictionCleanupLogs");

            migrationBuilder.DropTable(
                name: "ServiceAddons");

            migrationBuilder.DropTable(
                name: "OrganisationAccessRestrictions");

            migrationBuilder.DropTable(
                name: "Addons");

            // SQL Server refuses to drop a column that an index still covers, so
            // IX_PriceBookEntries_AddonId goes before the AddonId column.
            migrationBuilder.DropIndex(
                name: "IX_PriceBookEntries_AddonId",
                table: "PriceBookEntries");

            migrationBuilder.DropCheckConstraint(
                name: "CK_PriceBookEntries_ServiceProductOrAddon",
                table: "PriceBookEntries");

            migrationBuilder.DropColumn(
                name: "AddonId",
                table: "PriceBookEntries");

            // Makes ServiceProductTypeId non-nullable again and gives it a default value.
            migrationBuilder.AlterColumn<Guid>(
                name: "ServiceProductTypeId",
                table: "PriceBookEntries",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);
        }
    }
}
