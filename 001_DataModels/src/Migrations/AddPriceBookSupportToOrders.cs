/*
 * Adds an optional link from each order item to a price book entry, and takes it away again on
 * rollback. Up adds a nullable column, indexes it, then ties it to the entries table with a
 * foreign key. Down undoes these steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260225074201_AddPriceBookSupportToOrders")]
    /// <inheritdoc />
    public partial class AddPriceBookSupportToOrders : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable so existing order items stay valid without an entry or a
            // default value.
            migrationBuilder.AddColumn<Guid>(
                name: "PriceBookEntryId",
                table: "OrderItems",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_OrderItems_PriceBookEntryId",
                table: "OrderItems",
                column: "PriceBookEntryId");

            // Restrict refuses to delete a price book entry while any order item still refers to
            // it.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderItems_PriceBookEntries_PriceBookEntryId",
                table: "OrderItems",
                column: "PriceBookEntryId",
                principalTable: "PriceBookEntries",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first because the column it covers can't be dropped while
            // the constraint exists.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderItems_PriceBookEntries_PriceBookEntryId",
                table: "OrderItems");

            migrationBuilder.DropIndex(
                name: "IX_OrderItems_PriceBookEntryId",
                table: "OrderItems");

            migrationBuilder.DropColumn(
                name: "PriceBookEntryId",
                table: "OrderItems");
        }
    }
}
