/*
 * Adds a nullable PlatformContactId TEXT column to DeviceContacts, and Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Softphone.Shared.Data.Migrations
{
    /// <summary>
    /// Migration to add PlatformContactId column for tracking platform-specific contact IDs.
    /// </summary>
    [DbContext(typeof(LocalDbContext))]
    [Migration("20260421190000_DeviceContactPlatformId")]
    public class DeviceContactPlatformId : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable and has no default, so every existing contact row holds null.
            migrationBuilder.AddColumn<string>(
                name: "PlatformContactId",
                table: "DeviceContacts",
                type: "TEXT",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column also discards any platform IDs stored in it.
            migrationBuilder.DropColumn(
                name: "PlatformContactId",
                table: "DeviceContacts");
        }
    }
}
