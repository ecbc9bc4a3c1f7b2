/*
 * Converts the single optional device-profile reference on each config template into a
 * many-to-many link table, and back again. Up removes the old foreign key and index, creates the
 * link table, copies each existing reference into it, then drops the old column and indexes the
 * profile side of the new table. Down rebuilds the old nullable column with its index and foreign
 * key after dropping the link table.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class ChangeConfigTemplateProfileToManyToMany : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_AcsConfigTemplates_AcsDeviceProfiles_AcsDeviceProfileId",
                table: "AcsConfigTemplates");

            migrationBuilder.DropIndex(
                name: "IX_AcsConfigTemplates_AcsDeviceProfileId",
                table: "AcsConfigTemplates");

            // The composite primary key lets each template-profile pair appear only once. Cascade
            // on both keys means deleting a template or a profile deletes its link rows.
            migrationBuilder.CreateTable(
                name: "AcsConfigTemplateDeviceProfiles",
                columns: table => new
                {
                    ConfigTemplatesId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DeviceProfilesId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AcsConfigTemplateDeviceProfiles", x => new { x.ConfigTemplatesId, x.DeviceProfilesId });
                    table.ForeignKey(
                        name: "FK_AcsConfigTemplateDeviceProfiles_AcsConfigTemplates_ConfigTemplatesId",
                        column: x => x.ConfigTemplatesId,
                        principalTable: "AcsConfigTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AcsConfigTemplateDeviceProfiles_AcsDeviceProfiles_DeviceProfilesId",
                        column: x => x.DeviceProfilesId,
                        principalTable: "AcsDeviceProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This must run after the table exists and before the column is dropped. A template
            // with profile P becomes one row (template, P), and a template with no profile adds no
            // row. Each template has at most one profile, so no pair can repeat.
            migrationBuilder.Sql(
                "INSERT INTO [AcsConfigTemplateDeviceProfiles] ([ConfigTemplatesId], [DeviceProfilesId]) " +
                "SELECT [Id], [AcsDeviceProfileId] FROM [AcsConfigTemplates] WHERE [AcsDeviceProfileId] IS NOT NULL");

            // SQL Server refuses to drop a column that an index or foreign key still references,
            // so both are removed first. Existing template-to-profile links are copied into the
            // new table before the column is dropped.
            migrationBuilder.DropColumn(
                name: "AcsDeviceProfileId",
                table: "AcsConfigTemplates");

            // Lookups by profile need this index, because the primary key starts with
            // ConfigTemplatesId.
            migrationBuilder.CreateIndex(
                name: "IX_AcsConfigTemplateDeviceProfiles_DeviceProfilesId",
                table: "AcsConfigTemplateDeviceProfiles",
                column: "DeviceProfilesId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Links are not copied back, so every template's restored column starts as null and
            // all its links are lost.
            migrationBuilder.DropTable(
                name: "AcsConfigTemplateDeviceProfiles");

            // Nullable, so existing rows can take the column without a value.
            migrationBuilder.AddColumn<Guid>(
                name: "AcsDeviceProfileId",
                table: "AcsConfigTemplates",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AcsConfigTemplates_AcsDeviceProfileId",
                table: "AcsConfigTemplates",
                column: "AcsDeviceProfileId");

            // Restrict, unlike the link table's cascade, makes deleting a profile fail while any
            // template still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_AcsConfigTemplates_AcsDeviceProfiles_AcsDeviceProfileId",
                table: "AcsConfigTemplates",
                column: "AcsDeviceProfileId",
                principalTable: "AcsDeviceProfiles",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
