/*
 * Adds a table that stores a minimum and maximum bandwidth in Mbps against a ServiceProductTypes
 * row sharing its Id; Down reverses Up by dropping the table.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260716130659_AddNetworkApplianceBandProductType")]
    public partial class AddNetworkApplianceBandProductType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "NetworkApplianceServiceProductTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    MinBandwidthMbps = table.Column<int>(type: "int", nullable: false),
                    MaxBandwidthMbps = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Id is both primary key and foreign key, so each ServiceProductTypes row has
                    // at most one row here.
                    table.PrimaryKey("PK_NetworkApplianceServiceProductTypes", x => x.Id);
                    // Inserting a row needs the matching ServiceProductTypes row to exist first,
                    // and deleting that row also deletes its bandwidth row through the cascade.
                    table.ForeignKey(
                        name: "FK_NetworkApplianceServiceProductTypes_ServiceProductTypes_Id",
                        column: x => x.Id,
                        principalTable: "ServiceProductTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards all stored bandwidth values along with its key and
            // foreign key.
            migrationBuilder.DropTable(name: "NetworkApplianceServiceProductTypes");
        }
    }
}
