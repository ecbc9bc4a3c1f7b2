/*
 * Adds two non-nullable columns, a boolean flag on DestinationGroups and an integer Direction on
 * CallRateCardEntries, and Down drops both again. Each column has a default, so existing rows get
 * a value when it is added.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260725135536_AddInboundCallCharging")]
    public partial class AddInboundCallCharging : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing destination groups need a default, and
            // they receive false.
            migrationBuilder.AddColumn<bool>(
                name: "ChargeInboundCalls",
                table: "DestinationGroups",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Existing rate card entries receive 0 for Direction.
            migrationBuilder.AddColumn<int>(
                name: "Direction",
                table: "CallRateCardEntries",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored flag value, so reapplying Up resets all
            // rows to false.
            migrationBuilder.DropColumn(
                name: "ChargeInboundCalls",
                table: "DestinationGroups");

            // Stored Direction values are lost here and come back as 0 if Up is reapplied.
            migrationBuilder.DropColumn(
                name: "Direction",
                table: "CallRateCardEntries");
        }
    }
}
