/*
 * Reverses the payment-provider schema change. It re-adds the per-brand Stripe columns on
 * RetailBrands, fills them from the payment config table, then drops that table and the
 * provider-specific columns and renames the customer id column back. The columns must be added
 * before the copy, and the copy must run before the table drop because it reads from that table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    public partial class RetailPaymentProviderDrivers : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "StripeConnectAccountId",
                table: "RetailBrands",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true);

            // The column is non-nullable with default 0, so existing rows get 0, and brands
            // without a matching config row keep 0 after the backfill.
            migrationBuilder.AddColumn<int>(
                name: "StripeMode",
                table: "RetailBrands",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "StripePublishableKey",
                table: "RetailBrands",
                type: "nvarchar(120)",
                maxLength: 120,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "StripeSecretKeyName",
                table: "RetailBrands",
                type: "nvarchar(128)",
                maxLength: 128,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "StripeWebhookSecretName",
                table: "RetailBrands",
                type: "nvarchar(128)",
                maxLength: 128,
                nullable: true);

            // Only active config rows with Provider 0 are copied. Mode 2 stays 2, and any other
            // Mode, including null, becomes 1.
            migrationBuilder.Sql(@"UPDATE b
SET b.[StripeMode] = CASE c.[Mode] WHEN 2 THEN 2 ELSE 1 END,
    b.[StripePublishableKey]     = c.[PublishableKey],
    b.[StripeSecretKeyName]      = c.[SecretKeyName],
    b.[StripeWebhookSecretName]  = c.[WebhookSecretName],
    b.[StripeConnectAccountId]   = c.[AccountReference]
FROM [RetailBrands] b
INNER JOIN [RetailBrandPaymentConfigs] c
    ON c.[RetailBrandId] = b.[Id] AND c.[Provider] = 0 AND c.[IsActive] = 1;");

            // Config rows the update did not copy, such as inactive rows or other providers, are
            // lost here.
            migrationBuilder.DropTable(
                name: "RetailBrandPaymentConfigs");

            migrationBuilder.DropColumn(
                name: "ProviderMandateId",
                table: "RetailSubscriptions");

            migrationBuilder.DropColumn(
                name: "CheckoutContextJson",
                table: "RetailCheckoutAttempts");

            // A rename, unlike drop and re-add, keeps the stored customer id values.
            migrationBuilder.RenameColumn(
                name: "ProviderCustomerId",
                table: "RetailCustomers",
                newName: "StripeCustomerId");
        }
    }
}
