/*
 * Rolls back a schema change by removing the link from dashboard preferences to users and deleting
 * the CallMonitoringAudit table.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class UserDeletionCascadeAndValidation : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only the constraint goes, so the UserId column and its values stay.
            migrationBuilder.DropForeignKey(
                name: "FK_UserDashboardPreferences_AspNetUsers_UserId",
                table: "UserDashboardPreferences");

            // Any audit rows stored here are lost.
            migrationBuilder.DropTable(
                name: "CallMonitoringAudit");
        }
    }
}
