/*
 * Rolls back the ticketing schema when EF Core reverts this migration. It drops nine
 * ticket-related tables, then removes three ticketing columns from Organisations.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations;

/// <inheritdoc />
public partial class AddTicketingSystem : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Tables are dropped one at a time in this order. A table that a foreign key still
        // references cannot be dropped, so any table that points at Tickets or UpstreamTickets
        // must stay ahead of them.
        migrationBuilder.DropTable(
            name: "CannedResponses");

        migrationBuilder.DropTable(
            name: "TicketAttachments");

        migrationBuilder.DropTable(
            name: "TicketingIntegrations");

        migrationBuilder.DropTable(
            name: "TicketLinkedEntities");

        migrationBuilder.DropTable(
            name: "TicketNotificationRecipients");

        migrationBuilder.DropTable(
            name: "UpstreamTicketMessages");

        migrationBuilder.DropTable(
            name: "TicketMessages");

        migrationBuilder.DropTable(
            name: "UpstreamTickets");

        migrationBuilder.DropTable(
            name: "Tickets");

        // Dropping these columns discards their stored values for every organisation, and
        // re-applying the migration does not restore them.
        migrationBuilder.DropColumn(
            name: "TicketReferencePrefix",
            table: "Organisations");

        migrationBuilder.DropColumn(
            name: "TicketSequenceNumber",
            table: "Organisations");

        migrationBuilder.DropColumn(
            name: "TicketingEnabled",
            table: "Organisations");
    }
}
