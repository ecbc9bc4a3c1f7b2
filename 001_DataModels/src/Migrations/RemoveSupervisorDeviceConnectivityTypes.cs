/*
 * An EF Core migration for SupervisorDevices: Up drops the primary and secondary connectivity-type
 * columns, and Down adds them back as int columns, the primary one required with a default of 0
 * and the secondary one nullable.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260209111434_RemoveSupervisorDeviceConnectivityTypes")]
    public partial class RemoveSupervisorDeviceConnectivityTypes : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "PrimaryConnectivityType",
                table: "SupervisorDevices");

            migrationBuilder.DropColumn(
                name: "SecondaryConnectivityType",
                table: "SupervisorDevices");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down cannot recover values that Up dropped, so every existing row gets 0 in this
            // restored non-nullable column.
            migrationBuilder.AddColumn<int>(
                name: "PrimaryConnectivityType",
                table: "SupervisorDevices",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // This column is nullable and has no default, so existing rows come back as NULL.
            migrationBuilder.AddColumn<int>(
                name: "SecondaryConnectivityType",
                table: "SupervisorDevices",
                type: "int",
                nullable: true);
        }
    }
}
