using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <summary>
    /// Repairs the FK on ExtensionRefreshTokens.ExtensionId that was created as "FK_ExtensionRefreshTokens_Extension_ExtensionId".
    /// Drops the FK referencing the dbo.Extension table and creates
    /// "FK_ExtensionRefreshTokens_CallingPoints_ExtensionId" referencing dbo.CallingPoints(Id).
    /// </summary>
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260501134425_FixExtensionRefreshTokenForeignKeyToCallingPoints")]
    public partial class FixExtensionRefreshTokenForeignKeyToCallingPoints : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Drop FK_ExtensionRefreshTokens_Extension_ExtensionId if it exists. The guard keeps this
            // step harmless on databases where that FK was never created.
            migrationBuilder.Sql(@"
IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_ExtensionRefreshTokens_Extension_ExtensionId')
    ALTER TABLE [ExtensionRefreshTokens] DROP CONSTRAINT [FK_ExtensionRefreshTokens_Extension_ExtensionId];
");

            // Unlike Down, Up removes no rows first, so every existing ExtensionId must already
            // match a CallingPoints.Id or adding this key fails. Restrict means a CallingPoints
            // row cannot be deleted while tokens still reference it.
            migrationBuilder.AddForeignKey(
                name: "FK_ExtensionRefreshTokens_CallingPoints_ExtensionId",
                table: "ExtensionRefreshTokens",
                column: "ExtensionId",
                principalTable: "CallingPoints",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restore the previous state if this migration is reverted: drop the FK to CallingPoints and
            // re-add FK_ExtensionRefreshTokens_Extension_ExtensionId referencing the Extension table.
            // First delete ExtensionRefreshTokens rows whose ExtensionId has no matching Extension row,
            // otherwise the AddForeignKey below fails with a constraint violation.
            migrationBuilder.Sql(@"
DELETE FROM [ExtensionRefreshTokens]
WHERE [ExtensionId] NOT IN (SELECT [Id] FROM [Extension]);

IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_ExtensionRefreshTokens_CallingPoints_ExtensionId')
    ALTER TABLE [ExtensionRefreshTokens] DROP CONSTRAINT [FK_ExtensionRefreshTokens_CallingPoints_ExtensionId];
");

            // This runs only after the raw SQL above has removed the rows without a matching
            // Extension row and dropped the CallingPoints key. Those rows are gone for good, and
            // re-applying Up does not bring them back. Restrict means an Extension row cannot be
            // deleted while tokens still reference it.
            migrationBuilder.AddForeignKey(
                name: "FK_ExtensionRefreshTokens_Extension_ExtensionId",
                table: "ExtensionRefreshTokens",
                column: "ExtensionId",
                principalTable: "Extension",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
