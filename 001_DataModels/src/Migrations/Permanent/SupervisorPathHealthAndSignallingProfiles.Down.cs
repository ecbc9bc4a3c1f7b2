/*
 * Removes the signalling-profile and supervisor path tables, plus the SignallingProfileId column,
 * its index and its foreign key from SupervisorDevices, when this migration is rolled back.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    public partial class SupervisorPathHealthAndSignallingProfiles : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first because SupervisorDevices still references
            // SignallingProfiles, so dropping that table while the constraint exists would fail.
            migrationBuilder.DropForeignKey(
                name: "FK_SupervisorDevices_SignallingProfiles_SignallingProfileId",
                table: "SupervisorDevices");

            migrationBuilder.DropTable(
                name: "SignallingProfiles");

            migrationBuilder.DropTable(
                name: "SupervisorDevicePaths");

            migrationBuilder.DropTable(
                name: "SupervisorPathHistories");

            migrationBuilder.DropTable(
                name: "SupervisorPathStates");

            // The index on SignallingProfileId is dropped before the column it covers.
            migrationBuilder.DropIndex(
                name: "IX_SupervisorDevices_SignallingProfileId",
                table: "SupervisorDevices");

            migrationBuilder.DropColumn(
                name: "SignallingProfileId",
                table: "SupervisorDevices");
        }
    }
}
