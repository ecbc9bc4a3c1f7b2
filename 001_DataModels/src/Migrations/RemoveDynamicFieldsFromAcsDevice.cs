/*
 * An Entity Framework Core migration that removes seven columns from the AcsDevices table and can
 * reverse that change. Up drops the index on Status first and then drops each column. Down adds
 * the columns back with their former SQL types, lengths and nullability, then rebuilds the index.
 * Rolling back restores the schema only, not the values that Up discarded.
 */
#pragma warning disable CA1861 // Prefer 'static readonly' fields over constant array arguments if the called method is called repeatedly and is not mutating the passed array

namespace DataModels.Migrations
{
    using System;

    using DataModels.DbContext;

    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260313191840_RemoveDynamicFieldsFromAcsDevice")]
    public partial class RemoveDynamicFieldsFromAcsDevice : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The index covers Status, so it has to go before the Status column is dropped,
            // because SQL Server refuses to drop a column that an index still references.
            migrationBuilder.DropIndex(
                name: "IX_AcsDevices_Status",
                table: "AcsDevices");

            // Each drop deletes that column's stored values for every row, and Down cannot bring
            // them back.
            migrationBuilder.DropColumn(
                name: "ConnectionRequestUrl",
                table: "AcsDevices");

            migrationBuilder.DropColumn(
                name: "LastInformUtc",
                table: "AcsDevices");

            migrationBuilder.DropColumn(
                name: "SourceIpAddress",
                table: "AcsDevices");

            migrationBuilder.DropColumn(
                name: "Status",
                table: "AcsDevices");

            migrationBuilder.DropColumn(
                name: "Uptime",
                table: "AcsDevices");

            migrationBuilder.DropColumn(
                name: "WanIpv4Address",
                table: "AcsDevices");

            migrationBuilder.DropColumn(
                name: "WanIpv6Address",
                table: "AcsDevices");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Re-added nullable columns come back holding NULL in every existing row.
            migrationBuilder.AddColumn<string>(
                name: "ConnectionRequestUrl",
                table: "AcsDevices",
                type: "nvarchar(500)",
                maxLength: 500,
                nullable: true);

            // LastInformUtc returns as a nullable datetime2 column, so existing rows start with
            // NULL here too.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastInformUtc",
                table: "AcsDevices",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SourceIpAddress",
                table: "AcsDevices",
                type: "nvarchar(45)",
                maxLength: 45,
                nullable: true);

            // Status is non-nullable, so existing rows need a default value, and each one gets 0
            // when the column is added.
            migrationBuilder.AddColumn<int>(
                name: "Status",
                table: "AcsDevices",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<long>(
                name: "Uptime",
                table: "AcsDevices",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "WanIpv4Address",
                table: "AcsDevices",
                type: "nvarchar(45)",
                maxLength: 45,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "WanIpv6Address",
                table: "AcsDevices",
                type: "nvarchar(45)",
                maxLength: 45,
                nullable: true);

            // This step comes last because it needs the Status column that is added just above.
            migrationBuilder.CreateIndex(
                name: "IX_AcsDevices_Status",
                table: "AcsDevices",
                column: "Status");
        }
    }
}
