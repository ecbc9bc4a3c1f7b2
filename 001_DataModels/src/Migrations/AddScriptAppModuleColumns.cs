/*
 * Reverts a schema change that linked system modules to script app tables. The Down step removes
 * the two script app tables and the SystemModules columns, indexes and foreign keys tied to them,
 * in an order where each constraint is gone before the thing it depends on.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddScriptAppModuleColumns : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys go first, because the referenced tables can't be dropped while
            // SystemModules still points at them.
            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_CustomerScriptApps_CustomerScriptAppId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_PlatformScriptApps_PlatformScriptAppId",
                table: "SystemModules");

            migrationBuilder.DropTable(
                name: "CustomerScriptApps");

            migrationBuilder.DropTable(
                name: "PlatformScriptApps");

            // Indexes on the two script app id columns are removed before those columns are
            // dropped.
            migrationBuilder.DropIndex(
                name: "IX_SystemModules_CustomerScriptAppId",
                table: "SystemModules");

            migrationBuilder.DropIndex(
                name: "IX_SystemModules_PlatformScriptAppId",
                table: "SystemModules");

            // Dropping the columns last leaves SystemModules with none of the script app fields.
            migrationBuilder.DropColumn(
                name: "ConfigurationJson",
                table: "SystemModules");

            migrationBuilder.DropColumn(
                name: "CustomerScriptAppId",
                table: "SystemModules");

            migrationBuilder.DropColumn(
                name: "EnableDetailedLogging",
                table: "SystemModules");

            migrationBuilder.DropColumn(
                name: "OutputNodesJson",
                table: "SystemModules");

            migrationBuilder.DropColumn(
                name: "PlatformScriptAppId",
                table: "SystemModules");

            migrationBuilder.DropColumn(
                name: "TimeoutSeconds",
                table: "SystemModules");
        }
    }
}
