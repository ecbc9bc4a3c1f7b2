/*
 * Undoes a schema change by dropping the FunctionAppServers and FunctionApps tables, then removing
 * the ApiKey, ApiPort, OrchestratorApiUrl and UseHttps columns from ServerRoles.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddFunctionOrchestratorSupport : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "FunctionAppServers");

            migrationBuilder.DropTable(
                name: "FunctionApps");

            // Dropping these columns discards the values they hold in every ServerRoles row, and
            // those values cannot be brought back by this migration.
            migrationBuilder.DropColumn(
                name: "ApiKey",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "ApiPort",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "OrchestratorApiUrl",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "UseHttps",
                table: "ServerRoles");
        }
    }
}
