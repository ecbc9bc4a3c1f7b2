/*
 * Replaces the two integer columns on BroadbandLines with a nullable link to a row in
 * ConnectivityCarrierFttxProducts. Up drops the old columns, then adds, indexes and constrains the
 * new Guid column. Down undoes these steps in reverse order. Neither direction carries data
 * across, so existing values are lost both ways.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260227161151_UpdateBroadbandLineToUseCarrierProduct")]
    public partial class UpdateBroadbandLineToUseCarrierProduct : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing values in this column are discarded, not converted into product links.
            migrationBuilder.DropColumn(
                name: "LastMileCarrier",
                table: "BroadbandLines");

            migrationBuilder.DropColumn(
                name: "Technology",
                table: "BroadbandLines");

            // Nullable so that rows already in the table stay valid; every existing line starts
            // with no product.
            migrationBuilder.AddColumn<Guid>(
                name: "LastMileCarrierProductId",
                table: "BroadbandLines",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_BroadbandLines_LastMileCarrierProductId",
                table: "BroadbandLines",
                column: "LastMileCarrierProductId");

            // Restrict blocks deleting a product row while any broadband line still refers to it.
            migrationBuilder.AddForeignKey(
                name: "FK_BroadbandLines_ConnectivityCarrierFttxProducts_LastMileCarrierProductId",
                table: "BroadbandLines",
                column: "LastMileCarrierProductId",
                principalTable: "ConnectivityCarrierFttxProducts",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key is dropped before the index and column it depends on, since the column
            // cannot go while the constraint uses it.
            migrationBuilder.DropForeignKey(
                name: "FK_BroadbandLines_ConnectivityCarrierFttxProducts_LastMileCarrierProductId",
                table: "BroadbandLines");

            migrationBuilder.DropIndex(
                name: "IX_BroadbandLines_LastMileCarrierProductId",
                table: "BroadbandLines");

            migrationBuilder.DropColumn(
                name: "LastMileCarrierProductId",
                table: "BroadbandLines");

            // Non-nullable with default 0, so every existing row gets 0 rather than its earlier
            // value.
            migrationBuilder.AddColumn<int>(
                name: "LastMileCarrier",
                table: "BroadbandLines",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Restored the same way, with 0 in every existing row.
            migrationBuilder.AddColumn<int>(
                name: "Technology",
                table: "BroadbandLines",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
