/*
 * Adds two role columns to AspNetRoles, an integer ServiceAreaScope and a JSON-text ServiceAreas,
 * and ensures that every role has values for them. Up creates the columns as nullable, backfills
 * existing rows, then makes both columns required with defaults. It also appends the value 7 to
 * the root organisation's PermittedServiceAreas array. Down drops the two columns.
 */
namespace DataModels.Migrations.Permanent
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20260729071617_AddRoleServiceAreaMetadata")]
    public partial class AddRoleServiceAreaMetadata : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Both columns start out nullable so that existing rows can be filled before a NOT
            // NULL constraint applies.
            migrationBuilder.AddColumn<int>(
                name: "ServiceAreaScope",
                table: "AspNetRoles",
                type: "int",
                nullable: true);
            migrationBuilder.AddColumn<string>(
                name: "ServiceAreas",
                table: "AspNetRoles",
                type: "nvarchar(max)",
                nullable: true);
            // Existing roles get scope 0 and an empty JSON array; SQL Server would reject the
            // later change to NOT NULL while any NULLs remain.
            migrationBuilder.Sql("UPDATE [AspNetRoles] SET [ServiceAreaScope] = 0 WHERE [ServiceAreaScope] IS NULL");
            migrationBuilder.Sql("UPDATE [AspNetRoles] SET [ServiceAreas] = '[]' WHERE [ServiceAreas] IS NULL");
            // The defaults 0 and '[]' fill these columns on later inserts that leave them out.
            migrationBuilder.AlterColumn<int>(
                name: "ServiceAreaScope",
                table: "AspNetRoles",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);
            migrationBuilder.AlterColumn<string>(
                name: "ServiceAreas",
                table: "AspNetRoles",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "[]",
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);
            // The update runs only when exactly one organisation has no parent. Rows with NULL or
            // invalid JSON are skipped, and NOT EXISTS keeps reruns from adding duplicates: [1,3]
            // becomes [1,3,7], while [7] is left unchanged.
            migrationBuilder.Sql(
                @"
                IF (SELECT COUNT(*) FROM [Organisations] WHERE [ParentOrganisationId] IS NULL) = 1
                BEGIN
                    UPDATE [Organisations]
                    SET [PermittedServiceAreas] = JSON_MODIFY([PermittedServiceAreas], 'append $', 7)
                    WHERE [ParentOrganisationId] IS NULL
                      AND [PermittedServiceAreas] IS NOT NULL
                      AND ISJSON([PermittedServiceAreas]) = 1
                      AND NOT EXISTS (
                          SELECT 1 FROM OPENJSON([PermittedServiceAreas])
                          WHERE TRY_CAST([value] AS int) = 7
                      );
                END");
        }
        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards all role scope and service-area values stored in them.
            migrationBuilder.DropColumn(
                name: "ServiceAreaScope",
                table: "AspNetRoles");
            migrationBuilder.DropColumn(
                name: "ServiceAreas",
                table: "AspNetRoles");
        }
    }
}
