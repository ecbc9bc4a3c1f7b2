/*
 * Adds a nullable EmailId column to EmailSenderConfigs, backed by a filtered unique index, and
 * four branding columns to AccountConfigs. Down reverses these changes, removing the index before
 * the column it covers.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260304114607_AddBrandingEmailSenderFields")]
    public partial class AddBrandingEmailSenderFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // EmailId is nullable, so existing sender rows need no value when the column is added.
            migrationBuilder.AddColumn<int>(
                name: "EmailId",
                table: "EmailSenderConfigs",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "BrandingLogoId",
                table: "AccountConfigs",
                type: "int",
                nullable: true);

            // BrandingOnly is non-nullable, so the false default fills every existing
            // AccountConfigs row as the column is created.
            migrationBuilder.AddColumn<bool>(
                name: "BrandingOnly",
                table: "AccountConfigs",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "BrandingPrimaryColor",
                table: "AccountConfigs",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "BrandingSecondaryColor",
                table: "AccountConfigs",
                type: "nvarchar(max)",
                nullable: true);

            // The filter limits uniqueness to non-null values. Two rows with EmailId 5 are
            // rejected, but any number of rows may leave EmailId NULL.
            migrationBuilder.CreateIndex(
                name: "IX_EmailSenderConfigs_EmailId",
                table: "EmailSenderConfigs",
                column: "EmailId",
                unique: true,
                filter: "[EmailId] IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes first because SQL Server will not drop a column that an index still
            // references.
            migrationBuilder.DropIndex(
                name: "IX_EmailSenderConfigs_EmailId",
                table: "EmailSenderConfigs");

            migrationBuilder.DropColumn(
                name: "EmailId",
                table: "EmailSenderConfigs");

            migrationBuilder.DropColumn(
                name: "BrandingLogoId",
                table: "AccountConfigs");

            migrationBuilder.DropColumn(
                name: "BrandingOnly",
                table: "AccountConfigs");

            migrationBuilder.DropColumn(
                name: "BrandingPrimaryColor",
                table: "AccountConfigs");

            migrationBuilder.DropColumn(
                name: "BrandingSecondaryColor",
                table: "AccountConfigs");
        }
    }
}
