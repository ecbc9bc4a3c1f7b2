using System;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260305103102_AddCpeRouterEntity")]
    public partial class AddCpeRouterEntity : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_AcsDevices_BroadbandLines_BroadbandLineId",
                table: "AcsDevices");

            migrationBuilder.DropForeignKey(
                name: "FK_AcsDevices_Organisations_OrganisationId",
                table: "AcsDevices");

            migrationBuilder.DropIndex(
                name: "IX_AcsDevices_BroadbandLineId",
                table: "AcsDevices");

            migrationBuilder.DropIndex(
                name: "IX_AcsDevices_OrganisationId",
                table: "AcsDevices");

            migrationBuilder.DropColumn(
                name: "OrganisationId",
                table: "AcsDevices");

            migrationBuilder.RenameColumn(
                name: "BroadbandLineId",
                table: "AcsDevices",
                newName: "CpeRouterId");

            migrationBuilder.Sql("UPDATE [AcsDevices] SET [CpeRouterId] = NULL");

            migrationBuilder.CreateTable(
                name: "CpeRouters",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BroadbandLineId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    OrganisationId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PrimarySimId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    SecondarySimId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Make = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    Model = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    AccessProfileProvisioned = table.Column<bool>(type: "bit", nullable: false),
                    PinProvisionedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    PinProvisionedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PukProvisionedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PukProvisionedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CpeRouters", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CpeRouters_BroadbandLines_BroadbandLineId",
                        column: x => x.BroadbandLineId,
                        principalTable: "BroadbandLines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CpeRouters_Organisations_OrganisationId",
                        column: x => x.OrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CpeRouters_Sims_PrimarySimId",
                        column: x => x.PrimarySimId,
                        principalTable: "Sims",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CpeRouters_Sims_SecondarySimId",
                        column: x => x.SecondarySimId,
                        principalTable: "Sims",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_AcsDevices_CpeRouterId",
                table: "AcsDevices",
                column: "CpeRouterId",
                unique: true,
                filter: "[CpeRouterId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_CpeRouters_BroadbandLineId",
                table: "CpeRouters",
                column: "BroadbandLineId");

            migrationBuilder.CreateIndex(
                name: "IX_CpeRouters_OrganisationId",
                table: "CpeRouters",
                column: "OrganisationId");

            migrationBuilder.CreateIndex(
                name: "IX_CpeRouters_PrimarySimId",
                table: "CpeRouters",
                column: "PrimarySimId");

            migrationBuilder.CreateIndex(
                name: "IX_CpeRouters_SecondarySimId",
                table: "CpeRouters",
                column: "SecondarySimId");

            migrationBuilder.AddForeignKey(
                name: "FK_AcsDevices_CpeRouters_CpeRouterId",
                table: "AcsDevices",
                column: "CpeRouterId",
                principalTable: "CpeRouters",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
