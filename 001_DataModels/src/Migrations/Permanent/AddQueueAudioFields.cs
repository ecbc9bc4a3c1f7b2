/*
 * Adds four nullable columns to SystemModules and removes them again on rollback. Three are Guid
 * references to AudioPlayoutItems rows, each with an index and a foreign key. The fourth is a bit
 * flag. Up creates the columns, then the indexes, then the foreign keys, since each key needs its
 * column to exist already. Down works in the reverse order: keys, indexes, columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260723210204_AddQueueAudioFields")]
    public partial class AddQueueAudioFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing SystemModules rows receive NULL and need no default value. A
            // NULL here means no audio item is linked.
            migrationBuilder.AddColumn<Guid>(
                name: "HoldMusicPlayoutId",
                table: "SystemModules",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "QueueModule_AnnouncementPlayoutId",
                table: "SystemModules",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "QueueModule_MemberScreeningPlayoutId",
                table: "SystemModules",
                type: "uniqueidentifier",
                nullable: true);

            // Nullable bit, so existing rows read NULL rather than false after the migration.
            migrationBuilder.AddColumn<bool>(
                name: "QueueModule_RequireAgentConfirm",
                table: "SystemModules",
                type: "bit",
                nullable: true);

            // One index per reference column, matching the foreign keys below. They speed joins to
            // AudioPlayoutItems and the checks SQL Server runs for referencing rows when an audio
            // item is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_SystemModules_HoldMusicPlayoutId",
                table: "SystemModules",
                column: "HoldMusicPlayoutId");

            migrationBuilder.CreateIndex(
                name: "IX_SystemModules_QueueModule_AnnouncementPlayoutId",
                table: "SystemModules",
                column: "QueueModule_AnnouncementPlayoutId");

            migrationBuilder.CreateIndex(
                name: "IX_SystemModules_QueueModule_MemberScreeningPlayoutId",
                table: "SystemModules",
                column: "QueueModule_MemberScreeningPlayoutId");

            // No onDelete is given, so the key uses the NoAction default. SQL Server then refuses
            // to delete an AudioPlayoutItems row while any SystemModules row still points at it.
            migrationBuilder.AddForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_HoldMusicPlayoutId",
                table: "SystemModules",
                column: "HoldMusicPlayoutId",
                principalTable: "AudioPlayoutItems",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_QueueModule_AnnouncementPlayoutId",
                table: "SystemModules",
                column: "QueueModule_AnnouncementPlayoutId",
                principalTable: "AudioPlayoutItems",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_QueueModule_MemberScreeningPlayoutId",
                table: "SystemModules",
                column: "QueueModule_MemberScreeningPlayoutId",
                principalTable: "AudioPlayoutItems",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are dropped first because SQL Server won't drop a column that a
            // constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_HoldMusicPlayoutId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_QueueModule_AnnouncementPlayoutId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_QueueModule_MemberScreeningPlayoutId",
                table: "SystemModules");

            // Indexes are dropped next, since a column can't be dropped while an index covers it.
            migrationBuilder.DropIndex(
                name: "IX_SystemModules_HoldMusicPlayoutId",
                table: "SystemModules");

            migrationBuilder.DropIndex(
                name: "IX_SystemModules_QueueModule_AnnouncementPlayoutId",
                table: "SystemModules");

            migrationBuilder.DropIndex(
                name: "IX_SystemModules_QueueModule_MemberScreeningPlayoutId",
                table: "SystemModules");

            // Dropping the columns discards any stored audio links and flag values, so re-applying
            // Up afterwards leaves every row NULL again.
            migrationBuilder.DropColumn(
                name: "HoldMusicPlayoutId",
                table: "SystemModules");

            migrationBuilder.DropColumn(
                name: "QueueModule_AnnouncementPlayoutId",
                table: "SystemModules");

            migrationBuilder.DropColumn(
                name: "QueueModule_MemberScreeningPlayoutId",
                table: "SystemModules");

            // The flag column has no index or key, so it can be dropped without any earlier step.
            migrationBuilder.DropColumn(
                name: "QueueModule_RequireAgentConfirm",
                table: "SystemModules");
        }
    }
}
