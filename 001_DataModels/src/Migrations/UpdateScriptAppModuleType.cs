/*
 * Entity Framework Core migration that changes Apps.ScriptId from a nullable bigint to a required
 * nvarchar(max) column mapped to a List<long>. Up and Down each drop the foreign key first, change
 * the column, then re-create the key. The two directions differ only in column type, nullability
 * and delete behaviour.
 */
#nullable disable

using System.Collections.Generic;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(SqlDbContext))]
    [Migration("20260203141455_UpdateScriptAppModuleType")]
    public partial class UpdateScriptAppModuleType : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropped first because SQL Server will not alter a column's type while a constraint
            // references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Apps_Scripts_ScriptId",
                table: "Apps");

            // "[]" is the default, so inserts that omit the value store an empty list in text
            // form.
            migrationBuilder.AlterColumn<List<long>>(
                name: "ScriptId",
                table: "Apps",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "[]",
                oldClrType: typeof(long),
                oldType: "bigint",
                oldNullable: true);

            // Cascade means deleting a Scripts row also deletes the Apps rows that reference it.
            migrationBuilder.AddForeignKey(
                name: "FK_Apps_Scripts_ScriptId",
                table: "Apps",
                column: "ScriptId",
                principalTable: "Scripts",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Apps_Scripts_ScriptId",
                table: "Apps");

            // Reverts to the nullable bigint that Up started from.
            migrationBuilder.AlterColumn<long>(
                name: "ScriptId",
                table: "Apps",
                type: "bigint",
                nullable: true,
                oldClrType: typeof(List<long>),
                oldType: "nvarchar(max)");

            // Restrict blocks deleting a Scripts row while Apps rows still reference it.
            migrationBuilder.AddForeignKey(
                name: "FK_Apps_Scripts_ScriptId",
                table: "Apps",
                column: "ScriptId",
                principalTable: "Scripts",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
