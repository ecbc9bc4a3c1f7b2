/*
 * Rolls back the schema by dropping the ResourcePropagations table and then the Resources table
 * when this migration is reverted.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddResources : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ResourcePropagations");

            migrationBuilder.DropTable(
                name: "Resources");
        }
    }
}
