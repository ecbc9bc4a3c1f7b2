/*
 * An Entity Framework Core migration that removes the Region column from the Servers table on
 * upgrade and re-adds it on rollback.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#region DataModels.Migrations

namespace DataModels.Migrations;

/// <inheritdoc />
[DbContextAttribute(typeof(SqlDbContext))]
[Migration("20251125144119_RemoveRegionFromServer")]
public partial class RemoveRegionFromServer : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards any stored Region values, and Down cannot bring them back.
        migrationBuilder.DropColumn(
            name: "Region",
            table: "Servers");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The column returns as a non-nullable int defaulting to 0, so every existing row gets 0
        // instead of its old value.
        migrationBuilder.AddColumn<int>(
            name: "Region",
            table: "Servers",
            type: "int",
            nullable: false,
            defaultValue: 0);
    }
}

#endregion
