/*
 * Reverses the hardware phone schema change. The Down step removes the phone-model and phone-line
 * tables and the provisioning columns on HardwarePhones. It restores the earlier column names and
 * rebuilds a manufacturer and model catalogue, with foreign keys linking phones, order lines and
 * extensions to it. EF Core runs these MigrationBuilder calls in the order written when rolling
 * back this migration. The order matters: constraints are removed before the tables or columns
 * they reference change, and referenced tables exist before any key points at them.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddNewHardwarePhoneSchema : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys leaving HardwarePhones are dropped first, because PhoneModels
            // cannot be dropped while a key still references it, and PhoneModelId is renamed
            // below.
            migrationBuilder.DropForeignKey(
                name: "FK_HardwarePhones_PhoneModels_PhoneModelId",
                table: "HardwarePhones");

            migrationBuilder.DropForeignKey(
                name: "FK_HardwarePhones_Service_Id",
                table: "HardwarePhones");

            migrationBuilder.DropTable(
                name: "HardwarePhoneLines");

            migrationBuilder.DropTable(
                name: "PhoneModels");

            // The unique index must go before the column is widened to nvarchar(max), because SQL
            // Server cannot use an nvarchar(max) column as an index key. Once it is gone, the
            // database no longer rejects duplicate MAC values.
            migrationBuilder.DropIndex(
                name: "IX_HardwarePhones_MacAddress_Unique",
                table: "HardwarePhones");

            // These columns are dropped along with their data, so rolling back discards any
            // provisioning times, source IPs, settings JSON, driver class names and serial numbers
            // stored in them.
            migrationBuilder.DropColumn(
                name: "LastProvisionedAtUtc",
                table: "HardwarePhones");

            migrationBuilder.DropColumn(
                name: "LastProvisionedFromIp",
                table: "HardwarePhones");

            migrationBuilder.DropColumn(
                name: "PhoneSettingsJson",
                table: "HardwarePhones");

            migrationBuilder.DropColumn(
                name: "ProvisioningDriverClass",
                table: "HardwarePhones");

            migrationBuilder.DropColumn(
                name: "SerialNumber",
                table: "HardwarePhones");

            // Renames change only names and keep the data in place. MacAddress values survive
            // under the old casing, and PhoneModelId values stay in the column now called
            // PhoneSystemId.
            migrationBuilder.RenameColumn(
                name: "MacAddress",
                table: "HardwarePhones",
                newName: "MACAddress");

            migrationBuilder.RenameColumn(
                name: "PhoneModelId",
                table: "HardwarePhones",
                newName: "PhoneSystemId");

            // The index follows its renamed column, so it is renamed to match rather than dropped
            // and rebuilt.
            migrationBuilder.RenameIndex(
                name: "IX_HardwarePhones_PhoneModelId",
                table: "HardwarePhones",
                newName: "IX_HardwarePhones_PhoneSystemId");

            // Widening from nvarchar(450) to nvarchar(max) keeps every existing value, since no
            // string can be truncated by a larger limit.
            migrationBuilder.AlterColumn<string>(
                name: "MACAddress",
                table: "HardwarePhones",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(450)");

            // A non-nullable column added to a table that may already hold rows needs a default,
            // which every existing row receives. The same applies to the two order-line columns
            // below.
            migrationBuilder.AddColumn<Guid>(
                name: "HardwarePhoneModelId",
                table: "HardwarePhones",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            migrationBuilder.AddColumn<Guid>(
                name: "HardwarePhoneAllocatedId",
                table: "HardwareOrderLines",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            migrationBuilder.AddColumn<Guid>(
                name: "RequestedPhoneModelId",
                table: "HardwareOrderLines",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // This column is nullable, so no default is needed and existing extensions start with
            // no phone linked.
            migrationBuilder.AddColumn<Guid>(
                name: "HardwarePhoneId",
                table: "Extension",
                type: "uniqueidentifier",
                nullable: true);

            // Manufacturers are created before models because the models table declares its key to
            // this table inside its own CreateTable call.
            migrationBuilder.CreateTable(
                name: "HardwarePhoneManufacturers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HardwarePhoneManufacturers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "HardwarePhoneModels",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    HardwarePhoneManufacturerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HardwarePhoneModels", x => x.Id);
                    // Restrict makes the database refuse to delete a manufacturer that a model
                    // still references. The nullable column lets a model exist without any
                    // manufacturer.
                    table.ForeignKey(
                        name: "FK_HardwarePhoneModels_HardwarePhoneManufacturers_HardwarePhoneManufacturerId",
                        column: x => x.HardwarePhoneManufacturerId,
                        principalTable: "HardwarePhoneManufacturers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each new foreign-key column gets its own non-unique index, created before the key
            // that uses it.
            migrationBuilder.CreateIndex(
                name: "IX_HardwarePhones_HardwarePhoneModelId",
                table: "HardwarePhones",
                column: "HardwarePhoneModelId");

            migrationBuilder.CreateIndex(
                name: "IX_HardwareOrderLines_HardwarePhoneAllocatedId",
                table: "HardwareOrderLines",
                column: "HardwarePhoneAllocatedId");

            migrationBuilder.CreateIndex(
                name: "IX_HardwareOrderLines_RequestedPhoneModelId",
                table: "HardwareOrderLines",
                column: "RequestedPhoneModelId");

            migrationBuilder.CreateIndex(
                name: "IX_Extension_HardwarePhoneId",
                table: "Extension",
                column: "HardwarePhoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HardwarePhoneModels_HardwarePhoneManufacturerId",
                table: "HardwarePhoneModels",
                column: "HardwarePhoneManufacturerId");

            // Keys are added last, once every referencing column and referenced table exists. Each
            // uses Restrict, so a phone or model cannot be deleted while a row still points to it.
            migrationBuilder.AddForeignKey(
                name: "FK_Extension_HardwarePhones_HardwarePhoneId",
                table: "Extension",
                column: "HardwarePhoneId",
                principalTable: "HardwarePhones",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_HardwareOrderLines_HardwarePhoneModels_RequestedPhoneModelId",
                table: "HardwareOrderLines",
                column: "RequestedPhoneModelId",
                principalTable: "HardwarePhoneModels",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_HardwareOrderLines_HardwarePhones_HardwarePhoneAllocatedId",
                table: "HardwareOrderLines",
                column: "HardwarePhoneAllocatedId",
                principalTable: "HardwarePhones",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_HardwarePhones_HardwarePhoneModels_HardwarePhoneModelId",
                table: "HardwarePhones",
                column: "HardwarePhoneModelId",
                principalTable: "HardwarePhoneModels",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // This restores the key to PhoneSystems on the column renamed earlier. Adding it
            // checks existing rows, so any value present in PhoneSystemId must match a
            // PhoneSystems Id for the statement to succeed.
            migrationBuilder.AddForeignKey(
                name: "FK_HardwarePhones_PhoneSystems_PhoneSystemId",
                table: "HardwarePhones",
                column: "PhoneSystemId",
                principalTable: "PhoneSystems",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
