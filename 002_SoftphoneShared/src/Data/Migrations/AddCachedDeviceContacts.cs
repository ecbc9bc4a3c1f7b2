/*
 * Creates the DeviceContacts table, in which each row holds one contact keyed by Id and carries a
 * single phone number, along with indexes on PhoneNumber and LastSynced. Up builds the table first
 * and then its two indexes, since an index needs its table to exist. Down undoes all of it with a
 * single table drop.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Softphone.Shared.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LocalDbContext))]
    [Migration("20260412000000_AddCachedDeviceContacts")]
    public class AddCachedDeviceContacts : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Email and Company are the only nullable columns, and every other column must be
            // given a value. LastSynced is a DateTime, but SQLite stores it as TEXT.
            migrationBuilder.CreateTable(
                name: "DeviceContacts",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    DisplayName = table.Column<string>(type: "TEXT", nullable: false),
                    GivenName = table.Column<string>(type: "TEXT", nullable: false),
                    FamilyName = table.Column<string>(type: "TEXT", nullable: false),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Company = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneType = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSynced = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Id alone is the primary key, so a contact can hold only one row and so only
                    // one phone number.
                    table.PrimaryKey("PK_DeviceContacts", x => x.Id);
                });

            // This index lets queries that filter on PhoneNumber avoid scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceContacts_PhoneNumber",
                table: "DeviceContacts",
                column: "PhoneNumber");

            migrationBuilder.CreateIndex(
                name: "IX_DeviceContacts_LastSynced",
                table: "DeviceContacts",
                column: "LastSynced");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes both of its indexes, so Down needs no separate
            // DropIndex calls.
            migrationBuilder.DropTable(
                name: "DeviceContacts");
        }
    }
}
