/*
 * Reshapes how call rate cards are stored. The misnamed entries table is renamed and given its own
 * markup columns. The separate overrides table is dropped. The single rate card column on
 * Organisations and the upstream link between rate cards are replaced by a link table. The steps
 * run in dependency order: constraints and indexes come off before the keys, columns and table
 * names they depend on change, and new constraints go on after the renames.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260519141930_CallRatingModel")]
    public partial class CallRatingModel : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQL Server will not drop or rename a column, key or table that a foreign key still
            // uses, so all four constraints come off first; the two on CallRateCardEntries are
            // recreated at the end under the new names.
            migrationBuilder.DropForeignKey(
                name: "FK_CallRateCardEnties_RateCards_CustomerRateCardCallsId",
                table: "CallRateCardEnties");

            migrationBuilder.DropForeignKey(
                name: "FK_CallRateCardEnties_RateCards_RateCardId",
                table: "CallRateCardEnties");

            // Organisations.CallRateCardId is dropped below, so its foreign key and index must go
            // first; its values are discarded, not copied into OrganisationCallRateCards.
            migrationBuilder.DropForeignKey(
                name: "FK_Organisations_RateCards_CallRateCardId",
                table: "Organisations");

            // Removes the self-reference from a rate card to its upstream card; the column itself
            // is dropped further down.
            migrationBuilder.DropForeignKey(
                name: "FK_RateCards_RateCards_UpstreamRateCardId",
                table: "RateCards");

            // The table is dropped together with its rows; no step here copies them into the new
            // markup columns.
            migrationBuilder.DropTable(
                name: "CallRateMarkupOverrides");

            migrationBuilder.DropIndex(
                name: "IX_RateCards_UpstreamRateCardId",
                table: "RateCards");

            migrationBuilder.DropIndex(
                name: "IX_Organisations_CallRateCardId",
                table: "Organisations");

            // The key is dropped before the rename and re-added on the same Id column afterwards,
            // so the constraint name matches the new table name.
            migrationBuilder.DropPrimaryKey(
                name: "PK_CallRateCardEnties",
                table: "CallRateCardEnties");

            migrationBuilder.DropColumn(
                name: "UpstreamRateCardId",
                table: "RateCards");

            migrationBuilder.DropColumn(
                name: "CallRateCardId",
                table: "Organisations");

            // A rename keeps every row, but the indexes keep their old names until they are
            // renamed below.
            migrationBuilder.RenameTable(
                name: "CallRateCardEnties",
                newName: "CallRateCardEntries");

            migrationBuilder.RenameColumn(
                name: "MarkupPercentage",
                table: "RateCards",
                newName: "DefaultMarkupPercent");

            // Existing values carry over unchanged, so each entry keeps pointing at the same rate
            // card under the new column name.
            migrationBuilder.RenameColumn(
                name: "CustomerRateCardCallsId",
                table: "CallRateCardEntries",
                newName: "CallRateCardId");

            migrationBuilder.RenameIndex(
                name: "IX_CallRateCardEnties_RateCardId",
                table: "CallRateCardEntries",
                newName: "IX_CallRateCardEntries_RateCardId");

            migrationBuilder.RenameIndex(
                name: "IX_CallRateCardEnties_CustomerRateCardCallsId",
                table: "CallRateCardEntries",
                newName: "IX_CallRateCardEntries_CallRateCardId");

            // Discriminator holds the entity type name for rows that share the RateCards table;
            // shortening it from 34 to 21 characters makes SQL Server reject the change if any
            // stored value is longer than 21.
            migrationBuilder.AlterColumn<string>(
                name: "Discriminator",
                table: "RateCards",
                type: "nvarchar(21)",
                maxLength: 21,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(34)",
                oldMaxLength: 34);

            // Nullable, so existing price book rows get NULL here rather than zero minutes.
            migrationBuilder.AddColumn<int>(
                name: "InclusiveMinutesUkLandline",
                table: "PriceBookEntries",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InclusiveMinutesUkMobile",
                table: "PriceBookEntries",
                type: "int",
                nullable: true);

            // Non-nullable with default 0, so every existing entry is filled with 0.
            migrationBuilder.AddColumn<int>(
                name: "EntryType",
                table: "CallRateCardEntries",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // decimal(18,4) holds up to 14 digits before the point and 4 after, for example
            // 12.3456. The column is nullable, so existing entries start with no markup set.
            migrationBuilder.AddColumn<decimal>(
                name: "MarkupConnection",
                table: "CallRateCardEntries",
                type: "decimal(18,4)",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "MarkupPpmDay",
                table: "CallRateCardEntries",
                type: "decimal(18,4)",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "MarkupPpmEvening",
                table: "CallRateCardEntries",
                type: "decimal(18,4)",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "MarkupPpmWeekend",
                table: "CallRateCardEntries",
                type: "decimal(18,4)",
                nullable: true);

            migrationBuilder.AddPrimaryKey(
                name: "PK_CallRateCardEntries",
                table: "CallRateCardEntries",
                column: "Id");

            // One row per organisation and card pairing, so an organisation can hold several
            // cards. AssignedByOrganisationId is optional. No unique index is created on
            // OrganisationId and CallRateCardId, so the schema allows duplicate pairs.
            migrationBuilder.CreateTable(
                name: "OrganisationCallRateCards",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    OrganisationId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CallRateCardId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AssignedByOrganisationId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrganisationCallRateCards", x => x.Id);
                    // With Restrict, deleting an organisation or rate card that a link row still
                    // references fails until those rows are removed first.
                    table.ForeignKey(
                        name: "FK_OrganisationCallRateCards_Organisations_AssignedByOrganisationId",
                        column: x => x.AssignedByOrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_OrganisationCallRateCards_Organisations_OrganisationId",
                        column: x => x.OrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_OrganisationCallRateCards_RateCards_CallRateCardId",
                        column: x => x.CallRateCardId,
                        principalTable: "RateCards",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Adds one index for each foreign key column so lookups and constraint checks in
            // either direction avoid a table scan.
            migrationBuilder.CreateIndex(
                name: "IX_OrganisationCallRateCards_AssignedByOrganisationId",
                table: "OrganisationCallRateCards",
                column: "AssignedByOrganisationId");

            migrationBuilder.CreateIndex(
                name: "IX_OrganisationCallRateCards_CallRateCardId",
                table: "OrganisationCallRateCards",
                column: "CallRateCardId");

            migrationBuilder.CreateIndex(
                name: "IX_OrganisationCallRateCards_OrganisationId",
                table: "OrganisationCallRateCards",
                column: "OrganisationId");

            // Recreated only after the table, column and key renames, so the constraint binds to
            // CallRateCardEntries.CallRateCardId.
            migrationBuilder.AddForeignKey(
                name: "FK_CallRateCardEntries_RateCards_CallRateCardId",
                table: "CallRateCardEntries",
                column: "CallRateCardId",
                principalTable: "RateCards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CallRateCardEntries_RateCards_RateCardId",
                table: "CallRateCardEntries",
                column: "RateCardId",
                principalTable: "RateCards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
