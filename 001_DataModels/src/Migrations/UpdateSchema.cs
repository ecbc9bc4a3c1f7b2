/*
 * Applies an Entity Framework Core schema change to the Organisations table, removing four limit
 * columns and adding a billing flag. Up runs when the migration is applied, and Down restores the
 * earlier column layout when it is rolled back.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20251121110805_UpdateSchema")]
    public partial class UpdateSchema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards its stored values, so a later Down cannot bring back the
            // numbers held here.
            migrationBuilder.DropColumn(
                name: "MaxConcurrentCalls",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "MaxExtensions",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "MaxPhoneSystems",
                table: "Organisations");

            migrationBuilder.DropColumn(
                name: "MaxStorageBytes",
                table: "Organisations");

            // The column is non-nullable, so existing rows need a default; every current
            // organisation starts with false.
            migrationBuilder.AddColumn<bool>(
                name: "EnabledForBilling",
                table: "Organisations",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "EnabledForBilling",
                table: "Organisations");

            // The restored columns are nullable, so every existing row gets NULL rather than its
            // earlier value.
            migrationBuilder.AddColumn<int>(
                name: "MaxConcurrentCalls",
                table: "Organisations",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MaxExtensions",
                table: "Organisations",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MaxPhoneSystems",
                table: "Organisations",
                type: "int",
                nullable: true);

            // This uses bigint rather than int so that byte counts above about two billion still
            // fit.
            migrationBuilder.AddColumn<long>(
                name: "MaxStorageBytes",
                table: "Organisations",
                type: "bigint",
                nullable: true);
        }
    }
}
