/*
 * Turns the link between users and access profiles from a many-to-many join table into one
 * nullable AccessProfileId column on AspNetUsers. Up adds the column, copies one existing link per
 * user into it, drops the join table, then adds an index and a foreign key. Down rebuilds the join
 * table's schema and removes the column, without copying any values back.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations;

/// <inheritdoc />
[DbContext(typeof(DataModels.DbContext.SqlDbContext))]
[Migration("20260127111932_ChangeUserAccessProfileToOneToMany")]
public partial class ChangeUserAccessProfileToOneToMany : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing rows take the column without a value and users with no profile
        // stay null.
        migrationBuilder.AddColumn<Guid>(
            name: "AccessProfileId",
            table: "AspNetUsers",
            type: "uniqueidentifier",
            nullable: true);

        // Must run after the column exists and before the join table is dropped. A user linked to
        // profiles A and B gets just one of them from TOP 1. The other link is lost once the table
        // goes. WHERE EXISTS limits the update to users with at least one link.
        migrationBuilder.Sql(@"
                UPDATE AspNetUsers
                SET AccessProfileId = (
                    SELECT TOP 1 AccessProfilesId
                    FROM ApplicationUserAccessProfile
                    WHERE ApplicationUserAccessProfile.UsersId = AspNetUsers.Id
                )
                WHERE EXISTS (
                    SELECT 1
                    FROM ApplicationUserAccessProfile
                    WHERE ApplicationUserAccessProfile.UsersId = AspNetUsers.Id
                )
            ");

        // Dropped only after the copy above has read from it.
        migrationBuilder.DropTable(
            name: "ApplicationUserAccessProfile");

        migrationBuilder.CreateIndex(
            name: "IX_AspNetUsers_AccessProfileId",
            table: "AspNetUsers",
            column: "AccessProfileId");

        // Restrict makes deleting an access profile fail while any user still references it.
        migrationBuilder.AddForeignKey(
            name: "FK_AspNetUsers_AccessProfiles_AccessProfileId",
            table: "AspNetUsers",
            column: "AccessProfileId",
            principalTable: "AccessProfiles",
            principalColumn: "Id",
            onDelete: ReferentialAction.Restrict);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The key comes off first, since it depends on the column dropped below.
        migrationBuilder.DropForeignKey(
            name: "FK_AspNetUsers_AccessProfiles_AccessProfileId",
            table: "AspNetUsers");

        migrationBuilder.DropIndex(
            name: "IX_AspNetUsers_AccessProfileId",
            table: "AspNetUsers");

        migrationBuilder.DropColumn(
            name: "AccessProfileId",
            table: "AspNetUsers");

        // Recreated empty; AccessProfileId values are gone by this point.
        migrationBuilder.CreateTable(
            name: "ApplicationUserAccessProfile",
            columns: table => new
            {
                AccessProfilesId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                UsersId = table.Column<string>(type: "nvarchar(450)", nullable: false)
            },
            constraints: table =>
            {
                // The composite key lets each profile-user pair appear only once.
                table.PrimaryKey("PK_ApplicationUserAccessProfile", x => new { x.AccessProfilesId, x.UsersId });
                table.ForeignKey(
                    name: "FK_ApplicationUserAccessProfile_AccessProfiles_AccessProfilesId",
                    column: x => x.AccessProfilesId,
                    principalTable: "AccessProfiles",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_ApplicationUserAccessProfile_AspNetUsers_UsersId",
                    column: x => x.UsersId,
                    principalTable: "AspNetUsers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // The primary key starts with AccessProfilesId, so lookups by user need this separate
        // index.
        migrationBuilder.CreateIndex(
            name: "IX_ApplicationUserAccessProfile_UsersId",
            table: "ApplicationUserAccessProfile",
            column: "UsersId");
    }
}
