/*
 * Renames the MinimumSec column of the Vehicles table to MinimumCharge when applied and renames it
 * back when reverted; the attributes tie the migration to SqlDbContext and give its id.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260521114311_RenameMinimumSecToMinimumCharge")]
    public partial class RenameMinimumSecToMinimumCharge : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renaming keeps the column's stored values and type in place, unlike a drop and add.
            migrationBuilder.RenameColumn(
                name: "MinimumSec",
                table: "Vehicles",
                newName: "MinimumCharge");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Mirrors Up exactly, so reverting restores the original column name.
            migrationBuilder.RenameColumn(
                name: "MinimumCharge",
                table: "Vehicles",
                newName: "MinimumSec");
        }
    }
}
