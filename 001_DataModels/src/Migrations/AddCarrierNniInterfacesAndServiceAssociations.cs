/*
 * Reshapes the SQL Server schema through EF Core. It removes the ServiceId1 link from
 * IpAllocations, adds an OffNet flag to EthernetLines, and creates a CarrierNniInterfaces table
 * plus two association tables that tie broadband and Ethernet lines to those interfaces. The steps
 * run in dependency order: a foreign key and its index are dropped before their column, the parent
 * table is created before the tables whose keys point at it, and the indexes are created once
 * every table exists. Every new foreign key uses Restrict, so rows cannot be deleted while
 * anything still references them.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260309153837_AddCarrierNniInterfacesAndServiceAssociations")]
    public partial class AddCarrierNniInterfacesAndServiceAssociations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint has to go first, because SQL Server refuses to drop a column that a
            // foreign key still depends on.
            migrationBuilder.DropForeignKey(
                name: "FK_IpAllocations_Service_ServiceId1",
                table: "IpAllocations");

            // The index covering ServiceId1 is removed next, for the same reason: an indexed
            // column cannot be dropped.
            migrationBuilder.DropIndex(
                name: "IX_IpAllocations_ServiceId1",
                table: "IpAllocations");

            // Dropping the column permanently discards whatever ServiceId1 values existing
            // IpAllocations rows held.
            migrationBuilder.DropColumn(
                name: "ServiceId1",
                table: "IpAllocations");

            // A non-nullable column added to a populated table needs a default, so every existing
            // Ethernet line starts with OffNet = false (0).
            migrationBuilder.AddColumn<bool>(
                name: "OffNet",
                table: "EthernetLines",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // This table must exist before the two association tables below, since their foreign
            // keys name it as principal table. Name is required and limited to 200 characters,
            // while BackupDslamIpLan may be null.
            migrationBuilder.CreateTable(
                name: "CarrierNniInterfaces",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    NetworkDeviceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ConnectivityCarrierId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    SupportsStaticRouting = table.Column<bool>(type: "bit", nullable: false),
                    SupportsDynamicRouting = table.Column<bool>(type: "bit", nullable: false),
                    BackupDslamIpLan = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdatedDate = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    // The Guid Id is the only key, so nothing at the database level stops two
                    // interfaces on the same device and carrier from sharing a Name.
                    table.PrimaryKey("PK_CarrierNniInterfaces", x => x.Id);
                    // With Restrict, deleting a Carriers row fails while any interface still
                    // points at it through ConnectivityCarrierId.
                    table.ForeignKey(
                        name: "FK_CarrierNniInterfaces_Carriers_ConnectivityCarrierId",
                        column: x => x.ConnectivityCarrierId,
                        principalTable: "Carriers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Likewise, a NetworkDevices row cannot be deleted until its interfaces are
                    // removed or moved to another device.
                    table.ForeignKey(
                        name: "FK_CarrierNniInterfaces_NetworkDevices_NetworkDeviceId",
                        column: x => x.NetworkDeviceId,
                        principalTable: "NetworkDevices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each row links one broadband line to one NNI interface. NumberOfPublicIpPrefixes is
            // required with no default, which works here only because the table starts empty.
            migrationBuilder.CreateTable(
                name: "BroadbandLineNniAssociations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CarrierNniInterfaceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BroadbandLineId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    NumberOfPublicIpPrefixes = table.Column<int>(type: "int", nullable: false),
                    NumberOfStaticPublicIPs = table.Column<int>(type: "int", nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdatedDate = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    // Only Id is unique, so the same line and interface pair may be inserted more
                    // than once, and a line may link to several interfaces.
                    table.PrimaryKey("PK_BroadbandLineNniAssociations", x => x.Id);
                    // Restrict means a broadband line with associations must have them deleted
                    // before the line itself can be deleted.
                    table.ForeignKey(
                        name: "FK_BroadbandLineNniAssociations_BroadbandLines_BroadbandLineId",
                        column: x => x.BroadbandLineId,
                        principalTable: "BroadbandLines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // An interface referenced by any broadband association cannot be deleted until
                    // those rows are gone.
                    table.ForeignKey(
                        name: "FK_BroadbandLineNniAssociations_CarrierNniInterfaces_CarrierNniInterfaceId",
                        column: x => x.CarrierNniInterfaceId,
                        principalTable: "CarrierNniInterfaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // This mirrors the broadband association table column for column, but keys on
            // EthernetLineId instead of BroadbandLineId.
            migrationBuilder.CreateTable(
                name: "EthernetLineNniAssociations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CarrierNniInterfaceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EthernetLineId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    NumberOfPublicIpPrefixes = table.Column<int>(type: "int", nullable: false),
                    NumberOfStaticPublicIPs = table.Column<int>(type: "int", nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdatedDate = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    // As with the broadband table, duplicate interface and line pairs are not
                    // prevented by any constraint.
                    table.PrimaryKey("PK_EthernetLineNniAssociations", x => x.Id);
                    // Together with the broadband table, this makes deleting an interface require
                    // clearing associations from both tables first.
                    table.ForeignKey(
                        name: "FK_EthernetLineNniAssociations_CarrierNniInterfaces_CarrierNniInterfaceId",
                        column: x => x.CarrierNniInterfaceId,
                        principalTable: "CarrierNniInterfaces",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // An Ethernet line with NNI associations cannot be deleted while those rows
                    // exist.
                    table.ForeignKey(
                        name: "FK_EthernetLineNniAssociations_EthernetLines_EthernetLineId",
                        column: x => x.EthernetLineId,
                        principalTable: "EthernetLines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each foreign key column gets its own non-unique index, which supports lookups by
            // line or interface and the reference checks that Restrict performs on delete.
            migrationBuilder.CreateIndex(
                name: "IX_BroadbandLineNniAssociations_BroadbandLineId",
                table: "BroadbandLineNniAssociations",
                column: "BroadbandLineId");

            // This index serves queries that list all broadband lines attached to one interface.
            migrationBuilder.CreateIndex(
                name: "IX_BroadbandLineNniAssociations_CarrierNniInterfaceId",
                table: "BroadbandLineNniAssociations",
                column: "CarrierNniInterfaceId");

            // This index serves finding a carrier's interfaces and the check made when a carrier
            // row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_CarrierNniInterfaces_ConnectivityCarrierId",
                table: "CarrierNniInterfaces",
                column: "ConnectivityCarrierId");

            // This index covers NetworkDeviceId for the same kind of lookup and delete check on
            // devices.
            migrationBuilder.CreateIndex(
                name: "IX_CarrierNniInterfaces_NetworkDeviceId",
                table: "CarrierNniInterfaces",
                column: "NetworkDeviceId");

            // This index serves finding all Ethernet associations for one interface, matching the
            // broadband-side index.
            migrationBuilder.CreateIndex(
                name: "IX_EthernetLineNniAssociations_CarrierNniInterfaceId",
                table: "EthernetLineNniAssociations",
                column: "CarrierNniInterfaceId");

            // This is the last index, the one on EthernetLineId. No composite or unique index
            // exists on either association table.
            migrationBuilder.CreateIndex(
                name: "IX_EthernetLineNniAssociations_EthernetLineId",
                table: "EthernetLineNniAssociations",
                column: "EthernetLineId");
        }
    }
}
