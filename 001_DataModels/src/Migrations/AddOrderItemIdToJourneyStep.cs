/*
 * Adds a nullable OrderItemId column to OrderJourneySteps, indexes it and ties it by foreign key
 * to OrderItems.Id, so a journey step can refer to one order item. Down undoes the three steps in
 * reverse order.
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
    [MigrationAttribute("20260228142739_AddOrderItemIdToJourneyStep")]
    public partial class AddOrderItemIdToJourneyStep : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table stay valid with no value.
            migrationBuilder.AddColumn<Guid>(
                name: "OrderItemId",
                table: "OrderJourneySteps",
                type: "uniqueidentifier",
                nullable: true);

            // Indexing the column speeds up lookups of the steps for a given order item.
            migrationBuilder.CreateIndex(
                name: "IX_OrderJourneySteps_OrderItemId",
                table: "OrderJourneySteps",
                column: "OrderItemId");

            migrationBuilder.AddForeignKey(
                name: "FK_OrderJourneySteps_OrderItems_OrderItemId",
                table: "OrderJourneySteps",
                column: "OrderItemId",
                principalTable: "OrderItems",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first, because the column cannot be dropped while a foreign key
            // still refers to it.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderJourneySteps_OrderItems_OrderItemId",
                table: "OrderJourneySteps");

            migrationBuilder.DropIndex(
                name: "IX_OrderJourneySteps_OrderItemId",
                table: "OrderJourneySteps");

            migrationBuilder.DropColumn(
                name: "OrderItemId",
                table: "OrderJourneySteps");
        }
    }
}
