/*
 * Reverts the network appliance licensing schema by dropping its six tables, then shrinking the
 * Service table's Discriminator column from 34 back to 21 characters.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddNetworkApplianceLicensing : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "NetworkApplianceActivationTokens");

            migrationBuilder.DropTable(
                name: "NetworkApplianceFingerprintChanges");

            migrationBuilder.DropTable(
                name: "NetworkApplianceLeaseIssuances");

            migrationBuilder.DropTable(
                name: "NetworkApplianceTelemetrySamples");

            migrationBuilder.DropTable(
                name: "NetworkApplianceInstances");

            migrationBuilder.DropTable(
                name: "NetworkApplianceLicences");

            // The column stays non-nullable. SQL Server rejects narrowing a column while any
            // existing value is longer than the new limit, so every Service row's Discriminator
            // must fit in 21 characters before this step runs.
            migrationBuilder.AlterColumn<string>(
                name: "Discriminator",
                table: "Service",
                type: "nvarchar(21)",
                maxLength: 21,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(34)",
                oldMaxLength: 34);
        }
    }
}
