/*
 * Moves each brand's payment settings out of Stripe-specific columns on RetailBrands into a new
 * RetailBrandPaymentConfigs table, which holds one row per brand and provider. It also gives
 * customer, subscription and checkout data provider-neutral columns. Up runs in a fixed order:
 * column changes, table creation, a SQL copy of existing brand settings, indexes, then dropping
 * the old brand columns. The copy reads those columns, so it has to run before they are dropped.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260727154510_RetailPaymentProviderDrivers")]
    /// <inheritdoc />
    public partial class RetailPaymentProviderDrivers : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renaming, rather than dropping and adding, keeps each customer's stored identifier
            // under the provider-neutral name.
            migrationBuilder.RenameColumn(
                name: "StripeCustomerId",
                table: "RetailCustomers",
                newName: "ProviderCustomerId");

            // Nullable, so existing subscriptions take the new column without a default value.
            migrationBuilder.AddColumn<string>(
                name: "ProviderMandateId",
                table: "RetailSubscriptions",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            // No length cap, and nullable, so existing checkout attempts keep NULL here.
            migrationBuilder.AddColumn<string>(
                name: "CheckoutContextJson",
                table: "RetailCheckoutAttempts",
                type: "nvarchar(max)",
                nullable: true);

            // Holds the settings that were previously stored as Stripe columns on RetailBrands,
            // now split out per brand and provider.
            migrationBuilder.CreateTable(
                name: "RetailBrandPaymentConfigs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    RetailBrandId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Provider = table.Column<int>(type: "int", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Mode = table.Column<int>(type: "int", nullable: false),
                    PublishableKey = table.Column<string>(type: "nvarchar(120)", maxLength: 120, nullable: true),
                    SecretKeyName = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    WebhookSecretName = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    AccountReference = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    ConfigJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsSandbox = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Id has no database default, so the copy below supplies NEWID() for each row.
                    table.PrimaryKey("PK_RetailBrandPaymentConfigs", x => x.Id);
                    // Cascade means deleting a brand also deletes all of its payment config rows.
                    table.ForeignKey(
                        name: "FK_RetailBrandPaymentConfigs_RetailBrands_RetailBrandId",
                        column: x => x.RetailBrandId,
                        principalTable: "RetailBrands",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Copies each brand's Stripe settings into one active config row, and skips brands
            // whose StripeMode is 0. Mode is mapped case by case: a StripeMode of 2 stays 2, and
            // any other nonzero value, for example 1 or 3, becomes 1. CreatedBy is left NULL.
            migrationBuilder.Sql(
                @"INSERT INTO [RetailBrandPaymentConfigs]
    ([Id], [RetailBrandId], [Provider], [IsActive], [Mode],
     [PublishableKey], [SecretKeyName], [WebhookSecretName], [AccountReference],
     [ConfigJson], [IsSandbox], [CreatedAtUtc])
SELECT
    NEWID(),
    b.[Id],
    0,                              -- RetailPaymentProvider.Stripe
    1,                              -- the brand's active provider
    CASE b.[StripeMode] WHEN 2 THEN 2 ELSE 1 END,
    b.[StripePublishableKey],
    b.[StripeSecretKeyName],
    b.[StripeWebhookSecretName],
    b.[StripeConnectAccountId],
    NULL,
    0,                              -- live credentials; sandbox is opt-in
    GETUTCDATE()
FROM [RetailBrands] b
WHERE b.[StripeMode] <> 0;");

            // A brand may have several config rows, but only one with IsActive = 1, because
            // inactive rows fall outside this filter. The copy above creates a single active row
            // per brand, so it satisfies the index.
            migrationBuilder.CreateIndex(
                name: "IX_RetailBrandPaymentConfigs_OneActivePerBrand",
                table: "RetailBrandPaymentConfigs",
                column: "RetailBrandId",
                unique: true,
                filter: "[IsActive] = 1");

            // Each brand has at most one row per provider, whether that row is active or not.
            migrationBuilder.CreateIndex(
                name: "IX_RetailBrandPaymentConfigs_RetailBrandId_Provider",
                table: "RetailBrandPaymentConfigs",
                columns: new[] { "RetailBrandId", "Provider" },
                unique: true);

            // After these drops, the old brand values exist only in the rows copied above.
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

            // This is the last source column that the copy reads.
            migrationBuilder.DropColumn(
                name: "StripeWebhookSecretName",
                table: "RetailBrands");
        }
    }
}
