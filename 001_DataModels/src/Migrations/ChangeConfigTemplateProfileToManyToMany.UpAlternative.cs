/*
 * Adds a join table that links config templates to device profiles, so one template can have many
 * profiles and one profile many templates, with each row holding one template Id and one profile
 * Id.
 */
#pragma warning disable CA1861 // Avoid constant arrays as arguments

namespace DataModels.Migrations {
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
    using System;

    /// <inheritdoc />
    public partial class ChangeConfigTemplateProfileToManyToMany : Migration {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder) {
            migrationBuilder.CreateTable(
                name: "AcsConfigTemplateDeviceProfiles",
                columns: table => new {
                    ConfigTemplatesId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DeviceProfilesId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table => {
                    // The composite key over both columns lets each template-profile pair appear
                    // at most once, so inserting a duplicate pair fails.
                    table.PrimaryKey("PK_AcsConfigTemplateDeviceProfiles", x => new { x.ConfigTemplatesId, x.DeviceProfilesId });
                    // Restrict makes deleting a template fail while any join row still points to
                    // it, so its links must be removed first.
                    table.ForeignKey(
                        name: "FK_AcsConfigTemplateDeviceProfiles_AcsConfigTemplates_ConfigTemplatesId",
                        column: x => x.ConfigTemplatesId,
                        principalTable: "AcsConfigTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The same rule applies to profiles: a profile that is still linked cannot be
                    // deleted until its join rows are gone.
                    table.ForeignKey(
                        name: "FK_AcsConfigTemplateDeviceProfiles_AcsDeviceProfiles_DeviceProfilesId",
                        column: x => x.DeviceProfilesId,
                        principalTable: "AcsDeviceProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });
        }
    }
}
