/*
 * Undoes the trunk group and outbound routing schema by removing, in dependency order, the foreign
 * keys into TrunkGroups, five tables, the three indexes on trunk group columns, and the added
 * columns on PhoneSystems, Organisations, Carriers and CallingPoints. Each step assumes the one
 * before it has already run, so the calls must stay in this order.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddTrunkGroupsAndOutboundRouting : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_TrunkGroups_TrunkGroupId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_Organisations_TrunkGroups_DefaultTrunkGroupId",
                table: "Organisations");

            migrationBuilder.DropForeignKey(
                name: "FK_PhoneSystems_TrunkGroups_TrunkGroupId",
                table: "PhoneSystems");

            // The other four tables are dropped before TrunkGroups in case any of them still hold
            // foreign keys to it.
            migrationBuilder.DropTable(
                name: "DestinationBarringRules");

            migrationBuilder.DropTable(
                name: "OrganisationPermittedTrunkGroups");

            migrationBuilder.DropTable(
                name: "TrunkGroupMembers");

            migrationBuilder.DropTable(
                name: "CustomerSipTrunks");

            migrationBuilder.DropTable(
                name: "TrunkGroups");

            // Each index covers a column dropped further down, and many providers refuse to drop a
            // column while an index still uses it.
            migrationBuilder.DropIndex(
                name: "IX_PhoneSystems_TrunkGroupId",
                table: "PhoneSystems");

            migrationBuilder.DropIndex(
                name: "IX_Organisations_DefaultTrunkGroupId",
                table: "Organisations");

            migrationBuilder.DropIndex(
                name: "IX_CallingPoints_TrunkGroupId",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "TrunkGroupId",
                table: "PhoneSystems");

            migrationBuilder.DropColumn(
                name: "AllowChildOrgToCreateTrunkGroups",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "DefaultTrunkGroupId",
                table: "Organisations");

            // Dropping these five Carriers columns discards their stored values, so running Up
            // again brings the columns back without the data.
            migrationBuilder.DropColumn(
                name: "CliPresentationMode",
                table: "Carriers");

            migrationBuilder.DropColumn(
                name: "EstimatedCostPerMinute",
                table: "Carriers");

            migrationBuilder.DropColumn(
                name: "MaxConcurrentCalls",
                table: "Carriers");

            migrationBuilder.DropColumn(
                name: "QualityScore",
                table: "Carriers");

            migrationBuilder.DropColumn(
                name: "RoutingPriority",
                table: "Carriers");

            migrationBuilder.DropColumn(
                name: "TrunkGroupId",
                table: "CallingPoints");
        }
    }
}
