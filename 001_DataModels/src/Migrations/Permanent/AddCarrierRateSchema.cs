/*
 * Rolls back a schema migration by dropping four tables in a fixed order: carrier rate entries,
 * destination group mappings, carrier rate sheets, then destination groups.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    public partial class AddCarrierRateSchema : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // If any of these tables references another, the referencing table has to be dropped
            // first, so keep that rule in mind when reordering or adding drops.
            migrationBuilder.DropTable(
                name: "CarrierRateEntries");

            migrationBuilder.DropTable(
                name: "DestinationGroupMappings");

            migrationBuilder.DropTable(
                name: "CarrierRateSheets");

            migrationBuilder.DropTable(
                name: "DestinationGroups");
        }
    }
}
