/*
 * Replaces two separate script-app tables with a single ScriptApps table and repoints
 * SystemModules at it through one foreign key column. The steps run in a fixed order: constraints
 * that reference the old tables come off first, the old tables and the unused column are removed,
 * the kept column and its index are renamed, and then the new table and its relationships are
 * built. Rows in the two dropped tables are discarded, not copied into ScriptApps.
 */
using System;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260202135345_MergeScriptAppTables")]
    public partial class MergeScriptAppTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys must be removed before their principal tables can be dropped,
            // because SQL Server refuses to drop a table that a constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_CustomerScriptApps_CustomerScriptAppId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_PlatformScriptApps_PlatformScriptAppId",
                table: "SystemModules");

            // Dropping the table deletes every customer script app row, and nothing here moves
            // those rows into ScriptApps.
            migrationBuilder.DropTable(
                name: "CustomerScriptApps");

            migrationBuilder.DropTable(
                name: "PlatformScriptApps");

            // The index on this column is removed before the column itself, because SQL Server
            // will not drop a column that an index still covers.
            migrationBuilder.DropIndex(
                name: "IX_SystemModules_CustomerScriptAppId",
                table: "SystemModules");

            migrationBuilder.DropColumn(
                name: "CustomerScriptAppId",
                table: "SystemModules");

            // Renaming rather than dropping keeps the existing values in the column. These values
            // now point into the new ScriptApps table instead of the old platform table.
            migrationBuilder.RenameColumn(
                name: "PlatformScriptAppId",
                table: "SystemModules",
                newName: "ScriptAppId");

            // The index is renamed to match the new column name, so the column keeps its index
            // without being rebuilt from scratch.
            migrationBuilder.RenameIndex(
                name: "IX_SystemModules_PlatformScriptAppId",
                table: "SystemModules",
                newName: "IX_SystemModules_ScriptAppId");

            // Title, ClassName and the two _TrId columns are NOT NULL, so every insert must supply
            // them. The _TrId columns hold at most 128 characters, and Title holds at most 200.
            migrationBuilder.CreateTable(
                name: "ScriptApps",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    Code = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    ClassName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Mime = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Extension = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OwnerOrganisationId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    RequireActiveCaseContext = table.Column<bool>(type: "bit", nullable: false),
                    RequireActiveRootDocument = table.Column<bool>(type: "bit", nullable: false),
                    RequireAppOutcome = table.Column<bool>(type: "bit", nullable: false),
                    ClaimsRequestScope = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClaimsRequestScopeDetails = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                    AppSize = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    CaseModuleSelectionOverview = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    CaseModuleSelectionAppDetails = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    FurtherInformationUrl1 = table.Column<bool>(type: "bit", nullable: false),
                    FurtherInformationLinkTitle1 = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    FurtherInformationPageTitle2 = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    NextServiceDate = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: true),
                    CreatedOnValue = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedOnValue = table.Column<DateTime>(type: "datetime2", nullable: false),
                    PublishedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Title_TrId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    Description_TrId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    Published = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ScriptApps", x => x.Id);
                    // With Restrict in place, deleting an Organisation fails while any ScriptApps
                    // row still names it as its owner. A null OwnerOrganisationId means the app
                    // has no owner.
                    table.ForeignKey(
                        name: "FK_ScriptApps_Organisations_OwnerOrganisationId",
                        column: x => x.OwnerOrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_ScriptApps_OwnerOrganisationId",
                table: "ScriptApps",
                column: "OwnerOrganisationId");

            // This runs last because the principal table must exist first. SQL Server checks
            // existing rows when the constraint is added, so any non-null ScriptAppId must match a
            // ScriptApps Id. After that, deleting a referenced script app is refused.
            migrationBuilder.AddForeignKey(
                name: "FK_SystemModules_ScriptApps_ScriptAppId",
                table: "SystemModules",
                column: "ScriptAppId",
                principalTable: "ScriptApps",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
