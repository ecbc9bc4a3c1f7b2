/*
 * Adds a required integer AnswerTimeoutSeconds column to the Voicemail table and removes it again
 * on rollback, so Up and Down mirror each other.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260412202003_AddVoicemailAnswerTimeout")]
    public partial class AddVoicemailAnswerTimeout : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the default of 30 fills it for rows that already
            // exist when the migration runs.
            migrationBuilder.AddColumn<int>(
                name: "AnswerTimeoutSeconds",
                table: "Voicemail",
                type: "int",
                nullable: false,
                defaultValue: 30);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored values, so reapplying Up resets every row to
            // 30.
            migrationBuilder.DropColumn(
                name: "AnswerTimeoutSeconds",
                table: "Voicemail");
        }
    }
}
