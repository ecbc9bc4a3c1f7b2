/*
 * Reverts the SIM management schema: Down drops five tables, removing SimAllocations and
 * SimCarrierApns before Sims, Apns and SimSolutions.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddSimManagement : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // A table that another table's foreign key points to cannot be dropped first, so any
            // reordering must keep referencing tables ahead of the tables they reference.
            migrationBuilder.DropTable(
                name: "SimAllocations");

            migrationBuilder.DropTable(
                name: "SimCarrierApns");

            migrationBuilder.DropTable(
                name: "Sims"); 

            migrationBuilder.DropTable(
                name: "Apns");

            migrationBuilder.DropTable(
                name: "SimSolutions");
        }
    }
}
