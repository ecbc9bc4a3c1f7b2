/*
 * Adds account-scoping and call-result columns to CallHistory, plus a composite index on AccountId
 * and StartTime. Down removes the same objects in reverse order. AccountId and IsMissed are NOT
 * NULL, so existing rows get their defaults. All other new columns are nullable, and existing rows
 * hold null in them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Softphone.Shared.Data.Migrations
{
    /// <summary>
    /// Migration to add account-scoping and call result fields to CallHistory table.
    /// </summary>
    [DbContext(typeof(LocalDbContext))]
    [Migration("20260425000000_CallHistoryAccountFields")]
    public class CallHistoryAccountFields : Migration
    {
        /// <summary>
        /// Each column is added separately. Any NOT NULL column needs a default value, because rows
        /// that already exist must be given one when the column is added.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every existing row receives this same default string. As a result, all history
            // recorded before this migration falls under one shared AccountId in account-scoped
            // queries.
            migrationBuilder.AddColumn<string>(
                name: "AccountId",
                table: "CallHistory",
                type: "TEXT",
                nullable: false,
                defaultValue: "00000000-0000-0000-0000-000000000000");

            migrationBuilder.AddColumn<string>(
                name: "AccountName",
                table: "CallHistory",
                type: "TEXT",
                nullable: true);

            // AnsweredTime is a TEXT column that is added as a string. Rows with no value keep
            // null.
            migrationBuilder.AddColumn<string>(
                name: "AnsweredTime",
                table: "CallHistory",
                type: "TEXT",
                nullable: true);

            // SQLite stores this bool as INTEGER. The false default means that every existing call
            // counts as not missed.
            migrationBuilder.AddColumn<bool>(
                name: "IsMissed",
                table: "CallHistory",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "EndReason",
                table: "CallHistory",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Notes",
                table: "CallHistory",
                type: "TEXT",
                nullable: true);

            // This column is nullable and has no default, so existing rows hold null.
            migrationBuilder.AddColumn<string>(
                name: "SystemCallId",
                table: "CallHistory",
                type: "TEXT",
                nullable: true);

            // Add composite index for account-scoped queries
            migrationBuilder.CreateIndex(
                name: "IX_CallHistory_AccountId_StartTime",
                table: "CallHistory",
                columns: new[] { "AccountId", "StartTime" });
        }

        /// <summary>
        /// Down undoes Up in reverse order, dropping the index before any columns.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index covers AccountId, so it has to be dropped before that column.
            migrationBuilder.DropIndex(
                name: "IX_CallHistory_AccountId_StartTime",
                table: "CallHistory");

            migrationBuilder.DropColumn(
                name: "SystemCallId",
                table: "CallHistory");

            migrationBuilder.DropColumn(
                name: "Notes",
                table: "CallHistory");

            migrationBuilder.DropColumn(
                name: "EndReason",
                table: "CallHistory");

            migrationBuilder.DropColumn(
                name: "IsMissed",
                table: "CallHistory");

            migrationBuilder.DropColumn(
                name: "AnsweredTime",
                table: "CallHistory");

            migrationBuilder.DropColumn(
                name: "AccountName",
                table: "CallHistory");

            // Dropping AccountId loses the account that each row was scoped to. Running Up again
            // fills in the default value and does not restore the earlier values.
            migrationBuilder.DropColumn(
                name: "AccountId",
                table: "CallHistory");
        }
    }
}
