/*
 * Migration that, going up, adds three nullable columns to CallingPoints, indexes the Guid column
 * and links it by foreign key to AudioPlayoutItems.Id. Going down, it undoes these steps in
 * reverse order. Because every new column is nullable, existing rows get NULL and no default
 * values are needed.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20260113122955_AddOpeningHoursToSingleLine")]
    public partial class AddOpeningHoursToSingleLine : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "ClosedHoursAction",
                table: "CallingPoints",
                type: "int",
                nullable: true);

            // Holds the key that the foreign key below points at; NULL means the row references no
            // AudioPlayoutItems row.
            migrationBuilder.AddColumn<Guid>(
                name: "ClosedHoursAnnouncementId",
                table: "CallingPoints",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClosedHoursJson",
                table: "CallingPoints",
                type: "nvarchar(max)",
                nullable: true);

            // Indexes the foreign key column so lookups and joins from CallingPoints to
            // AudioPlayoutItems by this key need not scan the table.
            migrationBuilder.CreateIndex(
                name: "IX_CallingPoints_ClosedHoursAnnouncementId",
                table: "CallingPoints",
                column: "ClosedHoursAnnouncementId");

            // With Restrict, deleting an AudioPlayoutItems row that a CallingPoints row still
            // references fails rather than cascading or clearing the column.
            migrationBuilder.AddForeignKey(
                name: "FK_CallingPoints_AudioPlayoutItems_ClosedHoursAnnouncementId",
                table: "CallingPoints",
                column: "ClosedHoursAnnouncementId",
                principalTable: "AudioPlayoutItems",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first because the column it covers cannot be dropped while the
            // constraint still exists.
            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_AudioPlayoutItems_ClosedHoursAnnouncementId",
                table: "CallingPoints");

            // The index is likewise removed before its column is dropped.
            migrationBuilder.DropIndex(
                name: "IX_CallingPoints_ClosedHoursAnnouncementId",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "ClosedHoursAction",
                table: "CallingPoints");

            migrationBuilder.DropColumn(
                name: "ClosedHoursAnnouncementId",
                table: "CallingPoints");

            // This column has no index or constraint, so it can be dropped at any point in the
            // sequence.
            migrationBuilder.DropColumn(
                name: "ClosedHoursJson",
                table: "CallingPoints");
        }
    }
}
