/*
 * Extends the ServerRoles table with four optional integer port columns for dashboard, MQTT, MQTT
 * over TLS and WebSocket endpoints. Up adds them and Down drops the same four, so applying and
 * then reverting leaves the table schema as before.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260317131736_AddMqttBrokerRole")]
    public partial class AddMqttBrokerRole : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every added column is nullable, so rows already in ServerRoles receive NULL and the
            // migration needs no default value; a role without these ports keeps NULL.
            migrationBuilder.AddColumn<int>(
                name: "DashboardPort",
                table: "ServerRoles",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MqttPort",
                table: "ServerRoles",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MqttTlsPort",
                table: "ServerRoles",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "WebSocketPort",
                table: "ServerRoles",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any port values stored since Up ran; rolling back and reapplying
            // yields NULL columns again.
            migrationBuilder.DropColumn(
                name: "DashboardPort",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "MqttPort",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "MqttTlsPort",
                table: "ServerRoles");

            migrationBuilder.DropColumn(
                name: "WebSocketPort",
                table: "ServerRoles");
        }
    }
}
