/*
 * Adds a nullable SingleLineId column to AudioPlayoutItems, indexed and tied to CallingPoints.Id,
 * and rebuilds the scope check so a non-system item may point at a phone system, a single line, or
 * both. Down removes these objects in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260106124110_AudioPlayoutItemSingleLineScope")]
    public partial class AudioPlayoutItemSingleLineScope : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The existence check lets this run whether or not the constraint is present; it must
            // be gone before a constraint with the same name is added below.
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.check_constraints WHERE name = 'CK_AudioPlayoutItem_Scope')
                    ALTER TABLE [AudioPlayoutItems] DROP CONSTRAINT [CK_AudioPlayoutItem_Scope];
            ");

            migrationBuilder.AddColumn<Guid>(
                name: "SingleLineId",
                table: "AudioPlayoutItems",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AudioPlayoutItems_SingleLineId",
                table: "AudioPlayoutItems",
                column: "SingleLineId");

            // This has to follow AddColumn because it references SingleLineId. With System = 0, a
            // null PhoneSystemId and a set SingleLineId, a row passes; with System = 1 and any
            // SingleLineId set, it is rejected.
            migrationBuilder.AddCheckConstraint(
                name: "CK_AudioPlayoutItem_Scope",
                table: "AudioPlayoutItems",
                sql: "([System] = 1 AND [PhoneSystemId] IS NULL AND [SingleLineId] IS NULL) OR ([System] = 0 AND ([PhoneSystemId] IS NOT NULL OR [SingleLineId] IS NOT NULL))");

            // Cascade means deleting a CallingPoints row also deletes the playout items that
            // reference it through SingleLineId.
            migrationBuilder.AddForeignKey(
                name: "FK_AudioPlayoutItems_CallingPoints_SingleLineId",
                table: "AudioPlayoutItems",
                column: "SingleLineId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server will not drop a column that a constraint or index still uses, so those go
            // first.
            migrationBuilder.DropForeignKey(
                name: "FK_AudioPlayoutItems_CallingPoints_SingleLineId",
                table: "AudioPlayoutItems");

            migrationBuilder.DropCheckConstraint(
                name: "CK_AudioPlayoutItem_Scope",
                table: "AudioPlayoutItems");

            migrationBuilder.DropIndex(
                name: "IX_AudioPlayoutItems_SingleLineId",
                table: "AudioPlayoutItems");

            migrationBuilder.DropColumn(
                name: "SingleLineId",
                table: "AudioPlayoutItems");

        }
    }
}
