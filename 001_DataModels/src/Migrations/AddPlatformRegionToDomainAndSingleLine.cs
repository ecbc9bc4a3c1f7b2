/*
 * Removes the DomainId1 column from CallingPoints along with its foreign key to Domains and its
 * index, and Down puts all three back. Up runs raw SQL Server statements that each check the
 * system catalog first, so a step whose object is already gone is skipped instead of failing. The
 * steps run in dependency order: constraint, then index, then column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260107145818_AddPlatformRegionToDomainAndSingleLine")]
    /// <inheritdoc />
    public partial class AddPlatformRegionToDomainAndSingleLine : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first because SQL Server refuses to drop a column that a
            // constraint still references.
            migrationBuilder.Sql(
                @"
                IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CallingPoints_Domains_DomainId1')
                BEGIN
                    ALTER TABLE [CallingPoints] DROP CONSTRAINT [FK_CallingPoints_Domains_DomainId1];
                END
            ");

            // The lookup is scoped with OBJECT_ID because index names only need to be unique
            // within a table.
            migrationBuilder.Sql(
                @"
                IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_CallingPoints_DomainId1' AND object_id = OBJECT_ID('CallingPoints'))
                BEGIN
                    DROP INDEX [IX_CallingPoints_DomainId1] ON [CallingPoints];
                END
            ");

            // The column goes last, once no constraint or index depends on it.
            migrationBuilder.Sql(
                @"
                IF EXISTS (SELECT 1 FROM sys.columns WHERE name = 'DomainId1' AND object_id = OBJECT_ID('CallingPoints'))
                BEGIN
                    ALTER TABLE [CallingPoints] DROP COLUMN [DomainId1];
                END
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Revert: restore DomainId1 column (for rollback purposes)
            migrationBuilder.AddColumn<Guid>(
                name: "DomainId1",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            // Down rebuilds in reverse order: column, then index, then key. The column comes back
            // nullable and empty, so earlier values are not restored.
            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_DomainId1",
                table: "CallingPoints",
                column: "DomainId1");

            // With Restrict, deleting a Domain row that a CallingPoint still points to fails.
            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_Domains_DomainId1",
                table: "CallingPoints",
                column: "DomainId1",
                principalTable: "Domains",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
