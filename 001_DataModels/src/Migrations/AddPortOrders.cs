/*
 * Entity Framework Core migration that creates the PortOrders table on Up and drops it on Down.
 * Each order has a Guid key, status and type stored as ints, network fields such as VLAN,
 * bandwidth and IP addresses, and up to three links to BillingAccounts in the GeminiBilling schema
 * plus an optional link to AspNetUsers. Up also builds unique indexes on the reference and address
 * columns and plain indexes on every foreign key column.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260319101958_AddPortOrders")]
    public partial class AddPortOrders : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Of the four link columns, only CollBillingAccountId is a non-nullable int, so every
            // order must name that billing account, while the other two account links and the user
            // link may stay NULL. The It column has rowVersion set, so SQL Server changes its
            // value on every update of the row.
            migrationBuilder.CreateTable(
                name: "PortOrders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Reference = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    FxPoint = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    VlanId = table.Column<int>(type: "int", nullable: true),
                    BwMbps = table.Column<int>(type: "int", nullable: true),
                    IPv4 = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    IPv6 = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    Comment = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    ClosureReason = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    It = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true),
                    UserId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    CollBillingAccountId = table.Column<int>(type: "int", nullable: false),
                    CollDefBillingAccountId = table.Column<int>(type: "int", nullable: true),
                    DestBillingAccountId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // Id is a uniqueidentifier, and nothing here gives it a database default.
                    table.PrimaryKey("PK_PortOrders", x => x.Id);
                    // Restrict makes the database reject deleting a billing account while any
                    // order still names it in CollBillingAccountId.
                    table.ForeignKey(
                        name: "FK_PortOrders_BillingAccounts_CollBillingAccountId",
                        column: x => x.CollBillingAccountId,
                        principalSchema: "GeminiBilling",
                        principalTable: "BillingAccounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // With onDelete left out, the migration uses NoAction, so deleting a
                    // referenced account is rejected rather than setting this column to NULL.
                    table.ForeignKey(
                        name: "FK_PortOrders_BillingAccounts_CollDefBillingAccountId",
                        column: x => x.CollDefBillingAccountId,
                        principalSchema: "GeminiBilling",
                        principalTable: "BillingAccounts",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_PortOrders_BillingAccounts_DestBillingAccountId",
                        column: x => x.DestBillingAccountId,
                        principalSchema: "GeminiBilling",
                        principalTable: "BillingAccounts",
                        principalColumn: "Id");
                    // No principalSchema is given, so this key points at AspNetUsers in the
                    // connection's default schema, not in GeminiBilling.
                    table.ForeignKey(
                        name: "FK_PortOrders_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id");
                });

            // SQL Server counts NULL as a value in a unique index that has no filter, so only one
            // order can have a NULL IPv4. A second order without an address would fail this index.
            // The same holds for IPv6 and Reference below.
            migrationBuilder.CreateIndex(
                name: "IX_PortOrders_IPv4",
                table: "PortOrders",
                column: "IPv4",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_PortOrders_IPv6",
                table: "PortOrders",
                column: "IPv6",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_PortOrders_Reference",
                table: "PortOrders",
                column: "Reference",
                unique: true);

            // These non-unique indexes on the foreign key columns serve joins to the parent tables
            // and the checks the database makes when a parent row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_PortOrders_CollBillingAccountId",
                table: "PortOrders",
                column: "CollBillingAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_PortOrders_CollDefBillingAccountId",
                table: "PortOrders",
                column: "CollDefBillingAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_PortOrders_DestBillingAccountId",
                table: "PortOrders",
                column: "DestBillingAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_PortOrders_UserId",
                table: "PortOrders",
                column: "UserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes and foreign keys, and deletes every
            // stored order.
            migrationBuilder.DropTable(
                name: "PortOrders");
        }
    }
}
