/*
 * Rolls the schema back by removing six billing settings from Organisations and rebuilding a
 * separate BillingGroups table that five other tables point at again. The steps run in three
 * stages: drop the Organisations columns and add the restored key columns; create BillingGroups
 * with its own keys; then add the indexes and foreign keys that join them. The order matters
 * because an index needs its column and a foreign key needs its principal table to exist first.
 * Values dropped from Organisations are lost, and the restored columns start with no link to any
 * billing group.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class RemoveBillingGroupEntity : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The six drops below delete the per-organisation billing values outright, so whatever
            // they held is gone once this step runs. Nothing copies it into the BillingGroups
            // table created further down.
            migrationBuilder.DropColumn(
                name: "BillingEnabled",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "BlockCallsWhenLimitExceeded",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "Currency",
                table: "Organisations");

            // DailySpendLimit and MonthlySpendLimit are dropped along with their values. The
            // recreated table declares the same two names as decimal(18,2) and nullable, but it
            // starts empty.
            migrationBuilder.DropColumn(
                name: "DailySpendLimit",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "DoNotRaiseCharges",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "MonthlySpendLimit",
                table: "Organisations");

            // This column is non-nullable, so the database needs a value to fill in for rows
            // already in SipTrunks. The defaultValue argument supplies it, since no real billing
            // group exists yet to reference.
            migrationBuilder.AddColumn<Guid>(
                name: "BillingGroupId",
                table: "SipTrunks",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // The Upstream column is nullable, so existing rows simply get null and need no
            // default.
            migrationBuilder.AddColumn<Guid>(
                name: "UpstreamBillingGroupId",
                table: "SipTrunks",
                type: "uniqueidentifier",
                nullable: true);

            // On PstnNumberAllocations both restored columns are nullable, unlike SipTrunks and
            // CallingPoints where BillingGroupId is required.
            migrationBuilder.AddColumn<Guid>(
                name: "BillingGroupId",
                table: "PstnNumberAllocations",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "UpstreamBillingGroupId",
                table: "PstnNumberAllocations",
                type: "uniqueidentifier",
                nullable: true);

            // PstnNumber gets only BillingGroupId, with no Upstream counterpart. Among the five
            // tables it therefore receives one column, one index and one foreign key instead of
            // two of each.
            migrationBuilder.AddColumn<Guid>(
                name: "BillingGroupId",
                table: "PstnNumber",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "BillingGroupId",
                table: "PhoneSystems",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "UpstreamBillingGroupId",
                table: "PhoneSystems",
                type: "uniqueidentifier",
                nullable: true);

            // CallingPoints mirrors SipTrunks: a required BillingGroupId filled with the supplied
            // default for existing rows, and an optional UpstreamBillingGroupId.
            migrationBuilder.AddColumn<Guid>(
                name: "BillingGroupId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            migrationBuilder.AddColumn<Guid>(
                name: "UpstreamBillingGroupId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            // The table is created after all the referencing columns exist but before any foreign
            // key points at it. Its non-nullable columns such as Name, Reference and
            // DailyCallLimit need no default, because the new table has no rows. Money columns use
            // decimal(18,2), which keeps two fractional digits and up to sixteen before the point;
            // for example 1234.567 is held as 1234.57.
            migrationBuilder.CreateTable(
                name: "BillingGroups",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    OrganisationId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BillingEnabled = table.Column<bool>(type: "bit", nullable: false),
                    BlockCallsWhenLimitExceeded = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Currency = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DailyCallLimit = table.Column<int>(type: "int", nullable: false),
                    CustomerRateCardId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    DailySpendLimit = table.Column<decimal>(type: "decimal(18,2)", nullable: true),
                    DailySpendUsageStart = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DoNotRaiseCharges = table.Column<bool>(type: "bit", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    LastUpdatedDailyUsage = table.Column<DateTime>(type: "datetime2", nullable: true),
                    BillingCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MonthlySpendLimit = table.Column<decimal>(type: "decimal(18,2)", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Reference = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the key that all nine foreign keys added at the end of the method
                    // refer to.
                    table.PrimaryKey("PK_BillingGroups", x => x.Id);
                    // With Restrict, an organisation that still owns a billing group cannot be
                    // deleted until that group is removed or moved.
                    table.ForeignKey(
                        name: "FK_BillingGroups_Organisations_OrganisationId",
                        column: x => x.OrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // CustomerRateCardId is nullable, so a billing group may have no rate card.
                    // When one is set, the referenced rate card cannot be deleted while the group
                    // points at it.
                    table.ForeignKey(
                        name: "FK_BillingGroups_RateCards_CustomerRateCardId",
                        column: x => x.CustomerRateCardId,
                        principalTable: "RateCards",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One index is created per restored key column, nine in all across five tables, and
            // each is named IX_<table>_<column>. They are added before the matching foreign keys
            // further down.
            migrationBuilder.CreateIndex(
                name: "IX_SipTrunks_BillingGroupId",
                table: "SipTrunks",
                column: "BillingGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_SipTrunks_UpstreamBillingGroupId",
                table: "SipTrunks",
                column: "UpstreamBillingGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_PstnNumberAllocations_BillingGroupId",
                table: "PstnNumberAllocations",
                column: "BillingGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_PstnNumberAllocations_UpstreamBillingGroupId",
                table: "PstnNumberAllocations",
                column: "UpstreamBillingGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_PstnNumber_BillingGroupId",
                table: "PstnNumber",
                column: "BillingGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_PhoneSystems_BillingGroupId",
                table: "PhoneSystems",
                column: "BillingGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_PhoneSystems_UpstreamBillingGroupId",
                table: "PhoneSystems",
                column: "UpstreamBillingGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_BillingGroupId",
                table: "CallingPoints",
                column: "BillingGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_UpstreamBillingGroupId",
                table: "CallingPoints",
                column: "UpstreamBillingGroupId");

            // The last two indexes cover BillingGroups' own foreign key columns, matching the two
            // constraints declared when the table was created.
            migrationBuilder.CreateIndex(
                name: "IX_BillingGroups_CustomerRateCardId",
                table: "BillingGroups",
                column: "CustomerRateCardId");

            // Together with the previous index, this one makes lookups of an organisation's
            // billing groups and of a rate card's groups use an index.
            migrationBuilder.CreateIndex(
                name: "IX_BillingGroups_OrganisationId",
                table: "BillingGroups",
                column: "OrganisationId");

            // The foreign keys come last because they need both the referencing columns and the
            // BillingGroups table. Adding them checks the values already in each column: nulls
            // pass, while any non-null value must match an existing BillingGroups Id.
            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_BillingGroups_BillingGroupId",
                table: "CallingPoints",
                column: "BillingGroupId",
                principalTable: "BillingGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Each table with two restored columns gets two separate constraints to the same
            // BillingGroups.Id. A row can therefore name one group as its own and a different one
            // as upstream.
            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_BillingGroups_UpstreamBillingGroupId",
                table: "CallingPoints",
                column: "UpstreamBillingGroupId",
                principalTable: "BillingGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_PhoneSystems_BillingGroups_BillingGroupId",
                table: "PhoneSystems",
                column: "BillingGroupId",
                principalTable: "BillingGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_PhoneSystems_BillingGroups_UpstreamBillingGroupId",
                table: "PhoneSystems",
                column: "UpstreamBillingGroupId",
                principalTable: "BillingGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Every constraint here uses Restrict. A billing group still referenced by any calling
            // point, phone system, number, allocation or trunk cannot be deleted until those
            // references are cleared.
            migrationBuilder.AddForeignKey(
                name: "FK_PstnNumber_BillingGroups_BillingGroupId",
                table: "PstnNumber",
                column: "BillingGroupId",
                principalTable: "BillingGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_PstnNumberAllocations_BillingGroups_BillingGroupId",
                table: "PstnNumberAllocations",
                column: "BillingGroupId",
                principalTable: "BillingGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Constraint names follow FK_<dependent>_<principal>_<column>, so the two constraints
            // on this table differ only in their column suffix.
            migrationBuilder.AddForeignKey(
                name: "FK_PstnNumberAllocations_BillingGroups_UpstreamBillingGroupId",
                table: "PstnNumberAllocations",
                column: "UpstreamBillingGroupId",
                principalTable: "BillingGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_SipTrunks_BillingGroups_BillingGroupId",
                table: "SipTrunks",
                column: "BillingGroupId",
                principalTable: "BillingGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // This is the ninth and last foreign key. After it the schema again has BillingGroups
            // linked to all five dependent tables and to Organisations and RateCards.
            migrationBuilder.AddForeignKey(
                name: "FK_SipTrunks_BillingGroups_UpstreamBillingGroupId",
                table: "SipTrunks",
                column: "UpstreamBillingGroupId",
                principalTable: "BillingGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
