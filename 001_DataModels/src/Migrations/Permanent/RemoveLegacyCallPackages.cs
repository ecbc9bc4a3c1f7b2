/*
 * Schema migration that, when applied, deletes the CallUsageRecord, CallPackageAssignments and
 * CallPackages tables from the database mapped by SqlDbContext.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <summary>
    /// Retire la filière legacy des forfaits d'appels (CallPackages).
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(
        typeof(DbContext.SqlDbContext))]
    [Migration("20260725100747_RemoveLegacyCallPackages")]
    public partial class RemoveLegacyCallPackages : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The tables are dropped in the order listed, so CallPackages goes last, after the
            // other two.
            migrationBuilder.DropTable(name: "CallUsageRecord");
            migrationBuilder.DropTable(name: "CallPackageAssignments");
            migrationBuilder.DropTable(name: "CallPackages");
        }
    }
}
