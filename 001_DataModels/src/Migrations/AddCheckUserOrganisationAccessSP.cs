/*
 * Adds a SQL Server stored procedure that decides whether a user may reach an organisation. It
 * starts at the user's own organisation, follows ParentOrganisationId links downward to gather
 * every descendant, and sets HasAccess to 1 if the target is among them; Down removes it.
 */
namespace DataModels.Migrations
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using DataModels.DbContext;

    [DbContext(typeof(SqlDbContext))]
    [Migration("20251202124524_AddCheckUserOrganisationAccessSP")]
    public partial class AddCheckUserOrganisationAccessSP : Migration
    {
        /// <summary>
        /// CREATE OR ALTER lets Up rerun where the procedure already exists; access flows only
        /// downward, and a user without an organisation gets 0.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQL Server version of your stored procedure
            string sql = $@"
CREATE OR ALTER PROCEDURE CheckUserOrganisationAccess
    @UserId NVARCHAR(450),
    @OrganisationId UNIQUEIDENTIFIER,
    @HasAccess BIT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;

    WITH UserOrg AS (
        SELECT o.Id
        FROM AspNetUsers AS au
        INNER JOIN Organisations AS o ON au.OrganisationId = o.Id
        WHERE au.Id = @UserId
    ),
    RecursiveOrganisations AS (
        SELECT o.*
        FROM Organisations AS o
        INNER JOIN UserOrg AS uo ON uo.Id = o.Id
        UNION ALL
        SELECT o.*
        FROM Organisations AS o
        JOIN RecursiveOrganisations AS ro ON o.ParentOrganisationId = ro.Id
    )
    SELECT @HasAccess = CASE WHEN EXISTS (
        SELECT 1 FROM RecursiveOrganisations WHERE Id = @OrganisationId
    ) THEN 1 ELSE 0 END;
END";

            // The procedure text is the only statement in this batch, which CREATE PROCEDURE
            // requires.
            migrationBuilder.Sql(sql);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS keeps rollback from failing when the procedure is already gone.
            migrationBuilder.Sql("DROP PROCEDURE IF EXISTS CheckUserOrganisationAccess");
        }
    }
}
