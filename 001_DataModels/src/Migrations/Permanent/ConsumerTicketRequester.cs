/*
 * Reshapes the Tickets and TicketMessages schema so a ticket can belong to a retail customer
 * instead of a customer organisation, then backfills existing rows with raw SQL. Up first makes
 * CustomerOrganisationId nullable and adds the requester snapshot and RetailCustomerId columns.
 * Both UPDATE statements write to those columns, so they would fail if run earlier. Down drops the
 * index and the added columns, then returns CustomerOrganisationId to NOT NULL.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260725081943_ConsumerTicketRequester")]
    public partial class ConsumerTicketRequester : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This must run before the backfill, which sets CustomerOrganisationId to NULL on
            // every ticket it resolves to a retail customer.
            migrationBuilder.AlterColumn<Guid>(
                name: "CustomerOrganisationId",
                table: "Tickets",
                type: "uniqueidentifier",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");

            // The backfill fills this column from RetailCustomers.Email.
            migrationBuilder.AddColumn<string>(
                name: "RequesterEmail",
                table: "Tickets",
                type: "nvarchar(320)",
                maxLength: 320,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RequesterName",
                table: "Tickets",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            // The backfill filters on RetailCustomerId IS NULL, so running that UPDATE again skips
            // tickets that are already resolved.
            migrationBuilder.AddColumn<Guid>(
                name: "RetailCustomerId",
                table: "Tickets",
                type: "uniqueidentifier",
                nullable: true);

            // The value comes from the PostedByUserId token. SUBSTRING from position 8 skips the
            // 7-character "retail:" prefix and takes 36 characters, the length of a hyphenated
            // GUID. Tokens that TRY_CAST cannot parse are excluded by the WHERE clause, so those
            // messages keep their token.
            migrationBuilder.AddColumn<Guid>(
                name: "RetailCustomerId",
                table: "TicketMessages",
                type: "uniqueidentifier",
                nullable: true);

            // This is a non-unique index, because many tickets can point at the same retail
            // customer.
            migrationBuilder.CreateIndex(
                name: "IX_Tickets_RetailCustomerId",
                table: "Tickets",
                column: "RetailCustomerId");

            // Backfill: consumer tickets were stored as a "retail" linked entity with
            // synthetic "retail:<guid>" requester tokens. Resolve RetailCustomerId from
            // the linked entity and snapshot the display name + email.
            migrationBuilder.Sql(
                """
                UPDATE t SET
                    t.RetailCustomerId       = le.EntityId,
                    t.RequesterName          = COALESCE(rc.DisplayName, rc.Email),
                    t.RequesterEmail         = rc.Email,
                    t.CustomerOrganisationId = NULL
                FROM Tickets t
                INNER JOIN TicketLinkedEntities le
                    ON le.TicketId = t.Id AND le.EntityType = 300
                INNER JOIN RetailCustomers rc
                    ON rc.Id = le.EntityId
                WHERE t.RetailCustomerId IS NULL;
                """);

            // Messages that carried a synthetic "retail:<guid>" token map to the
            // consumer's RetailCustomerId; the token itself is cleared.
            migrationBuilder.Sql(
                """
                UPDATE m SET
                    m.RetailCustomerId = TRY_CAST(SUBSTRING(m.PostedByUserId, 8, 36) AS uniqueidentifier),
                    m.PostedByUserId   = ''
                FROM TicketMessages m
                WHERE m.PostedByUserId LIKE 'retail:%'
                  AND TRY_CAST(SUBSTRING(m.PostedByUserId, 8, 36) AS uniqueidentifier) IS NOT NULL;
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes first because SQL Server will not drop a column that an index still
            // references.
            migrationBuilder.DropIndex(
                name: "IX_Tickets_RetailCustomerId",
                table: "Tickets");

            migrationBuilder.DropColumn(
                name: "RequesterEmail",
                table: "Tickets");

            migrationBuilder.DropColumn(
                name: "RequesterName",
                table: "Tickets");

            migrationBuilder.DropColumn(
                name: "RetailCustomerId",
                table: "Tickets");

            migrationBuilder.DropColumn(
                name: "RetailCustomerId",
                table: "TicketMessages");

            // This runs last, after the retail columns are gone, and makes CustomerOrganisationId
            // NOT NULL again.
            migrationBuilder.AlterColumn<Guid>(
                name: "CustomerOrganisationId",
                table: "Tickets",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);
        }
    }
}
