/*
 * Rolls the AddApiTokens schema change back by dropping the ApiTokens table when the migration is
 * reverted.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddApiTokens : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every stored token row, not just the schema.
            migrationBuilder.DropTable(
                name: "ApiTokens");
        }
    }
}
