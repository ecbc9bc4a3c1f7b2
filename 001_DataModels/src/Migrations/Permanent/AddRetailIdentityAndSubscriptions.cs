/*
 * Reverses this schema migration through Entity Framework Core's Down step. It drops ten retail
 * tables, then removes eleven columns from RetailBrands while keeping that table and its other
 * columns. Rows in the dropped tables and values in the dropped columns are lost when this runs.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent;

/// <inheritdoc />
public partial class AddRetailIdentityAndSubscriptions : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // A relational database will not drop a table that another table still references by
        // foreign key, so any table that points at another must be dropped before the table it
        // points to.
        migrationBuilder.DropTable(
            name: "RetailCheckoutAttempts");

        migrationBuilder.DropTable(
            name: "RetailCustomerCredentials");

        migrationBuilder.DropTable(
            name: "RetailPasskeyCredentials");

        migrationBuilder.DropTable(
            name: "RetailRefreshTokens");

        migrationBuilder.DropTable(
            name: "RetailSsoIdentities");

        migrationBuilder.DropTable(
            name: "RetailVoucherUsages");

        migrationBuilder.DropTable(
            name: "RetailWebhookLogs");

        // Subscriptions, customers and vouchers go last, after the tables named for their usages,
        // credentials, tokens and attempts.
        migrationBuilder.DropTable(
            name: "RetailSubscriptions");

        migrationBuilder.DropTable(
            name: "RetailCustomers");

        migrationBuilder.DropTable(
            name: "RetailVouchers");

        // The column drops work on a table that survives, so their order among themselves does not
        // matter.
        migrationBuilder.DropColumn(
            name: "AndroidPlayStoreUrl",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "EmailFromAddress",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "EmailFromName",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "IosAppStoreUrl",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "MobileAppMode",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "StripeConnectAccountId",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "StripeMode",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "StripePublishableKey",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "StripeSecretKeyName",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "StripeWebhookSecretName",
            table: "RetailBrands");

        migrationBuilder.DropColumn(
            name: "SupportEmail",
            table: "RetailBrands");
    }
}
