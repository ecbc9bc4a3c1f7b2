/*
 * Removes the InclusiveAllowanceBucket column from the DestinationGroups table on upgrade and adds
 * it back on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260727192919_RemoveInclusiveAllowanceBucket")]
    /// <inheritdoc />
    public partial class RemoveInclusiveAllowanceBucket : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored value, so nothing remains for Down to
            // restore.
            migrationBuilder.DropColumn(
                name: "InclusiveAllowanceBucket",
                table: "DestinationGroups");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column returns as a non-nullable int, so existing rows need the default and all
            // of them get 0 rather than their earlier values.
            migrationBuilder.AddColumn<int>(
                name: "InclusiveAllowanceBucket",
                table: "DestinationGroups",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
