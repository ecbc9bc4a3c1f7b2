/*
 * Replaces the single nullable AccessProfilesId reference on AspNetUsers with a join table, so a
 * user can hold several access profiles. Up builds the join table, copies each user's existing
 * link into it, then drops the old column. Down undoes the schema changes in reverse order.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20251126154716_RefactorAccessProfileToManyToMany")]
    public partial class RefactorAccessProfileToManyToMany : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index depend on AccessProfilesId, so they must be removed before
            // that column is dropped at the end of Up.
            migrationBuilder.DropForeignKey(
                name: "FK_AspNetUsers_AccessProfiles_AccessProfilesId",
                table: "AspNetUsers");

            migrationBuilder.DropIndex(
                name: "IX_AspNetUsers_AccessProfilesId",
                table: "AspNetUsers");

            migrationBuilder.CreateTable(
                name: "ApplicationUserAccessProfile",
                columns: table => new
                {
                    AccessProfilesId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    UsersId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each user and profile pair only once; its leading
                    // column is AccessProfilesId.
                    table.PrimaryKey("PK_ApplicationUserAccessProfile", x => new { x.AccessProfilesId, x.UsersId });
                    // Cascade on both keys means deleting either a profile or a user removes its
                    // link rows.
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

            // The primary key starts with AccessProfilesId and cannot serve lookups by user, so
            // UsersId gets its own index.
            migrationBuilder.CreateIndex(
                name: "IX_ApplicationUserAccessProfile_UsersId",
                table: "ApplicationUserAccessProfile",
                column: "UsersId");

            // Runs after the table exists and before the column is dropped. Users with a null
            // AccessProfilesId get no row, while a user whose column holds profile P becomes the
            // single row (P, that user's Id).
            migrationBuilder.Sql(
                "INSERT INTO [ApplicationUserAccessProfile] ([AccessProfilesId], [UsersId]) " +
                "SELECT [AccessProfilesId], [Id] FROM [AspNetUsers] WHERE [AccessProfilesId] IS NOT NULL");

            migrationBuilder.DropColumn(
                name: "AccessProfilesId",
                table: "AspNetUsers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ApplicationUserAccessProfile");

            // The column is recreated as nullable, and no rows from the join table are copied back
            // into it.
            migrationBuilder.AddColumn<string>(
                name: "AccessProfilesId",
                table: "AspNetUsers",
                type: "nvarchar(450)",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUsers_AccessProfilesId",
                table: "AspNetUsers",
                column: "AccessProfilesId");

            migrationBuilder.AddForeignKey(
                name: "FK_AspNetUsers_AccessProfiles_AccessProfilesId",
                table: "AspNetUsers",
                column: "AccessProfilesId",
                principalTable: "AccessProfiles",
                principalColumn: "Id");
        }
    }
}
