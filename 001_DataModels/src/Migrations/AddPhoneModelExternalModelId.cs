/*
 * Adds an optional text column, ExternalModelId, to the PhoneModels table when applied, and
 * removes it again when rolled back, so Up and Down exactly undo each other.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::DataModels.DbContext.SqlDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20260409192123_AddPhoneModelExternalModelId")]
    public partial class AddPhoneModelExternalModelId : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows simply get NULL and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "ExternalModelId",
                table: "PhoneModels",
                type: "nvarchar(max)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes any values already stored in this column.
            migrationBuilder.DropColumn(
                name: "ExternalModelId",
                table: "PhoneModels");
        }
    }
}
