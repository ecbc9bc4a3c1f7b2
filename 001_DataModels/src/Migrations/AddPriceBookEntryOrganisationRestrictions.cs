/*
 * Adds a table that pairs price book entries with organisations, one row per pair, each holding
 * its own Id and a creation time. Up creates the table with foreign keys to both parent tables and
 * two indexes, and Down drops the table with them.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260303103729_AddPriceBookEntryOrganisationRestrictions")]
    public partial class AddPriceBookEntryOrganisationRestrictions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "PriceBookEntryOrganisationRestrictions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PriceBookEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    OrganisationId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PriceBookEntryOrganisationRestrictions", x => x.Id);
                    // Restrict means an organisation that still has rows here cannot be deleted
                    // until those rows are removed first.
                    table.ForeignKey(
                        name: "FK_PriceBookEntryOrganisationRestrictions_Organisations_OrganisationId",
                        column: x => x.OrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Likewise, a price book entry cannot be deleted while restriction rows still
                    // reference it.
                    table.ForeignKey(
                        name: "FK_PriceBookEntryOrganisationRestrictions_PriceBookEntries_PriceBookEntryId",
                        column: x => x.PriceBookEntryId,
                        principalTable: "PriceBookEntries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The composite index below leads with PriceBookEntryId, so lookups by organisation
            // alone need this separate index.
            migrationBuilder.CreateIndex(
                name: "IX_PriceBookEntryOrganisationRestrictions_OrganisationId",
                table: "PriceBookEntryOrganisationRestrictions",
                column: "OrganisationId");

            // Unique over the pair, so inserting the same entry and organisation a second time
            // fails even though each row has its own Id.
            migrationBuilder.CreateIndex(
                name: "IX_PriceBookEntryOrgRestrictions_EntryId_OrganisationId",
                table: "PriceBookEntryOrganisationRestrictions",
                columns: new[] { "PriceBookEntryId", "OrganisationId" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes and foreign keys, so no separate drop
            // calls are needed.
            migrationBuilder.DropTable(
                name: "PriceBookEntryOrganisationRestrictions");
        }
    }
}
