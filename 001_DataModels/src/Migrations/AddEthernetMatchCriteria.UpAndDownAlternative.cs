/*
 * Adds four nullable columns to the ProfileMatchCriterias table, two int and two nvarchar(max),
 * and Down removes them again on rollback. Down drops the same four names that Up adds, so any
 * column added to or renamed in one list must change in the other too.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddEthernetMatchCriteria : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because each column is nullable, existing rows need no default value and simply hold
            // null in every new column.
            migrationBuilder.AddColumn<int>(
                name: "EthernetType",
                table: "ProfileMatchCriterias",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "MacAddress",
                table: "ProfileMatchCriterias",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "MacAddressMask",
                table: "ProfileMatchCriterias",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MacAddressRange",
                table: "ProfileMatchCriterias",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them, so rolling back and then
            // reapplying leaves all four null.
            migrationBuilder.DropColumn(
                name: "EthernetType",
                table: "ProfileMatchCriterias");

            migrationBuilder.DropColumn(
                name: "MacAddress",
                table: "ProfileMatchCriterias");

            migrationBuilder.DropColumn(
                name: "MacAddressMask",
                table: "ProfileMatchCriterias");

            migrationBuilder.DropColumn(
                name: "MacAddressRange",
                table: "ProfileMatchCriterias");
        }
    }
}
