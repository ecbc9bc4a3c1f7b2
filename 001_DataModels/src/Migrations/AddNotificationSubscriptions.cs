/*
 * Reverts a database schema change with Entity Framework Core: Down drops three tables and removes
 * the BrandingPortalBaseUrl column from Organisations, discarding any data they hold.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddNotificationSubscriptions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "EthernetCircuitPricings");

            migrationBuilder.DropTable(
                name: "NotificationSubscriptions");

            migrationBuilder.DropTable(
                name: "EthernetLines");

            // Removing this column discards its stored value on every Organisations row.
            migrationBuilder.DropColumn(
                name: "BrandingPortalBaseUrl",
                table: "Organisations");
        }
    }
}
