/*
 * Adds a nullable RequireMemberConfirm bit column to SystemModules and sets it to true for
 * existing ring group rows; rollback drops it.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent;

[DbContext(typeof(SqlDbContext))]
[Migration("20260727075326_RingGroupRequireMemberConfirm")]
public partial class RingGroupRequireMemberConfirm : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AddColumn<bool>(
            "RequireMemberConfirm",
            "SystemModules",
            "bit",
            nullable: true
        );
        // Only rows with the RingGroupModule discriminator get a value, so other module kinds
        // sharing this table stay null.
        migrationBuilder.Sql(
            @"UPDATE SystemModules
                     SET RequireMemberConfirm = 1
                   WHERE Discriminator = 'RingGroupModule'
                     AND RequireMemberConfirm IS NULL;"
        );
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards every stored value.
        migrationBuilder.DropColumn("RequireMemberConfirm", "SystemModules");
    }
}
