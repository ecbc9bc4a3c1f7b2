/*
 * Undoes a schema change in Entity Framework Core by removing the receipt and pending-claim tables
 * and the six in-app purchase columns from RetailBrands, all within one Down step.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    public partial class RetailIapReceiptsClaimsAndBrandConfig : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every row stored in it, so rolling back loses that
            // data.
            migrationBuilder.DropTable(
                name: "RetailIapReceipts");

            migrationBuilder.DropTable(
                name: "RetailPendingClaims");

            // Each column is dropped in its own call, and all existing brand values in these
            // columns are discarded.
            migrationBuilder.DropColumn(
                name: "IapAppleEnvironment",
                table: "RetailBrands");

            migrationBuilder.DropColumn(
                name: "IapAppleIssuerId",
                table: "RetailBrands");

            migrationBuilder.DropColumn(
                name: "IapAppleKeyId",
                table: "RetailBrands");

            migrationBuilder.DropColumn(
                name: "IapApplePrivateKeySecretName",
                table: "RetailBrands");

            migrationBuilder.DropColumn(
                name: "IapGooglePackageName",
                table: "RetailBrands");

            migrationBuilder.DropColumn(
                name: "IapGoogleServiceAccountSecretName",
                table: "RetailBrands");
        }
    }
}
