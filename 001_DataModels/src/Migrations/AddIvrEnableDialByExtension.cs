/*
 * Entity Framework Core schema migration, bound to SqlDbContext, that adds a nullable bit column
 * EnableDialByExtension to SystemModules in Up and removes it in Down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260617085457_AddIvrEnableDialByExtension")]
    public partial class AddIvrEnableDialByExtension : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable with no default, the column is added with NULL in every existing row,
            // so no backfill is needed.
            migrationBuilder.AddColumn<bool>(
                name: "EnableDialByExtension",
                table: "SystemModules",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored since Up ran.
            migrationBuilder.DropColumn(
                name: "EnableDialByExtension",
                table: "SystemModules");
        }
    }
}
