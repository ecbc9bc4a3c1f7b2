/*
 * Entity Framework Core migration for SqlDbContext that adds a nullable VrfName text column to
 * BroadbandLines on upgrade and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260226113051_AddVrfToBroadbandLine")]
    public partial class AddVrfToBroadbandLine : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows receive null and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "VrfName",
                table: "BroadbandLines",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback loses any values stored in this column.
            migrationBuilder.DropColumn(
                name: "VrfName",
                table: "BroadbandLines");
        }
    }
}
