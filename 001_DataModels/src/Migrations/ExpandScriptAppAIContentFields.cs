/*
 * Widens the IntentDefinitionFile and PromptTemplateFile columns of the ScriptApps table from
 * nvarchar(500) to nvarchar(max) on upgrade, and narrows both back to nvarchar(500) on rollback,
 * keeping them nullable in both directions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260203120000_ExpandScriptAppAIContentFields")]
    public partial class ExpandScriptAppAIContentFields : Migration
    {
        /// <summary>
        /// Both columns get the same change with the old type, length and nullability given, so
        /// values longer than 500 characters can be stored after the upgrade.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterColumn<string>(
                name: "IntentDefinitionFile",
                table: "ScriptApps",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(500)",
                oldMaxLength: 500,
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "PromptTemplateFile",
                table: "ScriptApps",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(500)",
                oldMaxLength: 500,
                oldNullable: true);
        }

        /// <summary>
        /// Shrinking to nvarchar(500) on SQL Server fails if any stored value in either column is
        /// longer than 500 characters, so such values must be shortened or cleared before rolling
        /// back.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterColumn<string>(
                name: "IntentDefinitionFile",
                table: "ScriptApps",
                type: "nvarchar(500)",
                maxLength: 500,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "PromptTemplateFile",
                table: "ScriptApps",
                type: "nvarchar(500)",
                maxLength: 500,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);
        }

        /// <summary>
        /// The target model holds only annotations and the identity-column default, with no entity
        /// types.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);
        }
    }
}
