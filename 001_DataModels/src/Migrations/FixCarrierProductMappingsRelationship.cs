/*
 * Moves the ServiceProductCarrierMappings link to ConnectivityServiceProductTypes from the
 * ConnectivityServiceProductTypeId column onto the existing ServiceProductTypeId column. Up
 * removes the old constraint, index and column, then adds a constraint on the new column, and Down
 * rebuilds the old shape in mirror order.
 */
using System;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(SqlDbContext))]
    [Migration("20251209101725_FixCarrierProductMappingsRelationship")]
    public partial class FixCarrierProductMappingsRelationship : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first because the index and column it depends on cannot be
            // dropped while it still references them.
            migrationBuilder.DropForeignKey(
                name: "FK_ServiceProductCarrierMappings_ConnectivityServiceProductTypes_ConnectivityServiceProductTypeId",
                table: "ServiceProductCarrierMappings");

            migrationBuilder.DropIndex(
                name: "IX_ServiceProductCarrierMappings_ConnectivityServiceProductTypeId",
                table: "ServiceProductCarrierMappings");

            // Any values stored in this column are discarded, and Down does not bring them back.
            migrationBuilder.DropColumn(
                name: "ConnectivityServiceProductTypeId",
                table: "ServiceProductCarrierMappings");

            // The constraint only applies if every existing ServiceProductTypeId matches an Id in
            // ConnectivityServiceProductTypes. Restrict makes deleting a still-referenced product
            // type fail rather than cascade.
            migrationBuilder.AddForeignKey(
                name: "FK_ServiceProductCarrierMappings_ConnectivityServiceProductTypes_ServiceProductTypeId",
                table: "ServiceProductCarrierMappings",
                column: "ServiceProductTypeId",
                principalTable: "ConnectivityServiceProductTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The new constraint is removed before the old column, index and constraint are
            // rebuilt.
            migrationBuilder.DropForeignKey(
                name: "FK_ServiceProductCarrierMappings_ConnectivityServiceProductTypes_ServiceProductTypeId",
                table: "ServiceProductCarrierMappings");

            // Nullable lets the column be added to a table that already has rows. Every existing
            // row gets null.
            migrationBuilder.AddColumn<Guid>(
                name: "ConnectivityServiceProductTypeId",
                table: "ServiceProductCarrierMappings",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProductCarrierMappings_ConnectivityServiceProductTypeId",
                table: "ServiceProductCarrierMappings",
                column: "ConnectivityServiceProductTypeId");

            migrationBuilder.AddForeignKey(
                name: "FK_ServiceProductCarrierMappings_ConnectivityServiceProductTypes_ConnectivityServiceProductTypeId",
                table: "ServiceProductCarrierMappings",
                column: "ConnectivityServiceProductTypeId",
                principalTable: "ConnectivityServiceProductTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
