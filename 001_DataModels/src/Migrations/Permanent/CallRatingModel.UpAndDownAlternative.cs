/*
 * Moves an existing rating table and its indexes to chat-specific names, gives it a primary key,
 * adds a new call-rating table, and attaches foreign keys on migration; rollback undoes these
 * steps in reverse. Up works through renames, then keys, then the new table and its indexes, then
 * the chat table's foreign keys. Down drops what Up added before reversing the renames, so each
 * operation finds its objects under the names they hold at that point.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260519141930_CallRatingModel")]
    public partial class CallRatingModel : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table is renamed first, so the index renames below must refer to it by its new
            // name.
            migrationBuilder.RenameTable(
                name: "UserRatings",
                newName: "ChatUserRatings");

            // Renaming the indexes keeps their names matching the table's new name; the indexed
            // columns stay the same.
            migrationBuilder.RenameIndex(
                name: "IX_UserRatings_RaterUserID",
                table: "ChatUserRatings",
                newName: "IX_ChatUserRatings_RaterUserID");

            migrationBuilder.RenameIndex(
                name: "IX_UserRatings_RatedUserID",
                table: "ChatUserRatings",
                newName: "IX_ChatUserRatings_RatedUserID");

            migrationBuilder.RenameIndex(
                name: "IX_UserRatings_ChatSessionID",
                table: "ChatUserRatings",
                newName: "IX_ChatUserRatings_ChatSessionID");

            // The UserRatingID column must hold no nulls or duplicate values before this step, or
            // adding the key fails.
            migrationBuilder.AddPrimaryKey(
                name: "PK_ChatUserRatings",
                table: "ChatUserRatings",
                column: "UserRatingID");

            // Rating is DECIMAL(3,2), which stores values from -9.99 to 9.99 with two decimal
            // places: 4.75 fits, while 10.00 is rejected as an overflow.
            migrationBuilder.CreateTable(
                name: "CallRatings",
                columns: table => new
                {
                    CallRatingID = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    RaterUserID = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    RatedUserID = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    CallSessionID = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Rating = table.Column<decimal>(type: "DECIMAL(3,2)", nullable: false),
                    VideoQuality = table.Column<int>(type: "int", nullable: false),
                    AudioQuality = table.Column<int>(type: "int", nullable: false),
                    Connection = table.Column<int>(type: "int", nullable: false),
                    WouldCallAgain = table.Column<bool>(type: "bit", nullable: false),
                    Comment = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                    CreationTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModificationTime = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // CallRatingID is a string key of up to 50 characters, and the database does
                    // not generate it.
                    table.PrimaryKey("PK_CallRatings", x => x.CallRatingID);
                    // With Restrict, deleting a Users row fails while any call rating still names
                    // that user as the rated or the rating user.
                    table.ForeignKey(
                        name: "FK_CallRatings_Users_RatedUserID",
                        column: x => x.RatedUserID,
                        principalTable: "Users",
                        principalColumn: "UserID",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CallRatings_Users_RaterUserID",
                        column: x => x.RaterUserID,
                        principalTable: "Users",
                        principalColumn: "UserID",
                        onDelete: ReferentialAction.Restrict);
                });

            // CallSessionID is nullable and indexed, but no foreign key is declared on it here, so
            // its values are not checked against another table.
            migrationBuilder.CreateIndex(
                name: "IX_CallRatings_CallSessionID",
                table: "CallRatings",
                column: "CallSessionID");

            migrationBuilder.CreateIndex(
                name: "IX_CallRatings_RatedUserID",
                table: "CallRatings",
                column: "RatedUserID");

            migrationBuilder.CreateIndex(
                name: "IX_CallRatings_RaterUserID",
                table: "CallRatings",
                column: "RaterUserID");

            // This key gives no onDelete option, so the migration builder's default action,
            // NoAction, applies when a chat session is deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_ChatUserRatings_ChatSessions_ChatSessionID",
                table: "ChatUserRatings",
                column: "ChatSessionID",
                principalTable: "ChatSessions",
                principalColumn: "ChatSessionID");

            // These two keys use Restrict as well, matching the call-rating table, so a referenced
            // user cannot be deleted while the chat rating exists.
            migrationBuilder.AddForeignKey(
                name: "FK_ChatUserRatings_Users_RatedUserID",
                table: "ChatUserRatings",
                column: "RatedUserID",
                principalTable: "Users",
                principalColumn: "UserID",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_ChatUserRatings_Users_RaterUserID",
                table: "ChatUserRatings",
                column: "RaterUserID",
                principalTable: "Users",
                principalColumn: "UserID",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign keys come off first, because Up added them last, which keeps the
            // rollback in reverse order.
            migrationBuilder.DropForeignKey(
                name: "FK_ChatUserRatings_ChatSessions_ChatSessionID",
                table: "ChatUserRatings");

            migrationBuilder.DropForeignKey(
                name: "FK_ChatUserRatings_Users_RatedUserID",
                table: "ChatUserRatings");

            migrationBuilder.DropForeignKey(
                name: "FK_ChatUserRatings_Users_RaterUserID",
                table: "ChatUserRatings");

            // Dropping the call-rating table removes its indexes and foreign keys with it.
            migrationBuilder.DropTable(
                name: "CallRatings");

            // The primary key is dropped while the table still has its chat-specific name, because
            // that is the name the table carries at this point.
            migrationBuilder.DropPrimaryKey(
                name: "PK_ChatUserRatings",
                table: "ChatUserRatings");

            // The table name is restored before the index renames, so those calls use the original
            // table name.
            migrationBuilder.RenameTable(
                name: "ChatUserRatings",
                newName: "UserRatings");

            migrationBuilder.RenameIndex(
                name: "IX_ChatUserRatings_RaterUserID",
                table: "UserRatings",
                newName: "IX_UserRatings_RaterUserID");

            migrationBuilder.RenameIndex(
                name: "IX_ChatUserRatings_RatedUserID",
                table: "UserRatings",
                newName: "IX_UserRatings_RatedUserID");

            migrationBuilder.RenameIndex(
                name: "IX_ChatUserRatings_ChatSessionID",
                table: "UserRatings",
                newName: "IX_UserRatings_ChatSessionID");
        }
    }
}
