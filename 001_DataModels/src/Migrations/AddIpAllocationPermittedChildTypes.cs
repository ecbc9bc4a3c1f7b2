/*
 * Adds a required PermittedChildAllocations text column to the IpAllocations table, and drops it
 * again on rollback.
 */
namespace DataModels.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260311135906_AddIpAllocationPermittedChildTypes")]
    public partial class AddIpAllocationPermittedChildTypes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows need a default value; without one,
            // adding it to a populated table would fail.
            migrationBuilder.AddColumn<string>(
                name: "PermittedChildAllocations",
                table: "IpAllocations",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards whatever values it holds.
            migrationBuilder.DropColumn(
                name: "PermittedChildAllocations",
                table: "IpAllocations");
        }
    }
}
