/*
 * Adds an "MqttBroker" identity role through an EF Core migration: Up inserts one AspNetRoles row
 * and Down deletes it by normalized name.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260317131736_AddMqttBrokerRole")]
    public partial class AddMqttBrokerRole : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The id is a new version 7 Guid on every run, so Down cannot find the row by id.
            migrationBuilder.InsertData(
                table: "AspNetRoles",
                columns: new[] { "id", "name", "normalizedName" },
                values: new object[] { System.Guid.CreateVersion7(), "MqttBroker", "MQTTBROKER" }
            );
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Matches the uppercase normalizedName written by Up; any other role with that
            // normalized name is deleted too.
            migrationBuilder.Sql(
                "Delete From AspNetRoles WHERE " +
                "normalizedName='MQTTBROKER'");
        }
    }
}
