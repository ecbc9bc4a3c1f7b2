/*
 * Rolls the schema back in a fixed order: foreign keys first, then the three assignment and
 * membership tables, then indexes and columns, then renames that restore the single OrganisationId
 * link on Sites and SupervisorDevices, and finally new foreign keys on those columns. Each step
 * relies on the ones before it, so reordering them can leave a constraint or index pointing at a
 * column that is already gone or not yet renamed.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class SupervisorSitesAndDevices : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Constraints are removed first because the columns and indexes they use are dropped
            // or renamed below, and most providers refuse to drop a column still held by a foreign
            // key.
            migrationBuilder.DropForeignKey(
                name: "FK_Organisations_Organisations_PrimaryInstallerOrgId",
                table: "Organisations");

            migrationBuilder.DropForeignKey(
                name: "FK_Sites_Organisations_EndUserOrgId",
                table: "Sites");

            migrationBuilder.DropForeignKey(
                name: "FK_SupervisorDevices_AspNetUsers_CommissionedByUserId",
                table: "SupervisorDevices");

            migrationBuilder.DropForeignKey(
                name: "FK_SupervisorDevices_Organisations_ArcOrgId",
                table: "SupervisorDevices");

            migrationBuilder.DropForeignKey(
                name: "FK_SupervisorDevices_Organisations_InstallerOrgId",
                table: "SupervisorDevices");

            // Dropping these tables discards their rows; nothing here copies that data elsewhere.
            migrationBuilder.DropTable(
                name: "DeviceUserAssignments");

            migrationBuilder.DropTable(
                name: "InstallerSiteOverlays");

            migrationBuilder.DropTable(
                name: "SiteMemberships");

            // These indexes cover columns dropped below, so they go first; the InstallerOrgId
            // index is kept and renamed instead.
            migrationBuilder.DropIndex(
                name: "IX_SupervisorDevices_ArcOrgId",
                table: "SupervisorDevices");

            migrationBuilder.DropIndex(
                name: "IX_SupervisorDevices_CommissionedByUserId",
                table: "SupervisorDevices");

            migrationBuilder.DropIndex(
                name: "IX_Organisations_PrimaryInstallerOrgId",
                table: "Organisations");

            // The commissioning details and organisation role flags in these columns are discarded
            // on rollback.
            migrationBuilder.DropColumn(
                name: "ArcOrgId",
                table: "SupervisorDevices");

            migrationBuilder.DropColumn(
                name: "CommissionedAtUtc",
                table: "SupervisorDevices");

            migrationBuilder.DropColumn(
                name: "CommissionedByUserId",
                table: "SupervisorDevices");

            migrationBuilder.DropColumn(
                name: "AccessNotes",
                table: "Sites");

            migrationBuilder.DropColumn(
                name: "IsArc",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "IsEndUser",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "IsInstaller",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "PrimaryInstallerOrgId",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "PrimaryInstallerPinned",
                table: "Organisations");

            // Renaming rather than dropping keeps the installer organisation values, so each
            // device keeps its organisation link under OrganisationId; its index is renamed to
            // match.
            migrationBuilder.RenameColumn(
                name: "InstallerOrgId",
                table: "SupervisorDevices",
                newName: "OrganisationId");

            migrationBuilder.RenameIndex(
                name: "IX_SupervisorDevices_InstallerOrgId",
                table: "SupervisorDevices",
                newName: "IX_SupervisorDevices_OrganisationId");

            // Sites reuse EndUserOrgId as OrganisationId in the same way, and both of its indexes,
            // including the composite one with IsDeleted, are renamed to match.
            migrationBuilder.RenameColumn(
                name: "EndUserOrgId",
                table: "Sites",
                newName: "OrganisationId");

            migrationBuilder.RenameIndex(
                name: "IX_Sites_EndUserOrgId_IsDeleted",
                table: "Sites",
                newName: "IX_Sites_OrganisationId_IsDeleted");

            migrationBuilder.RenameIndex(
                name: "IX_Sites_EndUserOrgId",
                table: "Sites",
                newName: "IX_Sites_OrganisationId");

            // Foreign keys come back only after the renames because they name the OrganisationId
            // column; Restrict blocks deleting an organisation that a site still references.
            migrationBuilder.AddForeignKey(
                name: "FK_Sites_Organisations_OrganisationId",
                table: "Sites",
                column: "OrganisationId",
                principalTable: "Organisations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Devices get the same Restrict rule, replacing the installer foreign key dropped at
            // the start.
            migrationBuilder.AddForeignKey(
                name: "FK_SupervisorDevices_Organisations_OrganisationId",
                table: "SupervisorDevices",
                column: "OrganisationId",
                principalTable: "Organisations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
