/*
 * Adds fixed reference rows with raw SQL and removes them again on rollback. Up runs four guarded
 * batches: three bearer products, each written to ServiceProductTypes and then to
 * ConnectivityServiceProductTypes under the same Id, followed by one RateCards row. Each guard
 * checks only one table, so a partly present product or rate card is skipped rather than
 * completed. Down deletes by the same literal Ids in the reverse order. Every batch passes
 * suppressTransaction false, so it runs inside the migration's transaction.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <summary>
    /// Seeds the three Ethernet DIA bearer products (100M, 1G, 10G) and the "Ethernet DIA Addons"
    /// PriceBook in the reference data plane. Idempotent — safe to run against a database that
    /// already has the rows.
    /// </summary>
    [DbContextAttribute(typeof(SqlDbContext))]
    [Migration("20260318120848_SeedEthernetDiaProductsAndAddonPriceBook")]
    public partial class SeedEthernetDiaProductsAndAddonPriceBook : Migration
    {
        // Stable IDs
        private const string EthDia100Id  = "A0000001-0001-0001-0001-000000000001";
        /// <summary>
        /// The SQL below does not read these constants and repeats the Ids as literals, so changing
        /// an Id means editing the matching strings in both Up and Down.
        /// </summary>
        private const string EthDia1000Id = "A0000001-0001-0001-0001-000000000002";
        private const string EthDia10000Id = "A0000001-0001-0001-0001-000000000003";
        private const string AddonPriceBookId = "A0000001-0001-0001-0001-000000000004";

        /// <summary>
        /// The guard in each batch tests only the ServiceProductTypes row. If that row exists but
        /// its ConnectivityServiceProductTypes row does not, the batch inserts nothing. The three
        /// product batches differ only in Id, Sku, name, description and the EthernetBearer value:
        /// 100, 1000 and 10000.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ── Service product types ──────────────────────────────────────────
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM ServiceProductTypes WHERE Id = 'A0000001-0001-0001-0001-000000000001')
                BEGIN
                    INSERT INTO ServiceProductTypes (Id, Sku, Name, Description, ProductArea, IsActive, CreatedAtUtc, IsDeleted, OrganisationId, ParentServiceProductTypeId)
                    VALUES ('A0000001-0001-0001-0001-000000000001', 'ETH-DIA-100', 'Ethernet DIA 100M', 'Generic Ethernet DIA 100 Mbps bearer product', 2, 1, GETUTCDATE(), 0, NULL, NULL);

                    INSERT INTO ConnectivityServiceProductTypes (Id, ServiceAssetType, Technology, EthernetBearer, UpstreamMbps, DownstreamMbps, IncludesRouter, StaticIpAddresses)
                    VALUES ('A0000001-0001-0001-0001-000000000001', 101, 3, 100, NULL, NULL, 0, NULL);
                END
            ", suppressTransaction: false);

            // Same shape as the 100M batch with bearer 1000. The base row is inserted before the
            // connectivity row that reuses its Id.
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM ServiceProductTypes WHERE Id = 'A0000001-0001-0001-0001-000000000002')
                BEGIN
                    INSERT INTO ServiceProductTypes (Id, Sku, Name, Description, ProductArea, IsActive, CreatedAtUtc, IsDeleted, OrganisationId, ParentServiceProductTypeId)
                    VALUES ('A0000001-0001-0001-0001-000000000002', 'ETH-DIA-1000', 'Ethernet DIA 1G', 'Generic Ethernet DIA 1 Gbps bearer product', 2, 1, GETUTCDATE(), 0, NULL, NULL);

                    INSERT INTO ConnectivityServiceProductTypes (Id, ServiceAssetType, Technology, EthernetBearer, UpstreamMbps, DownstreamMbps, IncludesRouter, StaticIpAddresses)
                    VALUES ('A0000001-0001-0001-0001-000000000002', 101, 3, 1000, NULL, NULL, 0, NULL);
                END
            ", suppressTransaction: false);

            // The 10G batch follows the same pattern with bearer 10000. The unexplained numeric
            // codes are identical across all three products.
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM ServiceProductTypes WHERE Id = 'A0000001-0001-0001-0001-000000000003')
                BEGIN
                    INSERT INTO ServiceProductTypes (Id, Sku, Name, Description, ProductArea, IsActive, CreatedAtUtc, IsDeleted, OrganisationId, ParentServiceProductTypeId)
                    VALUES ('A0000001-0001-0001-0001-000000000003', 'ETH-DIA-10000', 'Ethernet DIA 10G', 'Generic Ethernet DIA 10 Gbps bearer product', 2, 1, GETUTCDATE(), 0, NULL, NULL);

                    INSERT INTO ConnectivityServiceProductTypes (Id, ServiceAssetType, Technology, EthernetBearer, UpstreamMbps, DownstreamMbps, IncludesRouter, StaticIpAddresses)
                    VALUES ('A0000001-0001-0001-0001-000000000003', 101, 3, 10000, NULL, NULL, 0, NULL);
                END
            ", suppressTransaction: false);

            // ── Price book: Ethernet DIA Addons ────────────────────────────────
            // OrganisationId = the seeded owner org (00000000-0000-0000-0000-000000000001),
            // or the earliest-created org if that one doesn't exist.
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM RateCards WHERE Id = 'A0000001-0001-0001-0001-000000000004')
                BEGIN
                    DECLARE @OwnerOrgId UNIQUEIDENTIFIER = '00000000-0000-0000-0000-000000000001';

                    IF NOT EXISTS (SELECT 1 FROM Organisations WHERE Id = @OwnerOrgId)
                    BEGIN
                        SELECT TOP 1 @OwnerOrgId = Id FROM Organisations ORDER BY CreatedAtUtc;
                    END

                    INSERT INTO RateCards (Id, Name, Reference, IsDeleted, CreatedAtUtc, CreatedByUserId, ModifiedAtUtc, ModifiedByUserId, DeletedAtUtc, Discriminator, IsActive, OrganisationId, ProductArea)
                    VALUES ('A0000001-0001-0001-0001-000000000004', 'Ethernet DIA Addons', 'ETH-DIA-ADDONS', 0, GETUTCDATE(), NULL, NULL, NULL, NULL, 'PriceBook', 1, @OwnerOrgId, 2);
                END
            ", suppressTransaction: false);
        }

        /// <summary>
        /// Unlike Up, these deletes have no existence checks. A DELETE that matches nothing affects
        /// zero rows, so rolling back after a partial seed still completes.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The rate card goes first, reversing Up, where it was inserted last. It is matched
            // only by Id, not by Discriminator or organisation.
            migrationBuilder.Sql(@"DELETE FROM RateCards WHERE Id = 'A0000001-0001-0001-0001-000000000004';", suppressTransaction: false);

            // Connectivity rows are removed before the ServiceProductTypes rows they share Ids
            // with, mirroring the insert order in reverse.
            migrationBuilder.Sql(@"
                DELETE FROM ConnectivityServiceProductTypes WHERE Id IN ('A0000001-0001-0001-0001-000000000001', 'A0000001-0001-0001-0001-000000000002', 'A0000001-0001-0001-0001-000000000003');
            ", suppressTransaction: false);

            // The base product rows go last, once their connectivity rows are gone. If this ran
            // first, any dependency from the connectivity rows on these Ids would be left
            // dangling.
            migrationBuilder.Sql(@"
                DELETE FROM ServiceProductTypes WHERE Id IN ('A0000001-0001-0001-0001-000000000001', 'A0000001-0001-0001-0001-000000000002', 'A0000001-0001-0001-0001-000000000003');
            ", suppressTransaction: false);
        }
    }
}
