/*
 * Adds a required text column to the PhoneModels table along with a unique index that skips empty
 * values; Down removes the index first and then the column, reversing Up.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace DataModels.Migrations
{
    
    /// <inheritdoc />
    [DbContextAttribute(typeof(SqlDbContext))]
    [Migration("20260409192123_AddPhoneModelExternalModelId")]
    public partial class AddPhoneModelExternalModelId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows receive the empty-string default, so the non-null constraint holds
            // without backfilling data.
            migrationBuilder.AddColumn<string>(
                name: "ExternalModelId",
                table: "PhoneModels",
                type: "nvarchar(450)",
                maxLength: 450,
                nullable: false,
                defaultValue: "");

            // The filter excludes empty values, so the many rows given "" above don't collide;
            // only non-empty IDs must be unique.
            migrationBuilder.CreateIndex(
                name: "IX_PhoneModels_ExternalModelId",
                table: "PhoneModels",
                column: "ExternalModelId",
                unique: true,
                filter: "[ExternalModelId] <> ''");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_PhoneModels_ExternalModelId",
                table: "PhoneModels");

            // Runs after DropIndex because the column can't be dropped while the index still
            // references it.
            migrationBuilder.DropColumn(
                name: "ExternalModelId",
                table: "PhoneModels");
        }
    }
}
