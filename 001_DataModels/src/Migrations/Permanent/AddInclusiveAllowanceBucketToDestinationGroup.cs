/*
 * Adds a required integer column, InclusiveAllowanceBucket, to the DestinationGroups table when
 * applied, and removes it again when rolled back.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260725115132_AddInclusiveAllowanceBucketToDestinationGroup")]
    public partial class AddInclusiveAllowanceBucketToDestinationGroup : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is not nullable, the default of 0 fills every existing row, so
            // the column can be added to a table that already holds data.
            migrationBuilder.AddColumn<int>(
                name: "InclusiveAllowanceBucket",
                table: "DestinationGroups",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any stored bucket values, and reapplying Up resets them to 0.
            migrationBuilder.DropColumn(
                name: "InclusiveAllowanceBucket",
                table: "DestinationGroups");
        }
    }
}
