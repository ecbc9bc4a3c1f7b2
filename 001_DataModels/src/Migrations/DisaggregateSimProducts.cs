/*
 * Splits the single product-type link on SimAllocations into two Entity Framework Core migration
 * links, both pointing at ServiceProductTypes with Restrict on delete: the existing column,
 * renamed to a hardware link, and a new optional data link. Up also makes FormFactor on
 * SimServiceProductTypes nullable and adds a required Category column there. It adds two nullable
 * timestamps to SimAllocations as well. Down undoes these steps, dropping the new constraints and
 * columns first, then reversing the rename and re-creating the original foreign key last.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260227142636_DisaggregateSimProducts")]
    public partial class DisaggregateSimProducts : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old foreign key's name embeds the old column name, so it is dropped here and an
            // equivalent constraint under the Hardware name is added at the end of Up on the same
            // column.
            migrationBuilder.DropForeignKey(
                name: "FK_SimAllocations_ServiceProductTypes_ServiceProductTypeId",
                table: "SimAllocations");

            // A rename keeps the stored values, so every allocation's current product type becomes
            // its hardware product type without copying any data.
            migrationBuilder.RenameColumn(
                name: "ServiceProductTypeId",
                table: "SimAllocations",
                newName: "HardwareProductTypeId");

            migrationBuilder.RenameIndex(
                name: "IX_SimAllocations_ServiceProductTypeId",
                table: "SimAllocations",
                newName: "IX_SimAllocations_HardwareProductTypeId");

            // Only the NOT NULL rule is lifted; existing FormFactor values stay as they are.
            migrationBuilder.AlterColumn<int>(
                name: "FormFactor",
                table: "SimServiceProductTypes",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // The column is non-nullable, so the default of 1 is what every existing row receives
            // when the column is added.
            migrationBuilder.AddColumn<int>(
                name: "Category",
                table: "SimServiceProductTypes",
                type: "int",
                nullable: false,
                defaultValue: 1);

            migrationBuilder.AddColumn<DateTime>(
                name: "DataPlanActivatedAtUtc",
                table: "SimAllocations",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DataPlanChangedAtUtc",
                table: "SimAllocations",
                type: "datetime2",
                nullable: true);

            // Nullable, so existing allocations stay valid without a data product; the index below
            // is created before the foreign key that uses this column.
            migrationBuilder.AddColumn<Guid>(
                name: "DataProductTypeId",
                table: "SimAllocations",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_SimAllocations_DataProductTypeId",
                table: "SimAllocations",
                column: "DataProductTypeId");

            // With Restrict, a ServiceProductTypes row cannot be deleted while any allocation
            // references it through this column or the hardware column.
            migrationBuilder.AddForeignKey(
                name: "FK_SimAllocations_ServiceProductTypes_DataProductTypeId",
                table: "SimAllocations",
                column: "DataProductTypeId",
                principalTable: "ServiceProductTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_SimAllocations_ServiceProductTypes_HardwareProductTypeId",
                table: "SimAllocations",
                column: "HardwareProductTypeId",
                principalTable: "ServiceProductTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_SimAllocations_ServiceProductTypes_DataProductTypeId",
                table: "SimAllocations");

            migrationBuilder.DropForeignKey(
                name: "FK_SimAllocations_ServiceProductTypes_HardwareProductTypeId",
                table: "SimAllocations");

            // The index is removed before its column is dropped further down, and after the
            // foreign key on that column.
            migrationBuilder.DropIndex(
                name: "IX_SimAllocations_DataProductTypeId",
                table: "SimAllocations");

            // Dropping these columns discards their stored values; a later Up starts Category at 1
            // again and the timestamps and data links as null.
            migrationBuilder.DropColumn(
                name: "Category",
                table: "SimServiceProductTypes");

            migrationBuilder.DropColumn(
                name: "DataPlanActivatedAtUtc",
                table: "SimAllocations");

            migrationBuilder.DropColumn(
                name: "DataPlanChangedAtUtc",
                table: "SimAllocations");

            migrationBuilder.DropColumn(
                name: "DataProductTypeId",
                table: "SimAllocations");

            // Only the name changes back, so hardware product links become the original service
            // product links; the data product links were already removed above.
            migrationBuilder.RenameColumn(
                name: "HardwareProductTypeId",
                table: "SimAllocations",
                newName: "ServiceProductTypeId");

            migrationBuilder.RenameIndex(
                name: "IX_SimAllocations_HardwareProductTypeId",
                table: "SimAllocations",
                newName: "IX_SimAllocations_ServiceProductTypeId");

            // Rolling back makes FormFactor required again, with 0 as the default value given to
            // the column.
            migrationBuilder.AlterColumn<int>(
                name: "FormFactor",
                table: "SimServiceProductTypes",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);

            // Re-creates the original constraint under its original name once the column has its
            // old name back, matching the schema before Up ran.
            migrationBuilder.AddForeignKey(
                name: "FK_SimAllocations_ServiceProductTypes_ServiceProductTypeId",
                table: "SimAllocations",
                column: "ServiceProductTypeId",
                principalTable: "ServiceProductTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
