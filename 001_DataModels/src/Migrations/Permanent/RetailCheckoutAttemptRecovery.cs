/*
 * Adds four nullable recovery and resume columns to the RetailCheckoutAttempts table in SQL
 * Server, plus a filtered unique index on RecoveryToken. Down undoes this, dropping the index
 * before the columns.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260726181955_RetailCheckoutAttemptRecovery")]
    public partial class RetailCheckoutAttemptRecovery : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every added column is nullable, so rows that already exist take NULL and need no
            // default value.
            migrationBuilder.AddColumn<DateTime>(
                name: "RecoveryClickedAtUtc",
                table: "RetailCheckoutAttempts",
                type: "datetime2",
                nullable: true);

            // The nvarchar(50) type caps values at 50 characters, matching maxLength for the
            // model.
            migrationBuilder.AddColumn<string>(
                name: "RecoverySkippedReason",
                table: "RetailCheckoutAttempts",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // The token column is limited to 64 characters, which keeps it within SQL Server's
            // index key size limit.
            migrationBuilder.AddColumn<string>(
                name: "RecoveryToken",
                table: "RetailCheckoutAttempts",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true);

            // nvarchar(max) leaves the JSON length unbounded, so this column is not suited to
            // indexing.
            migrationBuilder.AddColumn<string>(
                name: "ResumeStateJson",
                table: "RetailCheckoutAttempts",
                type: "nvarchar(max)",
                nullable: true);

            // The filter keeps NULL tokens out of the unique check. Any number of rows may have no
            // token, but two rows with the same non-null token are rejected.
            migrationBuilder.CreateIndex(
                name: "IX_RetailCheckoutAttempts_RecoveryToken",
                table: "RetailCheckoutAttempts",
                column: "RecoveryToken",
                unique: true,
                filter: "[RecoveryToken] IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index must go first because SQL Server refuses to drop a column that an index
            // still references.
            migrationBuilder.DropIndex(
                name: "IX_RetailCheckoutAttempts_RecoveryToken",
                table: "RetailCheckoutAttempts");

            migrationBuilder.DropColumn(
                name: "RecoveryClickedAtUtc",
                table: "RetailCheckoutAttempts");

            migrationBuilder.DropColumn(
                name: "RecoverySkippedReason",
                table: "RetailCheckoutAttempts");

            migrationBuilder.DropColumn(
                name: "RecoveryToken",
                table: "RetailCheckoutAttempts");

            migrationBuilder.DropColumn(
                name: "ResumeStateJson",
                table: "RetailCheckoutAttempts");
        }
    }
}
