/*
 * Moves the link between tenant configs and config profiles out of a single foreign key on
 * TenantConfigs and into a separate link table, and adds a required JSON text column to
 * TenantConfigs. Up removes the old constraint and its index but keeps the ConfigProfileId column.
 * Down undoes the steps in reverse order and relies on that kept column to rebuild the old
 * constraint.
 */
using System;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(SqlDbContext))]
    [MigrationAttribute("20260305122143_ChangeConfigTemplateProfileToManyToMany")]
    public partial class ChangeConfigTemplateProfileToManyToMany : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_TenantConfigs_ConfigProfiles_ConfigProfileId",
                table: "TenantConfigs");

            migrationBuilder.DropIndex(
                name: "IX_TenantConfigs_ConfigProfileId",
                table: "TenantConfigs");

            // Existing rows get "{}" as their value, so the NOT NULL column can be added to a
            // table that already has data.
            migrationBuilder.AddColumn<string>(
                name: "FrontendConfigJson",
                table: "TenantConfigs",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "{}");

            // The key is only Id, so the database itself does not stop two links with the same
            // TenantConfigId and ConfigProfileId pair.
            migrationBuilder.CreateTable(
                name: "TenantConfigProfileLinks",
                columns: table => new
                {
                    Id = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    TenantConfigId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ConfigProfileId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // The 450-character string keys stay within SQL Server's 900-byte index key
                    // limit, since each character takes two bytes.
                    table.PrimaryKey("PK_TenantConfigProfileLinks", x => x.Id);
                    // Deleting a profile deletes its links, and the next constraint does the same
                    // when a tenant config is deleted.
                    table.ForeignKey(
                        name: "FK_TenantConfigProfileLinks_ConfigProfiles_ConfigProfileId",
                        column: x => x.ConfigProfileId,
                        principalTable: "ConfigProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_TenantConfigProfileLinks_TenantConfigs_TenantConfigId",
                        column: x => x.TenantConfigId,
                        principalTable: "TenantConfigs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index is non-unique, so a profile can link to many tenant configs, and a
            // tenant config can hold many links.
            migrationBuilder.CreateIndex(
                name: "IX_TenantConfigProfileLinks_ConfigProfileId",
                table: "TenantConfigProfileLinks",
                column: "ConfigProfileId",
                unique: false);

            // No unique flag is given, so this index is also non-unique.
            migrationBuilder.CreateIndex(
                name: "IX_TenantConfigProfileLinks_TenantConfigId",
                table: "TenantConfigProfileLinks",
                column: "TenantConfigId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The link table is dropped first because it references TenantConfigs. Any links it
            // holds are lost.
            migrationBuilder.DropTable(
                name: "TenantConfigProfileLinks");

            // Any JSON stored in this column is discarded.
            migrationBuilder.DropColumn(
                name: "FrontendConfigJson",
                table: "TenantConfigs");

            migrationBuilder.CreateIndex(
                name: "IX_TenantConfigs_ConfigProfileId",
                table: "TenantConfigs",
                column: "ConfigProfileId");

            // No onDelete is given, so EF Core's default of NoAction applies here, unlike the
            // cascades on the link table.
            migrationBuilder.AddForeignKey(
                name: "FK_TenantConfigs_ConfigProfiles_ConfigProfileId",
                table: "TenantConfigs",
                column: "ConfigProfileId",
                principalTable: "ConfigProfiles",
                principalColumn: "Id");
        }
    }
}
