/*
 * Moves a customer SIP trunk's link to its trunk group off the TrunkGroupMembers table and onto
 * the trunk itself, as TrunkGroupId and Priority columns on CustomerSipTrunks. Up saves each
 * trunk's group and priority in a session temp table and deletes the trunk-only membership rows.
 * It then reshapes both tables and copies the saved values into the new columns before adding the
 * index and key. Down rebuilds the earlier schema in reverse order but copies no data back.
 */
using System;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContextAttribute(typeof(SqlDbContext))]
    [Migration("20260126120112_CustomerTrunkDirectRelationship")]
    public partial class CustomerTrunkDirectRelationship : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index on CustomerSipTrunkId are dropped first, because SQL
            // Server refuses to drop a column that an index or constraint still depends on.
            migrationBuilder.DropForeignKey(
                name: "FK_TrunkGroupMembers_CustomerSipTrunks_CustomerSipTrunkId",
                table: "TrunkGroupMembers");

            migrationBuilder.DropIndex(
                name: "IX_TrunkGroupMembers_CustomerSipTrunkId",
                table: "TrunkGroupMembers");

            // Each customer trunk's group and priority are kept from its membership row before the
            // link column goes, so the trunk's own columns can be filled from them below. Those
            // membership rows, which have no VoiceCarrierId, then go, as their link now stands on
            // the trunk.
            migrationBuilder.Sql(
                "SELECT [CustomerSipTrunkId], [TrunkGroupId], [Priority] INTO #CustomerTrunkGroups FROM [TrunkGroupMembers] WHERE [CustomerSipTrunkId] IS NOT NULL; " +
                "DELETE FROM [TrunkGroupMembers] WHERE [CustomerSipTrunkId] IS NOT NULL AND [VoiceCarrierId] IS NULL;");

            // The column can go only at this point, after the SELECT INTO above has saved its
            // values to the temp table.
            migrationBuilder.DropColumn(
                name: "CustomerSipTrunkId",
                table: "TrunkGroupMembers");

            // Making the column non-null depends on the delete above, which removed the membership
            // rows that had a trunk but no VoiceCarrierId, so the rows left are carrier
            // memberships.
            migrationBuilder.AlterColumn<Guid>(
                name: "VoiceCarrierId",
                table: "TrunkGroupMembers",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);

            // Existing trunks start with Priority 0 until the update below sets it from their
            // saved membership row.
            migrationBuilder.AddColumn<int>(
                name: "Priority",
                table: "CustomerSipTrunks",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing trunks get the all-zero Guid here, then the group and priority of their
            // membership row. A trunk that was in no group keeps the all-zero Guid, and the foreign
            // key added below fails on it.
            migrationBuilder.AddColumn<Guid>(
                name: "TrunkGroupId",
                table: "CustomerSipTrunks",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // A # temp table exists only in the session that created it, so this must run in the
            // same session as the earlier SELECT INTO. For example, a trunk whose membership row
            // had group G and priority 2 ends with TrunkGroupId G and Priority 2. Trunks with no
            // saved row keep the column defaults. The temp table is dropped once it has been read.
            migrationBuilder.Sql(
                "UPDATE t SET t.[TrunkGroupId] = g.[TrunkGroupId], t.[Priority] = g.[Priority] FROM [CustomerSipTrunks] t INNER JOIN #CustomerTrunkGroups g ON g.[CustomerSipTrunkId] = t.[Id]; DROP TABLE #CustomerTrunkGroups;");

            migrationBuilder.CreateIndex(
                name: "IX_CustomerSipTrunks_TrunkGroupId",
                table: "CustomerSipTrunks",
                column: "TrunkGroupId");

            // With Restrict, a trunk group that a customer trunk still references can't be
            // deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_CustomerSipTrunks_TrunkGroups_TrunkGroupId",
                table: "CustomerSipTrunks",
                column: "TrunkGroupId",
                principalTable: "TrunkGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes Up's schema steps in reverse order. The key and index come off before their
            // column is dropped, for the same reason as in Up.
            migrationBuilder.DropForeignKey(
                name: "FK_CustomerSipTrunks_TrunkGroups_TrunkGroupId",
                table: "CustomerSipTrunks");

            migrationBuilder.DropIndex(
                name: "IX_CustomerSipTrunks_TrunkGroupId",
                table: "CustomerSipTrunks");

            migrationBuilder.DropColumn(
                name: "Priority",
                table: "CustomerSipTrunks");

            migrationBuilder.DropColumn(
                name: "TrunkGroupId",
                table: "CustomerSipTrunks");

            migrationBuilder.AlterColumn<Guid>(
                name: "VoiceCarrierId",
                table: "TrunkGroupMembers",
                type: "uniqueidentifier",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");

            // The re-added link column is nullable, so every existing membership row gets null in
            // it.
            migrationBuilder.AddColumn<Guid>(
                name: "CustomerSipTrunkId",
                table: "TrunkGroupMembers",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_TrunkGroupMembers_CustomerSipTrunkId",
                table: "TrunkGroupMembers",
                column: "CustomerSipTrunkId");

            migrationBuilder.AddForeignKey(
                name: "FK_TrunkGroupMembers_CustomerSipTrunks_CustomerSipTrunkId",
                table: "TrunkGroupMembers",
                column: "CustomerSipTrunkId",
                principalTable: "CustomerSipTrunks",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
