/*
 * Replaces the single-user link on AccessProfiles with a join table, so a profile can have many
 * users and a user many profiles. Up builds the join table, copies the existing links into it,
 * then removes the old ApplicationUserId column. The copy must run before that column is dropped,
 * or the links are lost. Down rebuilds only the schema, and the restored column is left empty.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20251126154716_RefactorAccessProfileToManyToMany")]
    public partial class RefactorAccessProfileToManyToMany : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ApplicationUserAccessProfile",
                columns: table => new
                {
                    AccessProfilesId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UsersId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each profile and user pair only once.
                    table.PrimaryKey("PK_ApplicationUserAccessProfile", x => new { x.AccessProfilesId, x.UsersId });
                    // Deleting an access profile also deletes its rows here.
                    table.ForeignKey(
                        name: "FK_ApplicationUserAccessProfile_AccessProfiles_AccessProfilesId",
                        column: x => x.AccessProfilesId,
                        principalTable: "AccessProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user also deletes that user's rows here, unlike the Restrict rule
                    // on the old column in Down.
                    table.ForeignKey(
                        name: "FK_ApplicationUserAccessProfile_AspNetUsers_UsersId",
                        column: x => x.UsersId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The primary key starts with AccessProfilesId, so lookups by user alone need this
            // separate index.
            migrationBuilder.CreateIndex(
                name: "IX_ApplicationUserAccessProfile_UsersId",
                table: "ApplicationUserAccessProfile",
                column: "UsersId");

            // Each profile with an owner becomes one row; for example, profile P owned by user U
            // gives (P, U), and profiles with a null owner get none.
            migrationBuilder.Sql(@"
                INSERT INTO ApplicationUserAccessProfile (AccessProfilesId, UsersId)
                SELECT Id, ApplicationUserId
                FROM AccessProfiles
                WHERE ApplicationUserId IS NOT NULL
            ");

            // The foreign key and index go first because SQL Server will not drop a column they
            // still reference.
            migrationBuilder.DropForeignKey(
                name: "FK_AccessProfiles_AspNetUsers_ApplicationUserId",
                table: "AccessProfiles");

            migrationBuilder.DropIndex(
                name: "IX_AccessProfiles_ApplicationUserId",
                table: "AccessProfiles");

            migrationBuilder.DropColumn(
                name: "ApplicationUserId",
                table: "AccessProfiles");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the join table first discards every link, so none can be copied back.
            migrationBuilder.DropTable(
                name: "ApplicationUserAccessProfile");

            // Nullable, because existing profiles regain the column with no value.
            migrationBuilder.AddColumn<string>(
                name: "ApplicationUserId",
                table: "AccessProfiles",
                type: "nvarchar(450)",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AccessProfiles_ApplicationUserId",
                table: "AccessProfiles",
                column: "ApplicationUserId");

            migrationBuilder.AddForeignKey(
                name: "FK_AccessProfiles_AspNetUsers_ApplicationUserId",
                table: "AccessProfiles",
                column: "ApplicationUserId",
                principalTable: "AspNetUsers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
