/*
 * Schema migration for the CallingPoints table that drops the foreign key constraint whose name
 * ends in Id1 and the unique index on AudioPromptGreetingId, then gives the plain index name to
 * the index that remains. Down undoes these steps in reverse order so that no two indexes hold the
 * same name at once.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260122151135_RemoveUniqueIndexOnAudioPromptGreetingId")]
    public partial class RemoveUniqueIndexOnAudioPromptGreetingId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_AudioPlayoutItems_AudioPromptGreetingId1",
                table: "CallingPoints");

            migrationBuilder.DropIndex(
                name: "IX_CallingPoints_AudioPromptGreetingId",
                table: "CallingPoints");

            // This must run after DropIndex, because the target name is still taken until that
            // index is gone.
            migrationBuilder.RenameIndex(
                name: "IX_CallingPoints_AudioPromptGreetingId1",
                table: "CallingPoints",
                newName: "IX_CallingPoints_AudioPromptGreetingId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Renaming first frees the plain name so that CreateIndex below can reuse it.
            migrationBuilder.RenameIndex(
                name: "IX_CallingPoints_AudioPromptGreetingId",
                table: "CallingPoints",
                newName: "IX_CallingPoints_AudioPromptGreetingId1");

            // The filter applies uniqueness only to non-null values, so any number of rows may
            // leave AudioPromptGreetingId null.
            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_AudioPromptGreetingId",
                table: "CallingPoints",
                column: "AudioPromptGreetingId",
                unique: true,
                filter: "[AudioPromptGreetingId] IS NOT NULL");

            // Restrict blocks deleting an AudioPlayoutItems row while a calling point still
            // references it.
            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_AudioPlayoutItems_AudioPromptGreetingId1",
                table: "CallingPoints",
                column: "AudioPromptGreetingId",
                principalTable: "AudioPlayoutItems",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
