/*
 * Renames the schema objects for two related tables, brands and leads, from a Funnel prefix to a
 * Retail prefix on SQL Server. Up renames the tables first, then the foreign-key column, then the
 * primary and foreign key constraints through sp_rename, and then the indexes. Down undoes the
 * same steps in reverse order. Each step after a table rename addresses its table by the name it
 * has at that moment, so reordering steps would point a rename at a table name that does not exist
 * yet or any more.
 */
namespace DataModels.Migrations.Permanent
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using AppContext = DataModels.DbContext.SqlDbContext;

    [DbContext(typeof(AppContext))]
    [Migration("20260724171004_RenameFunnelToRetail")]
    public partial class RenameFunnelToRetail : Migration
    {
        /// <summary>
        /// Applies the renames; the table steps come first because every later RenameColumn and
        /// RenameIndex call names the Retail tables.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Pure rename — DDL only, no data touched.

            migrationBuilder.RenameTable(
                name: "FunnelBrands",
                newName: "RetailBrands");

            migrationBuilder.RenameTable(
                name: "FunnelLeads",
                newName: "RetailLeads");

            // Runs after the leads table is renamed, so "RetailLeads" already exists; the column
            // keeps its type, data and foreign key, and only its name changes.
            migrationBuilder.RenameColumn(
                name: "FunnelBrandId",
                table: "RetailLeads",
                newName: "RetailBrandId");

            // RenameTable leaves primary and foreign key constraint names as they were, so they
            // are renamed here by raw sp_rename calls with the OBJECT type. With
            // suppressTransaction false, each statement runs inside the migration's transaction
            // and rolls back with the other steps if one fails.
            migrationBuilder.Sql("EXEC sp_rename N'PK_FunnelBrands', N'PK_RetailBrands', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'PK_FunnelLeads', N'PK_RetailLeads', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_FunnelBrands_Organisations_OrganisationId', N'FK_RetailBrands_Organisations_OrganisationId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_FunnelBrands_RateCards_ConnectivityPriceBookId', N'FK_RetailBrands_RateCards_ConnectivityPriceBookId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_FunnelBrands_RateCards_VoicePriceBookId', N'FK_RetailBrands_RateCards_VoicePriceBookId', N'OBJECT';", suppressTransaction: false);
            // This constraint's name carries the table, the referenced table and the column, so
            // all three parts change together to match the renamed tables and column.
            migrationBuilder.Sql("EXEC sp_rename N'FK_FunnelLeads_FunnelBrands_FunnelBrandId', N'FK_RetailLeads_RetailBrands_RetailBrandId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_FunnelLeads_Organisations_OrganisationId', N'FK_RetailLeads_Organisations_OrganisationId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_FunnelLeads_PriceBookEntries_PriceBookEntryId', N'FK_RetailLeads_PriceBookEntries_PriceBookEntryId', N'OBJECT';", suppressTransaction: false);

            // Index names are likewise kept by RenameTable; each call passes the new table name
            // because the table was already renamed above.
            migrationBuilder.RenameIndex(
                name: "IX_FunnelBrands_ConnectivityPriceBookId",
                table: "RetailBrands",
                newName: "IX_RetailBrands_ConnectivityPriceBookId");

            migrationBuilder.RenameIndex(
                name: "IX_FunnelBrands_Key",
                table: "RetailBrands",
                newName: "IX_RetailBrands_Key");

            migrationBuilder.RenameIndex(
                name: "IX_FunnelBrands_OrganisationId",
                table: "RetailBrands",
                newName: "IX_RetailBrands_OrganisationId");

            migrationBuilder.RenameIndex(
                name: "IX_FunnelBrands_VoicePriceBookId",
                table: "RetailBrands",
                newName: "IX_RetailBrands_VoicePriceBookId");

            // The index on the brand foreign key also takes the new column name in its suffix, not
            // just the new table prefix.
            migrationBuilder.RenameIndex(
                name: "IX_FunnelLeads_FunnelBrandId",
                table: "RetailLeads",
                newName: "IX_RetailLeads_RetailBrandId");

            migrationBuilder.RenameIndex(
                name: "IX_FunnelLeads_OrganisationId_Status_CreatedAtUtc",
                table: "RetailLeads",
                newName: "IX_RetailLeads_OrganisationId_Status_CreatedAtUtc");

            migrationBuilder.RenameIndex(
                name: "IX_FunnelLeads_PriceBookEntryId",
                table: "RetailLeads",
                newName: "IX_RetailLeads_PriceBookEntryId");

            migrationBuilder.RenameIndex(
                name: "IX_FunnelLeads_Reference",
                table: "RetailLeads",
                newName: "IX_RetailLeads_Reference");
        }

        /// <summary>
        /// Reverts Up in reverse order: indexes and constraints are renamed back while the tables
        /// still carry Retail names, then the column, then the tables.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Uses table "RetailLeads" since the tables only get their Funnel names back at the
            // end of Down.
            migrationBuilder.RenameIndex(
                name: "IX_RetailLeads_Reference",
                table: "RetailLeads",
                newName: "IX_FunnelLeads_Reference");

            migrationBuilder.RenameIndex(
                name: "IX_RetailLeads_PriceBookEntryId",
                table: "RetailLeads",
                newName: "IX_FunnelLeads_PriceBookEntryId");

            migrationBuilder.RenameIndex(
                name: "IX_RetailLeads_OrganisationId_Status_CreatedAtUtc",
                table: "RetailLeads",
                newName: "IX_FunnelLeads_OrganisationId_Status_CreatedAtUtc");

            migrationBuilder.RenameIndex(
                name: "IX_RetailLeads_RetailBrandId",
                table: "RetailLeads",
                newName: "IX_FunnelLeads_FunnelBrandId");

            migrationBuilder.RenameIndex(
                name: "IX_RetailBrands_VoicePriceBookId",
                table: "RetailBrands",
                newName: "IX_FunnelBrands_VoicePriceBookId");

            migrationBuilder.RenameIndex(
                name: "IX_RetailBrands_OrganisationId",
                table: "RetailBrands",
                newName: "IX_FunnelBrands_OrganisationId");

            migrationBuilder.RenameIndex(
                name: "IX_RetailBrands_Key",
                table: "RetailBrands",
                newName: "IX_FunnelBrands_Key");

            migrationBuilder.RenameIndex(
                name: "IX_RetailBrands_ConnectivityPriceBookId",
                table: "RetailBrands",
                newName: "IX_FunnelBrands_ConnectivityPriceBookId");

            // These are the exact inverses of Up's sp_rename calls, in reverse order, and likewise
            // run inside the migration's transaction.
            migrationBuilder.Sql("EXEC sp_rename N'FK_RetailLeads_PriceBookEntries_PriceBookEntryId', N'FK_FunnelLeads_PriceBookEntries_PriceBookEntryId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_RetailLeads_Organisations_OrganisationId', N'FK_FunnelLeads_Organisations_OrganisationId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_RetailLeads_RetailBrands_RetailBrandId', N'FK_FunnelLeads_FunnelBrands_FunnelBrandId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_RetailBrands_RateCards_VoicePriceBookId', N'FK_FunnelBrands_RateCards_VoicePriceBookId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_RetailBrands_RateCards_ConnectivityPriceBookId', N'FK_FunnelBrands_RateCards_ConnectivityPriceBookId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'FK_RetailBrands_Organisations_OrganisationId', N'FK_FunnelBrands_Organisations_OrganisationId', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'PK_RetailLeads', N'PK_FunnelLeads', N'OBJECT';", suppressTransaction: false);
            migrationBuilder.Sql("EXEC sp_rename N'PK_RetailBrands', N'PK_FunnelBrands', N'OBJECT';", suppressTransaction: false);

            // Must run before the leads table is renamed back, because it addresses the table as
            // "RetailLeads".
            migrationBuilder.RenameColumn(
                name: "RetailBrandId",
                table: "RetailLeads",
                newName: "FunnelBrandId");

            migrationBuilder.RenameTable(
                name: "RetailLeads",
                newName: "FunnelLeads");

            // The brands table is renamed last; the leads foreign key refers to it as an object,
            // not by name, so the order of these two table renames does not affect that key.
            migrationBuilder.RenameTable(
                name: "RetailBrands",
                newName: "FunnelBrands");
        }
    }
}
