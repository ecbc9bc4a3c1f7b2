/*
 * Reverts the CPE router schema change on AcsDevices by dropping the router link and the
 * CpeRouters table, turning CpeRouterId back into BroadbandLineId and re-adding OrganisationId. It
 * then rebuilds the indexes and foreign keys for both columns, removing constraints before tables
 * and adding columns before their keys.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddCpeRouterEntity : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key that references CpeRouters goes first; otherwise dropping that table would
            // be blocked.
            migrationBuilder.DropForeignKey(
                name: "FK_AcsDevices_CpeRouters_CpeRouterId",
                table: "AcsDevices");

            migrationBuilder.DropTable(
                name: "CpeRouters");

            migrationBuilder.DropIndex(
                name: "IX_AcsDevices_CpeRouterId",
                table: "AcsDevices");

            // Renaming keeps the stored values, so each row's router id becomes its broadband line
            // id.
            migrationBuilder.RenameColumn(
                name: "CpeRouterId",
                table: "AcsDevices",
                newName: "BroadbandLineId");

            // Existing rows need a default because the column is non-nullable.
            migrationBuilder.AddColumn<Guid>(
                name: "OrganisationId",
                table: "AcsDevices",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            migrationBuilder.CreateIndex(
                name: "IX_AcsDevices_BroadbandLineId",
                table: "AcsDevices",
                column: "BroadbandLineId");

            migrationBuilder.CreateIndex(
                name: "IX_AcsDevices_OrganisationId",
                table: "AcsDevices",
                column: "OrganisationId");

            // Restrict blocks deleting a broadband line while devices still reference it.
            migrationBuilder.AddForeignKey(
                name: "FK_AcsDevices_BroadbandLines_BroadbandLineId",
                table: "AcsDevices",
                column: "BroadbandLineId",
                principalTable: "BroadbandLines",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Organisations referenced by devices likewise cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_AcsDevices_Organisations_OrganisationId",
                table: "AcsDevices",
                column: "OrganisationId",
                principalTable: "Organisations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
