/*
 * Changes the foreign keys linking order events and order approvals to users so that deleting a
 * user clears the reference instead of blocking the delete. Up and Down each drop a constraint and
 * re-add it under the same name, one table at a time; Down restores the blocking Restrict rule.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260225101710_ChangeOrderAuditUserForeignKeysToSetNull")]
    public partial class ChangeOrderAuditUserForeignKeysToSetNull : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A constraint's delete rule can't be altered in place, so it is dropped first;
            // re-adding it under the same name would clash while the old one still exists.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderEvents_AspNetUsers_TriggeredByUserId",
                table: "OrderEvents");

            // With SetNull, deleting a user sets TriggeredByUserId to null on that user's events,
            // so the column must accept nulls; NoAction means a change to a user's Id is not
            // passed on.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderEvents_AspNetUsers_TriggeredByUserId",
                table: "OrderEvents",
                column: "TriggeredByUserId",
                principalTable: "AspNetUsers",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull,
                onUpdate: ReferentialAction.NoAction);

            migrationBuilder.DropForeignKey(
                name: "FK_OrderApprovals_AspNetUsers_ApprovedByUserId",
                table: "OrderApprovals");

            // The same swap for approvals: removing a user clears ApprovedByUserId instead of
            // failing.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderApprovals_AspNetUsers_ApprovedByUserId",
                table: "OrderApprovals",
                column: "ApprovedByUserId",
                principalTable: "AspNetUsers",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull,
                onUpdate: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_OrderEvents_AspNetUsers_TriggeredByUserId",
                table: "OrderEvents");

            // Restrict makes deleting a user fail while any event still references them; onUpdate
            // is left at its default here.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderEvents_AspNetUsers_TriggeredByUserId",
                table: "OrderEvents",
                column: "TriggeredByUserId",
                principalTable: "AspNetUsers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.DropForeignKey(
                name: "FK_OrderApprovals_AspNetUsers_ApprovedByUserId",
                table: "OrderApprovals");

            migrationBuilder.AddForeignKey(
                name: "FK_OrderApprovals_AspNetUsers_ApprovedByUserId",
                table: "OrderApprovals",
                column: "ApprovedByUserId",
                principalTable: "AspNetUsers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
