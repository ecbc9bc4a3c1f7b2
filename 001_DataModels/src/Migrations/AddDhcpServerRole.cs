/*
 * Schema migration that adds three nullable DHCP columns to the ServerRoles table and removes them
 * on rollback. Up and Down mirror each other, so reverting restores the table's earlier shape.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260312152453_AddDhcpServerRole")]
    public partial class AddDhcpServerRole : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table get NULL and the column needs no default
            // value.
            migrationBuilder.AddColumn<int>(
                name: "DhcpPort",
                table: "ServerRoles",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "DhcpServerRole_ApiPort",
                table: "ServerRoles",
                type: "int",
                nullable: true);

            // The SQL "bit" type stores the bool, and NULL means unset.
            migrationBuilder.AddColumn<bool>(
                name: "DhcpServerRole_UseHttps",
                table: "ServerRoles",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored values, so reapplying Up brings the columns back empty.
            migrationBuilder.DropColumn(
                name: "DhcpPort",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "DhcpServerRole_ApiPort",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "DhcpServerRole_UseHttps",
                table: "ServerRoles");
        }
    }
}
