/*
 * Reverts this migration's schema changes by dropping eleven Acs tables and then removing four
 * ACS-related columns from ServerRoles. Only Down is defined in this part of the class, and it
 * runs as a single sequence of migrationBuilder operations.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddAcsTr069Entities : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped one by one in this order; if a table is still referenced by a
            // foreign key from another remaining table, its drop fails, so keep that in mind when
            // reordering.
            migrationBuilder.DropTable(
                name: "AcsActionLogs");

            migrationBuilder.DropTable(
                name: "AcsConfigTemplateEntries");

            migrationBuilder.DropTable(
                name: "AcsDeviceConfigOverrides");

            migrationBuilder.DropTable(
                name: "AcsManufacturerOuis");

            migrationBuilder.DropTable(
                name: "AcsParameterMappings");

            migrationBuilder.DropTable(
                name: "AcsVoicePorts");

            migrationBuilder.DropTable(
                name: "AcsFirmwares");

            migrationBuilder.DropTable(
                name: "AcsDevices");

            migrationBuilder.DropTable(
                name: "AcsConfigTemplates");

            migrationBuilder.DropTable(
                name: "AcsDeviceProfiles");

            migrationBuilder.DropTable(
                name: "AcsManufacturers");

            // Column removal follows the table drops, and any values stored in these four
            // ServerRoles columns are lost on downgrade.
            migrationBuilder.DropColumn(
                name: "AcsServerRole_ApiPort",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "AcsServerRole_UseHttps",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "CwmpPort",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "PublicAcsUrl",
                table: "ServerRoles");
        }
    }
}
