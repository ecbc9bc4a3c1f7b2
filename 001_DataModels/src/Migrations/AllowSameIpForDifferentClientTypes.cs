/*
 * Relaxes the uniqueness rule on RadiusClients so that one IpAddress may be stored once per
 * ClientType rather than once overall. Down restores the single-column rule.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260420183344_AllowSameIpForDifferentClientTypes")]
    public partial class AllowSameIpForDifferentClientTypes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping this index removes the rule that allows each IpAddress only once in the
            // table.
            migrationBuilder.DropIndex(
                name: "IX_RadiusClients_IpAddress",
                table: "RadiusClients");

            migrationBuilder.CreateIndex(
                name: "IX_RadiusClients_IpAddress_ClientType",
                table: "RadiusClients",
                columns: new[] { "IpAddress", "ClientType" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_RadiusClients_IpAddress_ClientType",
                table: "RadiusClients");

            // This fails if rows still share an IpAddress across ClientTypes, so such duplicates
            // must be removed before reverting.
            migrationBuilder.CreateIndex(
                name: "IX_RadiusClients_IpAddress",
                table: "RadiusClients",
                column: "IpAddress",
                unique: true);
        }
    }
}
