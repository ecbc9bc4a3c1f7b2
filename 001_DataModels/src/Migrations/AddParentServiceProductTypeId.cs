/*
 * Adds an optional parent link to ServiceProductTypes that points at another row in the same
 * table, and indexes it. Down undoes the steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260304113820_AddParentServiceProductTypeId")]
    public partial class AddParentServiceProductTypeId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing rows stay valid without a parent, and a null value marks a
            // top-level type.
            migrationBuilder.AddColumn<Guid>(
                name: "ParentServiceProductTypeId",
                table: "ServiceProductTypes",
                type: "uniqueidentifier",
                nullable: true);

            // Indexes the new column so queries that look up child types by parent id can use it.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceProductTypes_ParentServiceProductTypeId",
                table: "ServiceProductTypes",
                column: "ParentServiceProductTypeId");

            // Restrict makes deleting a type fail while any other row still names it as parent.
            migrationBuilder.AddForeignKey(
                name: "FK_ServiceProductTypes_ServiceProductTypes_ParentServiceProductTypeId",
                table: "ServiceProductTypes",
                column: "ParentServiceProductTypeId",
                principalTable: "ServiceProductTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first, because the column it references can't be dropped while
            // the constraint still depends on it.
            migrationBuilder.DropForeignKey(
                name: "FK_ServiceProductTypes_ServiceProductTypes_ParentServiceProductTypeId",
                table: "ServiceProductTypes");

            migrationBuilder.DropIndex(
                name: "IX_ServiceProductTypes_ParentServiceProductTypeId",
                table: "ServiceProductTypes");

            // Dropping the column discards every stored parent link.
            migrationBuilder.DropColumn(
                name: "ParentServiceProductTypeId",
                table: "ServiceProductTypes");
        }
    }
}
