/*
 * Reverses a schema change: it drops three SIM-related tables, removes the AppliesTo column from
 * OrganisationAccessRestrictions, and restores the nullable RestrictedAccessProfileId column with
 * its index, check constraint and foreign key. The column is added before the index, constraint
 * and key, which all refer to it.
 */
using System;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    public partial class SimProductsAndOrderItemsWithAccessRestrictionUpdates : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "OrderItemSims");

            migrationBuilder.DropTable(
                name: "SimServiceProductTypes");

            migrationBuilder.DropTable(
                name: "SimNetworkCoverageProfiles");

            migrationBuilder.DropColumn(
                name: "AppliesTo",
                table: "OrganisationAccessRestrictions");

            // Nullable, so existing rows can take the new column without supplying a value.
            migrationBuilder.AddColumn<Guid>(
                name: "RestrictedAccessProfileId",
                table: "OrganisationAccessRestrictions",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AccessRestrictions_ProfileId",
                table: "OrganisationAccessRestrictions",
                column: "RestrictedAccessProfileId");

            // Each row must match one shape: RestrictionType 1 names a role and no profile, and
            // RestrictionType 2 names a profile and no role. Any other RestrictionType value fails
            // the check.
            migrationBuilder.AddCheckConstraint(
                name: "CK_OrganisationAccessRestrictions_ValidRestriction",
                table: "OrganisationAccessRestrictions",
                sql: "(RestrictionType = 1 AND RestrictedRoleId IS NOT NULL AND RestrictedAccessProfileId IS NULL) OR (RestrictionType = 2 AND RestrictedRoleId IS NULL AND RestrictedAccessProfileId IS NOT NULL)");

            // With Restrict, an AccessProfiles row cannot be deleted while any restriction still
            // references it.
            migrationBuilder.AddForeignKey(
                name: "FK_OrganisationAccessRestrictions_AccessProfiles_RestrictedAccessProfileId",
                table: "OrganisationAccessRestrictions",
                column: "RestrictedAccessProfileId",
                principalTable: "AccessProfiles",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
