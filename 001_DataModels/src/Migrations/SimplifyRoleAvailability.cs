/*
 * Reshapes role availability in the schema. Up drops the end-user, extension-user and partner-user
 * boolean columns from both AspNetRoles and AccessProfiles, then renames AvailableToStaffUser to
 * StaffOnly in each table, which keeps that column's stored values. Down renames StaffOnly back
 * and re-adds the three dropped columns, but it cannot restore the values they held, because
 * dropping a column discards its data. Entity Framework Core finds the migration through the
 * DbContext and Migration attributes and runs Up or Down when the database is updated to or past
 * this point.
 */
#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260122102056_SimplifyRoleAvailability")]
    public partial class SimplifyRoleAvailability : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Drop the individual user type flags from AspNetRoles
            migrationBuilder.DropColumn(
                name: "AvailableToEndUser",
                table: "AspNetRoles");

            // As with the column dropped above, any values held here are lost once Up runs, and
            // Down can only recreate the column without them.
            migrationBuilder.DropColumn(
                name: "AvailableToExtensionUser",
                table: "AspNetRoles");

            // This is the third of the three flags on AspNetRoles, so only the staff flag remains
            // on roles, and it is renamed below.
            migrationBuilder.DropColumn(
                name: "AvailableToPartnerUser",
                table: "AspNetRoles");

            // Drop the individual user type flags from AccessProfiles
            migrationBuilder.DropColumn(
                name: "AvailableToEndUser",
                table: "AccessProfiles");

            // The same three columns are removed from AccessProfiles, so both tables end with a
            // single StaffOnly flag.
            migrationBuilder.DropColumn(
                name: "AvailableToExtensionUser",
                table: "AccessProfiles");

            migrationBuilder.DropColumn(
                name: "AvailableToPartnerUser",
                table: "AccessProfiles");

            // Rename AvailableToStaffUser to StaffOnly in AspNetRoles
            migrationBuilder.RenameColumn(
                name: "AvailableToStaffUser",
                table: "AspNetRoles",
                newName: "StaffOnly");

            // Rename AvailableToStaffUser to StaffOnly in AccessProfiles
            migrationBuilder.RenameColumn(
                name: "AvailableToStaffUser",
                table: "AccessProfiles",
                newName: "StaffOnly");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rename StaffOnly back to AvailableToStaffUser in AspNetRoles
            migrationBuilder.RenameColumn(
                name: "StaffOnly",
                table: "AspNetRoles",
                newName: "AvailableToStaffUser");

            // Rename StaffOnly back to AvailableToStaffUser in AccessProfiles
            migrationBuilder.RenameColumn(
                name: "StaffOnly",
                table: "AccessProfiles",
                newName: "AvailableToStaffUser");

            // Add back the individual user type flags to AspNetRoles
            migrationBuilder.AddColumn<bool>(
                name: "AvailableToEndUser",
                table: "AspNetRoles",
                type: "bit",
                nullable: true);

            // These columns are declared nullable, so after a rollback every existing role row
            // holds null here rather than its former true or false.
            migrationBuilder.AddColumn<bool>(
                name: "AvailableToExtensionUser",
                table: "AspNetRoles",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "AvailableToPartnerUser",
                table: "AspNetRoles",
                type: "bit",
                nullable: true);

            // Add back the individual user type flags to AccessProfiles
            migrationBuilder.AddColumn<bool>(
                name: "AvailableToEndUser",
                table: "AccessProfiles",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Unlike the role columns, these are non-nullable with a default of false, so each
            // existing access profile reads false after a rollback.
            migrationBuilder.AddColumn<bool>(
                name: "AvailableToExtensionUser",
                table: "AccessProfiles",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "AvailableToPartnerUser",
                table: "AccessProfiles",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }
    }
}
