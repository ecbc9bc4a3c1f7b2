/*
 * Lets a price book entry be keyed by exactly one of a service product type, an addon or a new
 * free-text Ethernet match criteria column, and links voice ports to calling points. Up first
 * drops the old check constraint if it exists, then adds the nullable nvarchar(500) column if it
 * is missing, and only then adds the three-way constraint under the same name, since that
 * constraint refers to the new column. For example, a row with only EthernetMatchCriteria set
 * passes, but a row with both AddonId and EthernetMatchCriteria set is rejected. The index and the
 * ON DELETE SET NULL foreign key are created only when absent. Down reverses these steps.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260313143740_AddEthernetMatchCriteria")]
    public partial class AddEthernetMatchCriteria : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Drop the old check constraint using idempotent SQL
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.check_constraints WHERE name = 'CK_PriceBookEntries_ServiceProductOrAddon')
                    ALTER TABLE [PriceBookEntries] DROP CONSTRAINT [CK_PriceBookEntries_ServiceProductOrAddon];
            ");

            // Add EthernetMatchCriteria column idempotently
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('PriceBookEntries') AND name = 'EthernetMatchCriteria')
                    ALTER TABLE [PriceBookEntries] ADD [EthernetMatchCriteria] nvarchar(500) NULL;
            ");

            // Add the new 3-way check constraint
            migrationBuilder.AddCheckConstraint(
                name: "CK_PriceBookEntries_ServiceProductOrAddon",
                table: "PriceBookEntries",
                sql: "([ServiceProductTypeId] IS NOT NULL AND [AddonId] IS NULL AND [EthernetMatchCriteria] IS NULL) OR ([ServiceProductTypeId] IS NULL AND [AddonId] IS NOT NULL AND [EthernetMatchCriteria] IS NULL) OR ([ServiceProductTypeId] IS NULL AND [AddonId] IS NULL AND [EthernetMatchCriteria] IS NOT NULL)");

            // Create IX_AcsVoicePorts_CallingPointId index idempotently
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_AcsVoicePorts_CallingPointId')
                    CREATE INDEX [IX_AcsVoicePorts_CallingPointId] ON [AcsVoicePorts] ([CallingPointId]);
            ");

            // Add foreign key from AcsVoicePorts.CallingPointId to CallingPoints.Id idempotently
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_AcsVoicePorts_CallingPoints_CallingPointId')
                    ALTER TABLE [AcsVoicePorts] ADD CONSTRAINT [FK_AcsVoicePorts_CallingPoints_CallingPointId]
                        FOREIGN KEY ([CallingPointId]) REFERENCES [CallingPoints] ([Id]) ON DELETE SET NULL;
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down uses plain drops without the existence checks that Up uses, so it expects every
            // object Up creates to be present.
            migrationBuilder.DropForeignKey(
                name: "FK_AcsVoicePorts_CallingPoints_CallingPointId",
                table: "AcsVoicePorts");

            // The constraint must go before the column is dropped, because SQL Server refuses to
            // drop a column that a check constraint refers to.
            migrationBuilder.DropCheckConstraint(
                name: "CK_PriceBookEntries_ServiceProductOrAddon",
                table: "PriceBookEntries");

            // The index on CallingPointId is dropped after the foreign key that uses that column.
            migrationBuilder.DropIndex(
                name: "IX_AcsVoicePorts_CallingPointId",
                table: "AcsVoicePorts");

            migrationBuilder.DropColumn(
                name: "EthernetMatchCriteria",
                table: "PriceBookEntries");

            // The restored two-way rule is checked against existing rows, so a row keyed only by
            // Ethernet criteria, with both other columns null, makes this step fail.
            migrationBuilder.AddCheckConstraint(
                name: "CK_PriceBookEntries_ServiceProductOrAddon",
                table: "PriceBookEntries",
                sql: "([ServiceProductTypeId] IS NOT NULL AND [AddonId] IS NULL) OR ([ServiceProductTypeId] IS NULL AND [AddonId] IS NOT NULL)");
        }
    }
}
