/*
 * An Entity Framework Core migration for the SQL context: Up drops two boolean columns from the
 * AspNetUsers table, and Down adds them back so the schema change can be rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260122123527_RemoveTwoFactorRequiredAndCanBeAccountManager")]
    public partial class RemoveTwoFactorRequiredAndCanBeAccountManager : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column also discards every value stored in it.
            migrationBuilder.DropColumn(
                name: "CanBeAnAccountManager",
                table: "AspNetUsers");

            migrationBuilder.DropColumn(
                name: "TwoFactorRequired",
                table: "AspNetUsers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restored as nullable bit with no default, so existing rows get null rather than
            // their earlier values.
            migrationBuilder.AddColumn<bool>(
                name: "CanBeAnAccountManager",
                table: "AspNetUsers",
                type: "bit",
                nullable: true);

            // Same as above: rolled-back rows hold null here.
            migrationBuilder.AddColumn<bool>(
                name: "TwoFactorRequired",
                table: "AspNetUsers",
                type: "bit",
                nullable: true);
        }
    }
}
