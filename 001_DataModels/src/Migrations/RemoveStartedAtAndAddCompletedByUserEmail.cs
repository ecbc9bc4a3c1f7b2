/*
 * Schema migration for the OrderJourneySteps table that swaps the StartedAtUtc timestamp column
 * for a nullable CompletedByUserEmail text column, with Down restoring the earlier shape.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260226195620_RemoveStartedAtAndAddCompletedByUserEmail")]
    public partial class RemoveStartedAtAndAddCompletedByUserEmail : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every stored StartedAtUtc value, and Down recreates the
            // column empty rather than restoring them.
            migrationBuilder.DropColumn(
                name: "StartedAtUtc",
                table: "OrderJourneySteps");

            // Nullable lets existing rows take the new column without a default value; 450
            // nvarchar characters use at most 900 bytes.
            migrationBuilder.AddColumn<string>(
                name: "CompletedByUserEmail",
                table: "OrderJourneySteps",
                type: "nvarchar(450)",
                maxLength: 450,
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes Up in reverse order, losing any recorded emails on rollback.
            migrationBuilder.DropColumn(
                name: "CompletedByUserEmail",
                table: "OrderJourneySteps");

            // Nullable so that existing rows receive null.
            migrationBuilder.AddColumn<DateTime>(
                name: "StartedAtUtc",
                table: "OrderJourneySteps",
                type: "datetime2",
                nullable: true);
        }
    }
}
