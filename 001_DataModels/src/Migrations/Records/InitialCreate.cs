/*
 * Reverses the initial database schema by dropping seventeen tables through Entity Framework
 * Core's migration builder. Down runs when this migration is rolled back, and each DropTable call
 * removes a whole table together with its rows.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace DataModels.Migrations.Records
{
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// Tables are dropped one at a time in the listed order; a table still referenced by
        /// another table's foreign key cannot be dropped first, so any referencing table must come
        /// above the table it points to.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AuditLogs");

            migrationBuilder.DropTable(
                name: "CallCharges");

            migrationBuilder.DropTable(
                name: "CallFollowUpActions");

            migrationBuilder.DropTable(
                name: "CallMonitoringAudits");

            migrationBuilder.DropTable(
                name: "ConnectivityAvailabilityResults");

            migrationBuilder.DropTable(
                name: "InvoiceDetailExports");

            migrationBuilder.DropTable(
                name: "InvoiceLineItems");

            migrationBuilder.DropTable(
                name: "QueueCallRecords");

            migrationBuilder.DropTable(
                name: "RecordingAccessLogs");

            migrationBuilder.DropTable(
                name: "RoutingApiLogs");

            migrationBuilder.DropTable(
                name: "VoicemailItems");

            migrationBuilder.DropTable(
                name: "AccountTransactions");

            migrationBuilder.DropTable(
                name: "CallTranscripts");

            migrationBuilder.DropTable(
                name: "ConnectivityAvailabilityChecks");

            migrationBuilder.DropTable(
                name: "CallDetailRecords");

            // Invoices is dropped after InvoiceLineItems and InvoiceDetailExports, so if either of
            // those references it, it is already gone by this point.
            migrationBuilder.DropTable(
                name: "Invoices");

            migrationBuilder.DropTable(
                name: "Recordings");
        }
    }
}
