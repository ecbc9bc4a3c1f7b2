/*
 * Reverses the SSO provider integration schema change by removing the two SSO tables and the user
 * flag column, then returning the membership table to its singular name with its key, indexes and
 * foreign keys renamed to match. Constraints on the membership table are dropped before the rename
 * and rebuilt after it, so each constraint name ends up matching the singular table name.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddSsoProviderIntegration : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys are dropped first because their names carry the plural table name;
            // they are recreated under singular names at the end.
            migrationBuilder.DropForeignKey(
                name: "FK_UserOrganisationMemberships_AspNetUsers_UserId",
                table: "UserOrganisationMemberships");

            migrationBuilder.DropForeignKey(
                name: "FK_UserOrganisationMemberships_Organisations_OrganisationId",
                table: "UserOrganisationMemberships");

            migrationBuilder.DropTable(
                name: "SsoGroupMappings");

            migrationBuilder.DropTable(
                name: "SsoProviderIntegrations");

            // The primary key is dropped here and re-added after the rename so that its name
            // matches the renamed table.
            migrationBuilder.DropPrimaryKey(
                name: "PK_UserOrganisationMemberships",
                table: "UserOrganisationMemberships");

            // Dropping this column discards any per-user provisioning flag values stored in it.
            migrationBuilder.DropColumn(
                name: "IsSsoProvisionedUser",
                table: "AspNetUsers");

            migrationBuilder.RenameTable(
                name: "UserOrganisationMemberships",
                newName: "UserOrganisationMembership");

            // These index renames refer to the singular table name, since the table rename has
            // already run.
            migrationBuilder.RenameIndex(
                name: "IX_UserOrganisationMemberships_UserId",
                table: "UserOrganisationMembership",
                newName: "IX_UserOrganisationMembership_UserId");

            migrationBuilder.RenameIndex(
                name: "IX_UserOrganisationMemberships_OrganisationId",
                table: "UserOrganisationMembership",
                newName: "IX_UserOrganisationMembership_OrganisationId");

            migrationBuilder.AddPrimaryKey(
                name: "PK_UserOrganisationMembership",
                table: "UserOrganisationMembership",
                column: "Id");

            // With Restrict, a user or organisation row cannot be deleted while a membership row
            // still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_UserOrganisationMembership_AspNetUsers_UserId",
                table: "UserOrganisationMembership",
                column: "UserId",
                principalTable: "AspNetUsers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_UserOrganisationMembership_Organisations_OrganisationId",
                table: "UserOrganisationMembership",
                column: "OrganisationId",
                principalTable: "Organisations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
